using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalriNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DevicesPage : ContentPage
    {
        public DevicesPage()
        {
            InitializeComponent();
            // Row buttons bind to ConnectCommand through this page's BindingContext, so it must
            // hold this view model.
            BindingContext = new DevicesPageViewModel(Navigation);
        }
    }
}
