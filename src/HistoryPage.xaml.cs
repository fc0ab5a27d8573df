/*
 * Displays health-history plots on a tabbed page, with a freshly created HistoryPageViewModel as
 * its binding context. While the page is visible, the view model's HealthParamsUpdated handler is
 * subscribed to the App.BleCom event. OnSizeAllocated writes the new size into App.ScreenWidth and
 * App.ScreenHeight. It then picks a portrait or landscape layout, and both layout methods read
 * those shared values to size the plot views and legends and to set their margins. Each layout
 * ends by redrawing every plot through InvalidatePlots.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using OxyPlot;

namespace CalriNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryPage : TabbedPage
    {
        public HistoryPage()
        {
            InitializeComponent();

            // OnAppearing and OnDisappearing cast BindingContext back to HistoryPageViewModel, so
            // replacing it with another type makes those casts throw.
            BindingContext = new HistoryPageViewModel();

            // This reads App.ScreenHeight before the page has been allocated a size, for example
            // 800 gives 560. Neither layout method changes this height later.
            pvBloodPressure.HeightRequest = App.ScreenHeight * 0.7;
        }

        // The module holds the view model only while the page is shown.
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The method group builds a new delegate each time, but delegates with the same target
            // and method compare equal. Because of this, the matching -= in OnDisappearing removes
            // it, leaving one subscription per visible period.
            App.BleCom.HealthParamsUpdated += ((HistoryPageViewModel)BindingContext).HealthParamsUpdated;
        }

        protected override void OnDisappearing()
        {
            // BindingContext must still be the same view model here, or the removal matches
            // nothing and the handler stays attached while the page is hidden.
            App.BleCom.HealthParamsUpdated -= ((HistoryPageViewModel)BindingContext).HealthParamsUpdated;
            base.OnDisappearing();
        }

        /// <summary>
        /// Both fields start at 0, so the first real allocation always differs from them and
        /// triggers a layout.
        /// </summary>
        private double allocatedWidth, allocatedHeight;

        protected override void OnSizeAllocated(double width, double height)
        {
            // Re-layout only when the size differs from the one this page was last laid out at; the
            // App values are then overwritten, so repeated allocations of the same size skip the work.
            if (allocatedWidth != width || allocatedHeight != height)
            {
                allocatedWidth = width;
                allocatedHeight = height;
                App.ScreenWidth = width;
                App.ScreenHeight = height;

                // A square size, where width equals height, takes the portrait path.
                if (width > height)
                {
                    ApplyLandscapeLayout();
                }
                else
                {
                    ApplyPortraitLayout();
                }
            }

            base.OnSizeAllocated(width, height);
        }

        /// <summary>
        /// Apply the portrait layout
        /// </summary>
        private void ApplyPortraitLayout()
        {
            slBP.Orientation = StackOrientation.Vertical;
            slHP.Orientation = StackOrientation.Vertical;

            // On iOS, the portrait layout leaves the SBP and DBP plot heights at whatever they
            // already hold.
            if (Device.RuntimePlatform != Device.iOS)
            {
                pvTendencySBP.HeightRequest = App.ScreenHeight * 0.15;
                pvTendencyDBP.HeightRequest = App.ScreenHeight * 0.15;
            }
            pvTendencyPWV.HeightRequest = App.ScreenHeight * 0.15;
            pvTendencyVT.HeightRequest = App.ScreenHeight * 0.15;
            pvTendencySDNN.HeightRequest = App.ScreenHeight * 0.15;

            pvTendencyLegendBP.HeightRequest = App.ScreenHeight * 0.5;
            pvTendencyLegendHP.HeightRequest = App.ScreenHeight * 0.3;

            // With a width of 400, each legend requests 8 units of width, and the margins set
            // below become 160 on both left and right.
            pvTendencyLegendBP.WidthRequest = App.ScreenWidth * 0.02;
            pvTendencyLegendHP.WidthRequest = App.ScreenWidth * 0.02;

            // The margins are applied only when the legend already has a model. A later model gets
            // no margins until the next layout change.
            if (pvTendencyLegendBP.Model != null)
            {
                pvTendencyLegendBP.Model.PlotMargins = new OxyThickness(App.ScreenWidth * 0.4, 20, App.ScreenWidth * 0.4, 20);
            }
            if (pvTendencyLegendHP.Model != null)
            {
                pvTendencyLegendHP.Model.PlotMargins = new OxyThickness(App.ScreenWidth * 0.4, 20, App.ScreenWidth * 0.4, 20);
            }

            InvalidatePlots();
        }

        /// <summary>
        /// Apply the landscape layout
        /// </summary>
        private void ApplyLandscapeLayout()
        {
            slBP.Orientation = StackOrientation.Horizontal;
            slHP.Orientation = StackOrientation.Horizontal;

            if (Device.RuntimePlatform == Device.iOS)
            {
                pvTendencyPWV.HeightRequest = App.ScreenHeight * 0.3;
                pvTendencyVT.HeightRequest = App.ScreenHeight * 0.3;
                pvTendencySDNN.HeightRequest = App.ScreenHeight * 0.3;
            }
            else
            {
                pvTendencyPWV.HeightRequest = App.ScreenHeight * 0.25;
                pvTendencyVT.HeightRequest = App.ScreenHeight * 0.25;
                pvTendencySDNN.HeightRequest = App.ScreenHeight * 0.25;
                pvTendencySBP.HeightRequest = App.ScreenHeight * 0.3;
                pvTendencyDBP.HeightRequest = App.ScreenHeight * 0.3;
            }

            pvTendencyLegendBP.HeightRequest = App.ScreenHeight * 0.7;
            pvTendencyLegendHP.HeightRequest = App.ScreenHeight * 0.7;

            slBPTendency.WidthRequest = App.ScreenWidth * 0.7;
            slHPTendency.WidthRequest = App.ScreenWidth * 0.7;

            // With a width of 800, each legend requests 160 units of width and gets a left margin
            // of 104 from the lines below.
            pvTendencyLegendBP.WidthRequest = App.ScreenWidth * 0.2;
            pvTendencyLegendHP.WidthRequest = App.ScreenWidth * 0.2;


            if (pvTendencyLegendBP.Model != null)
            {
                pvTendencyLegendBP.Model.PlotMargins = new OxyThickness(App.ScreenWidth * 0.13, 20, 0, 20);
            }
            if (pvTendencyLegendHP.Model != null)
            {
                pvTendencyLegendHP.Model.PlotMargins = new OxyThickness(App.ScreenWidth * 0.13, 20, 0, 20);
            }

            InvalidatePlots();
        }

        /// <summary>
        /// Redraw the plotview's
        /// </summary>
        public void InvalidatePlots()
        {
            // If any Model is null, the NullReferenceException is swallowed, and the plots after
            // it in this sequence are not redrawn.
            try
            {
                pvBloodPressure.Model.InvalidatePlot(true);
                pvTendencySBP.Model.InvalidatePlot(true);
                pvTendencyDBP.Model.InvalidatePlot(true);
                pvTendencyPWV.Model.InvalidatePlot(true);
                pvTendencyVT.Model.InvalidatePlot(true);
                pvTendencySDNN.Model.InvalidatePlot(true);
                pvTendencyLegendBP.Model.InvalidatePlot(true);
                pvTendencyLegendHP.Model.InvalidatePlot(true);
            }
            catch (Exception) { }
        }
    }
}
