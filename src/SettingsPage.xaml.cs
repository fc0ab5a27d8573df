/*
 * Settings page bound to a new view model; leaving it reschedules the daily reminders from the
 * current settings.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalriNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            InitializeComponent();
            BindingContext = new SettingsPageViewModel();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The reminder times may have changed.
            App.ScheduleNotifications();
        }
    }
}
