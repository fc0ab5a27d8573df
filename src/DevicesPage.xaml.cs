/*
 * Xamarin.Forms page that connects its view model to device-discovery events from the app's shared
 * Bluetooth adapter while the page is visible.
 */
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
            // Both lifecycle handlers cast BindingContext to this type, so assigning another
            // object breaks them.
            BindingContext = new DevicesPageViewModel(Navigation);
        }

        // The shared adapter holds the view model only while the page is shown.
        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.BleCom.BluetoothAdapter.DeviceDiscovered += ((DevicesPageViewModel)BindingContext).DeviceDiscovered;
        }

        protected override void OnDisappearing()
        {
            // Removes the same handler added on appearing, so repeated visits don't stack
            // subscriptions.
            App.BleCom.BluetoothAdapter.DeviceDiscovered -= ((DevicesPageViewModel)BindingContext).DeviceDiscovered;
            base.OnDisappearing();
        }
    }
}
