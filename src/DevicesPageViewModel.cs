/*
 * View model for the BLE device list. On creation it clears the list, puts the connected device
 * first and starts a scan; discovered devices are then appended through the DeviceDiscovered
 * handler. Tapping an entry runs ConnectCommand, which connects or disconnects in a background
 * task. A successful connect replaces the app's main page, and a disconnect restarts the scan.
 * Connection state lives in App.BleCom, while this instance owns the collection that the page
 * binds to.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Linq;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions;
using Acr.UserDialogs;
using System.Threading;

namespace CalriNia
{
    class DevicesPageViewModel : INotifyPropertyChanged
    {
        public ICommand RefreshCommand { get; set; }
        public ICommand ConnectCommand { get; set; }

        public INavigation Navigation { get; set; }

        /// <summary>
        /// This is the bound list. ScanForDevices clears it in place, so the view is updated by
        /// collection notifications rather than by PropertyChanged.
        /// </summary>
        ObservableCollection<IDevice> discoveredDevices = new ObservableCollection<IDevice>();
        

        public ObservableCollection<IDevice> DiscoveredDevices
        {
            get => discoveredDevices;
            private set
            {
                // Raises PropertyChanged only when a different collection instance is assigned.
                if(discoveredDevices == value) { return; }

                discoveredDevices = value;
                OnPropertyChanged(nameof(DiscoveredDevices));
            }
        }

        public DevicesPageViewModel(INavigation navigation)
        {
            Navigation = navigation;
            RefreshCommand = new Command(async () => await RefreshDeviceList());
            ConnectCommand = new Command<IDevice>(ConnectOrDisconnect);

            // DevicesPage subscribes DeviceDiscovered to the shared adapter while it is shown.
            
            ScanForDevices();

            
        }

        private void ScanForDevices()
        {
            DiscoveredDevices.Clear();

            if (App.BleCom.ConnectedDevice != null) // Wenn verbunden, Gerät ganz oben anzeigen
            {
                DiscoveredDevices.Add(App.BleCom.ConnectedDevice);
            }

            // Results arrive through DeviceDiscovered. If the connected device added above is
            // reported again, it is not added twice, because its Id is already in the list.
            App.BleCom.StartScanningForDevices();
        }

        private async Task RefreshDeviceList()
        {
            // The scan is stopped first so that it restarts from an emptied list.
            await App.BleCom.StopScanningForDevices();
            ScanForDevices();
        }

        private void ConnectOrDisconnect(IDevice device)
        {
            // Only these two states act; a tap on a device in any other DeviceState does nothing.
            if (device.State == DeviceState.Disconnected) { Task.Run(() => ConnectToDevice(device)); }
            if (device.State == DeviceState.Connected) { Task.Run(() => DisconnectFromDevice(device)); }
        }

        private async Task ConnectToDevice(IDevice device)
        {
            ConnectParameters connectParameters = new ConnectParameters(autoconnect: false, forceBleTransport: false);

            CancellationTokenSource cs = new CancellationTokenSource();
            // The connect is cancelled after 10 seconds, or earlier by the dialog's Cancel button,
            // through the same token.
            cs.CancelAfter(10000);

            ProgressDialogConfig progressDialogConfig = new ProgressDialogConfig()
            {
                Title = AppResources.Dialog_ConnectingTo + device.Name + "...\n",
                CancelText = AppResources.Dialog_Cancel,
                IsDeterministic = false,
                OnCancel = cs.Cancel,
            };

            try
            {
                // Disposing the progress dialog hides it before the success or error toast is
                // shown.
                using (IProgressDialog progress = UserDialogs.Instance.Progress(progressDialogConfig))
                {
                    progress.Show();
                    await App.BleCom.ConnectToDevice(device.Id, connectParameters, cs.Token);
                }

                // The connect call completing is not taken as success; App.BleCom.ConnectedDevice
                // decides which toast is shown.
                if (App.BleCom.ConnectedDevice != null)
                {
                    UserDialogs.Instance.ShowSuccess(AppResources.Dialog_ConnectedTo + device.Name + "!", 2000);
                    // This runs inside Task.Run, so the main page is replaced on the UI thread.
                    Device.BeginInvokeOnMainThread(() => { Application.Current.MainPage = new MainPage(); });
                }
                else
                {
                    UserDialogs.Instance.ShowError(AppResources.Device_CouldNotConnect, 2000);
                }
            }
            catch (Exception)
            {
                // Any exception thrown by the dialog or by the connect call ends in the same error
                // toast.
                UserDialogs.Instance.ShowError(AppResources.Device_CouldNotConnect, 2000);
            }
            
        }
        private async Task DisconnectFromDevice(IDevice device)
        {
            await App.BleCom.DisconnectFromDevice();
            // This runs in Task.Run; the list is bound to the page, so it is refreshed on the UI thread.
            Device.BeginInvokeOnMainThread(async () => await RefreshDeviceList());
        }

        public void DeviceDiscovered(object sender, DeviceEventArgs e)
        {
            // Adds a device only once per Id and skips devices with no name, so unnamed devices
            // are not listed from discovery.
            if (discoveredDevices.All(x => x.Id != e.Device.Id) && !String.IsNullOrEmpty(e.Device.Name))
            {
                discoveredDevices.Add(e.Device);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling member's name when no name is passed.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

    }
}
