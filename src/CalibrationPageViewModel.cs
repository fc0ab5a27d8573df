/*
 * Backs the calibration page: its command opens OnePointCalibrationPage only when App.BleCom has a
 * connected device and App.DataStorage has a current user.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Acr.UserDialogs;
using System.Threading.Tasks;

namespace CalriNia
{
    class CalibrationPageViewModel
    {

        public ICommand OnePointCalibrationCommand { get; set; }

        public INavigation Navigation { get; set; }

        public CalibrationPageViewModel(INavigation navigation)
        {
            Navigation = navigation;
            OnePointCalibrationCommand = new Command(async () => await OpenOnePointCalibrationPage());
        }

        private async Task OpenOnePointCalibrationPage()
        {
            // Both are required before calibrating; if either is missing, an alert is shown and
            // nothing is pushed.
            if ((App.BleCom.ConnectedDevice != null) && (App.DataStorage.CurrentUser != null))
            {
                await Navigation.PushAsync(new OnePointCalibrationPage());
            }
            else
            {
                await UserDialogs.Instance.AlertAsync(AppResources.Dialog_UserAndDevice, AppResources.Dialog_Error, AppResources.Dialog_OK);
            }

        }
    }
}
