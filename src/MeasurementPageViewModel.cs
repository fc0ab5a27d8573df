/*
 * Backs the measurement page. Five commands pass each SkiaSharp paint event on, either to a
 * SignalPainter for the ECG and pulse traces or to a ScalePainter for three scales; the view model
 * creates both painters itself. When App.TryReconnect and the Reconnect setting are both set,
 * construction starts one background reconnect to the last saved device and clears the flag. It
 * also shows an alert when the app is initialized but has no calibration date. The reconnect shows
 * a cancellable progress dialog and gives up after ten seconds. On failure, or when no device is
 * saved, it puts the devices page into the detail of the master-detail page.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

using Acr.UserDialogs;

using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions;

using SkiaSharp;
using SkiaSharp.Views.Forms;

using Xamarin.Forms;


namespace CalriNia
{
    public class MeasurementPageViewModel
    {
        public SignalPainter SignalPainter { get; private set; }
        public ScalePainter ScalePainter { get; private set; }

        public INavigation Navigation { get; set; }

        public ICommand PaintEcgCommand { get; set; }
        public ICommand PaintPulseCommand { get; set; }
        public ICommand PaintVTCommand { get; set; }
        public ICommand PaintSDNNCommand { get; set; }
        public ICommand PaintPWVCommand { get; set; }

        public MeasurementPageViewModel(INavigation navigation)
        {
            Navigation = navigation;

            SignalPainter = new SignalPainter();
            ScalePainter = new ScalePainter();

            PaintEcgCommand = new Command<SKPaintSurfaceEventArgs>(PaintEcg);
            PaintPulseCommand = new Command<SKPaintSurfaceEventArgs>(PaintPulse);
            PaintVTCommand = new Command<SKPaintSurfaceEventArgs>(PaintVT);
            PaintSDNNCommand = new Command<SKPaintSurfaceEventArgs>(PaintSDNN);
            PaintPWVCommand = new Command<SKPaintSurfaceEventArgs>(PaintPWV);

            // The flag is cleared right after the task starts, not after a successful connect. A
            // later construction skips the reconnect unless App.TryReconnect is set again.
            if (App.TryReconnect && Settings.Reconnect)
            {
                // The task is not awaited, so the constructor returns while the connect is still
                // running.
                Task.Run(() => ReconnectToLastDevice());

                App.TryReconnect = false;
            }

            // The alert needs App.Initialized too, so a missing calibration date raises no alert
            // before initialization.
            if (App.DataStorage.CurrentCalibrationDate == null && App.Initialized)
            {
                UserDialogs.Instance.Alert(AppResources.Dialog_Missing_User);
            }
        }

        void PaintEcg(SKPaintSurfaceEventArgs e)
        {
            SignalPainter.OnPainting_ECG(e);
        }

        void PaintPulse(SKPaintSurfaceEventArgs e)
        {
            SignalPainter.OnPainting_Pulse(e);
        }

        void PaintVT(SKPaintSurfaceEventArgs e)
        {
            ScalePainter.OnPainting_Scale_VT(e);
        }

        void PaintSDNN(SKPaintSurfaceEventArgs e)
        {
            ScalePainter.OnPainting_Scale_SDNN(e);
        }

        void PaintPWV(SKPaintSurfaceEventArgs e)
        {
            ScalePainter.OnPainting_Scale_PWV(e);
        }

        private async Task ReconnectToLastDevice()
        {
            ConnectParameters parameters = new ConnectParameters(false, false);

            // ReInitiate the cts for the ConnectionToDevice function
            var cts = new System.Threading.CancellationTokenSource();
            // The token cancels itself after 10000 ms, even if the cancel button is never pressed.
            cts.CancelAfter(10000);

            // Guid.Empty means no device ID was saved, so there is nothing to connect to.
            if (Settings.LastGuid != Guid.Empty)
            {
                var progressConfig = new ProgressDialogConfig
                {
                    Title = AppResources.Device_Reconnecting + "\n",
                    CancelText = AppResources.Dialog_Cancel,
                    IsDeterministic = false,
                    OnCancel = cts.Cancel
                };

                try
                {
                    // The using block closes the progress dialog when ConnectToDevice returns and
                    // also when it throws.
                    using (IProgressDialog progress = UserDialogs.Instance.Progress(progressConfig))
                    {
                        progress.Show();
                        await App.BleCom.ConnectToDevice(Settings.LastGuid, parameters, cts.Token);
                    }

                    // The success message appears only when a connected device with a name is
                    // present, not merely because the connect call returned.
                    if (App.BleCom.ConnectedDevice != null && App.BleCom.ConnectedDevice.Name != null)
                    {
                        UserDialogs.Instance.ShowSuccess(AppResources.Dialog_ConnectedTo + App.BleCom.ConnectedDevice.Name + "!", 2000);
                    }
                }
                catch (Exception)
                {
                    // If the token was cancelled, by the dialog's button or by the ten-second
                    // timer, no error message is shown. The devices page is still opened for every
                    // exception.
                    if (!cts.IsCancellationRequested)
                    {
                        UserDialogs.Instance.ShowError(AppResources.Device_CouldNotConnect, 2000);
                    }


                    // The page change is posted to the UI thread because this method runs from
                    // Task.Run.
                    Device.BeginInvokeOnMainThread(() => (Application.Current.MainPage as MasterDetailPage).Detail = new NavigationPage(new DevicesPage()));
                }
            }

            // Show the Devices Page, if there is no last device to connect to
            else
            {
                // Runs after the main page that is being built here has been put up.
                Device.BeginInvokeOnMainThread(() => (Application.Current.MainPage as MasterDetailPage).Detail = new NavigationPage(new DevicesPage()));
            }
        }
    }
}
