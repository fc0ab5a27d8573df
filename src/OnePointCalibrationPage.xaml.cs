using OxyPlot;
using OxyPlot.Series;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalriNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnePointCalibrationPage : ContentPage
    {
        public OnePointCalibrationPage()
        {
            InitializeComponent();

            this.BindingContext = new OnePointCalibrationPageViewModel(Navigation);

            // Sizes are taken from the stored screen height at construction and are not recomputed
            // on rotation.
            lblGuide.HeightRequest = App.ScreenHeight * 0.2;

            roECG.Height = App.ScreenHeight * 0.15;
            roPulse.Height = App.ScreenHeight * 0.15;
        }

        // The page listens to the module while it is shown, so a page left through the menu is
        // released and its handlers stop.
        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.BleCom.EcgPulseUpdated += EcgPulseUpdated;
            App.BleCom.HealthParamsUpdated += HealthParamsUpdated;
        }

        protected override void OnDisappearing()
        {
            App.BleCom.EcgPulseUpdated -= EcgPulseUpdated;
            App.BleCom.HealthParamsUpdated -= HealthParamsUpdated;
            base.OnDisappearing();
        }

        public void EcgPulseUpdated(object sender, EcgPulseUpdatedEventArgs args)
        {
            // BLE events arrive off the UI thread, so the canvases may only be invalidated after
            // marshalling to the main thread.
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
                lblValid.TextColor = Color.Red;
                lblValid.Text = AppResources.Calibration_InvalidBP;

                // A reading counts as valid only when both systolic and diastolic are nonzero;
                // zero in either one leaves the red invalid text set above.
                if (args.healthParams.sbp != 0 && args.healthParams.dbp != 0)
                {
                    lblValid.TextColor = Color.Green;
                    lblValid.Text = AppResources.Calibration_ValidBP;
                }
            });
        }

        private double allocatedWidth, allocatedHeight;

        protected override void OnSizeAllocated(double width, double height)
        {
            // Layout is re-applied only when the allocated size differs from the one this page was
            // last laid out at, because repeated calls with the same size would otherwise re-run the
            // layout switch and reset the drawn signals each time.
            if(allocatedWidth != width || allocatedHeight != height)
            {
                allocatedWidth = width;
                allocatedHeight = height;
                App.ScreenWidth = width;
                App.ScreenHeight = height;

                if (width > height)
                {
                    // Landscape
                    ApplyLandscapeLayout();

                }
                else
                {
                    // Portrait
                    ApplyPortraitLayout();
                }

                //Eine Layoutänderung führt zu einer Verschiebung der gezeichneten Signale. Hier müssen die Signale aktualisiert werden.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ((OnePointCalibrationPageViewModel)BindingContext).SignalPainter.ResetSignals();
                    skEcg.InvalidateSurface();
                    skPulse.InvalidateSurface();
                });
            }

            // The base call runs on every allocation, including unchanged sizes.
            base.OnSizeAllocated(width, height);
        }

        private void ApplyPortraitLayout()
        {
            slTotal.Orientation = StackOrientation.Vertical;
            boxDivider.HorizontalOptions = LayoutOptions.FillAndExpand;
        }

        private void ApplyLandscapeLayout()
        {
            slTotal.Orientation = StackOrientation.Horizontal;
            // Setting a one-unit width turns the divider into a vertical line between the
            // side-by-side halves.
            boxDivider.WidthRequest = 1;
            boxDivider.HorizontalOptions = LayoutOptions.Center;
        }
    }
}
