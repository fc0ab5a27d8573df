/*
 * Shows live measurement graphs from the module and arranges them for the screen's orientation.
 * While the page is visible, it subscribes to the two update events on App.BleCom and responds by
 * asking the matching SkiaSharp canvases to redraw. Each real size change stores the new size in
 * App's shared screen fields and picks a stacked or side-by-side layout from it. It then resets
 * the view model's signal painter and redraws the waveforms.
 */
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkiaSharp.Views.Forms;
using SkiaSharp;

namespace CalriNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeasurementPage : ContentPage
    {
        public MeasurementPage()
        {
            InitializeComponent();
            // OnSizeAllocated casts BindingContext back to this view model type, so it has to stay
            // a MeasurementPageViewModel.
            BindingContext = new MeasurementPageViewModel(Navigation);
        }

        // The page listens to the module while it is shown, so a page that the menu replaced is
        // released and stops redrawing.
        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.BleCom.EcgPulseUpdated += EcgPulseUpdated;
            App.BleCom.HealthParamsUpdated += HealthParamsUpdated;
        }

        protected override void OnDisappearing()
        {
            // Removing the same method groups that OnAppearing added is what detaches this page
            // instance.
            App.BleCom.EcgPulseUpdated -= EcgPulseUpdated;
            App.BleCom.HealthParamsUpdated -= HealthParamsUpdated;
            base.OnDisappearing();
        }

        public void EcgPulseUpdated(object sender, EcgPulseUpdatedEventArgs args)
        {
            // The work is posted to the main thread before it touches any view. InvalidateSurface
            // only requests a repaint; the drawing happens in each canvas's paint pass.
            Device.BeginInvokeOnMainThread(() =>
            {
                skEcg.InvalidateSurface();
                skPulse.InvalidateSurface();
            });
        }

        public void HealthParamsUpdated(object sender, HealthParamsUpdatedEventArgs args)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                skVT.InvalidateSurface();
                skSDNN.InvalidateSurface();
                skPWV.InvalidateSurface();
            });
        }

        private double allocatedWidth, allocatedHeight;

        protected override void OnSizeAllocated(double width, double height)
        {
            // OnSizeAllocated runs again after the size requests below change the layout. Acting
            // only on a real change of this page's size stops that from looping; a new page at the
            // stored screen size is still laid out.
            if (allocatedWidth != width || allocatedHeight != height)
            {
                allocatedWidth = width;
                allocatedHeight = height;
                // The layout methods size the canvases from these shared fields, so they are set
                // first.
                App.ScreenWidth = width;
                App.ScreenHeight = height;

                // A square size counts as portrait.
                if(width > height)
                {
                    ApplyLandscapeLayout();
                }
                else
                {
                    ApplyPortraitLayout();
                }

                // Queued work runs after this method returns, not inside the current allocation.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ((MeasurementPageViewModel)BindingContext).SignalPainter.ResetSignals();
                    skEcg.InvalidateSurface();
                    skPulse.InvalidateSurface();
                });
            }

            base.OnSizeAllocated(width, height);
        }

        private void ApplyPortraitLayout()
        {
            slTotal.Orientation = StackOrientation.Vertical;
            boxDivider.HorizontalOptions = LayoutOptions.FillAndExpand;
            // A portrait height of 800 gives each canvas 160.
            skEcg.HeightRequest = App.ScreenHeight * 0.2;
            skPulse.HeightRequest = App.ScreenHeight * 0.2;
        }

        private void ApplyLandscapeLayout()
        {
            slTotal.Orientation = StackOrientation.Horizontal;
            boxDivider.WidthRequest = 1;
            boxDivider.HorizontalOptions = LayoutOptions.Center;
            // On an 800×400 screen, each canvas gets 360 wide and 180 high, leaving room for the
            // 1-unit divider.
            skEcg.HeightRequest = App.ScreenHeight * 0.45;
            skPulse.HeightRequest = App.ScreenHeight * 0.45;
            skEcg.WidthRequest = App.ScreenWidth * 0.45;
            skPulse.WidthRequest = App.ScreenWidth * 0.45;
        }
    }
}
