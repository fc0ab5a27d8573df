// Stand-in for OxyPlot.Xamarin.Forms (not served here): a Xamarin.Forms view holding a bindable
// PlotModel. The host lists its series and exports it with OxyPlot's own SVG exporter.
using Xamarin.Forms;

namespace OxyPlot.Xamarin.Forms
{
    public class PlotView : View
    {
        public static readonly BindableProperty ModelProperty =
            BindableProperty.Create(nameof(Model), typeof(PlotModel), typeof(PlotView));

        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }
    }
}
