/*
 * Wraps the Plugin.BLE adapter so the app can scan for, connect to and disconnect from a device,
 * and bridges the device's GATT characteristics to a shared NautilusCom_t instance. On connect,
 * DeviceConnected looks up the service and characteristics through InitSimblee. Notifications from
 * the first read characteristic are deduplicated and passed on as 20-byte packets to
 * NautilusCom_t.receivePacket. Packets that NautilusCom_t raises through SendPacket are written to
 * the write characteristic. Events coming back from NautilusCom_t are re-raised with this object
 * as sender, and status updates first refresh the bindable battery, firmware and calculation
 * properties. Disconnect or connection loss clears the characteristics and resets both
 * NautilusCom_t and App.DataStorage.
 */
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace CalriNia
{
    /// <summary>
    /// UI bindings observe IsScanning, ConnectedDevice, FirmwareVersion, SoC, TTE_TTF and
    /// CalcPercent, whose private setters raise PropertyChanged only when the stored value actually
    /// changes.
    /// </summary>
    public class BleCom : System.ComponentModel.INotifyPropertyChanged
    {
        #region Init
        private const string SIMBLEE_SERVICE_GUID = "f3090010-4a03-4c71-8d16-549852aba4c5";
        private const string SIMBLEE_CHAR_GUID_WRITE = "f3090011-4a03-4c71-8d16-549852aba4c5";
        /// <summary>
        /// Three read characteristic IDs exist, but the loop in StartSimbleeListener subscribes
        /// only to index 0.
        /// </summary>
        private readonly string[] SIMBLEE_CHAR_GUID_READ = { "f3090012-4a03-4c71-8d16-549852aba4c5", "f3090013-4a03-4c71-8d16-549852aba4c5", "f3090014-4a03-4c71-8d16-549852aba4c5" };
        #endregion

        #region Properties
        /// <summary>
        /// Null until StartSimbleeWriter finds it, and again after a disconnect or connection loss;
        /// SendPacket drops outgoing packets while it is null.
        /// </summary>
        private ICharacteristic ToSimblee { get; set; }
        /// <summary>
        /// Feeds ReceivePacket; DisconnectFromDevice stops its updates when it is set.
        /// </summary>
        private ICharacteristic FromSimblee { get; set; }
        private IService SimbleeService { get; set; }

        /// <summary>
        /// Both are static and read once from CrossBluetoothLE.Current, so every BleCom instance
        /// uses the same adapter and attaches its handlers to it.
        /// </summary>
        private static readonly IAdapter _bluetoothAdapter = CrossBluetoothLE.Current.Adapter;
        private static readonly IBluetoothLE _ble = CrossBluetoothLE.Current;
        public IAdapter BluetoothAdapter { get { return _bluetoothAdapter; } }
        public IBluetoothLE BLE { get { return _ble; } }

        /// <summary>
        /// Static, so all instances share one codec; it is reset on both disconnect and connection
        /// loss.
        /// </summary>
        private static NautilusCom_t NautilusCom = new NautilusCom_t();
        /// <summary>
        /// Replaced on each status update; SoC and TTE_TTF mirror it, but on disconnect only those
        /// two are zeroed while this object keeps its last values.
        /// </summary>
        public BatteryState_t BatteryState { get; private set; } = new BatteryState_t();
        #endregion

        #region Events
        /// <summary>
        /// Each event starts with an empty delegate, so it can be raised without a null check even
        /// when nobody subscribed.
        /// </summary>
        public event System.EventHandler<EcgPulseUpdatedEventArgs> EcgPulseUpdated = delegate { };
        public event System.EventHandler<HealthParamsUpdatedEventArgs> HealthParamsUpdated = delegate { };
        public event System.EventHandler<ErrorUpdatedEventArgs> ErrorUpdated = delegate { };
        public event System.EventHandler<StatusUpdatedEventArgs> StatusUpdated = delegate { };
        #endregion

        public BleCom()
        {
            BluetoothAdapter.ScanMode = ScanMode.LowLatency;
            BluetoothAdapter.DeviceConnected += DeviceConnected;
            BluetoothAdapter.DeviceDisconnected += DeviceDisconnected;
            BluetoothAdapter.DeviceConnectionLost += DeviceConnectionLost;
            BluetoothAdapter.ScanTimeoutElapsed += ScanTimeoutElapsed;
            // NautilusCom_t hands outgoing bytes back through SendPacket, and this class performs
            // the actual BLE write.
            NautilusCom.SendPacket += SendPacket;
            NautilusCom.EcgPulseUpdated += EcgPulseUpdatedNautilusCom;
            NautilusCom.HealthParamsUpdated += HealthParamsUpdatedNautilusCom;
            NautilusCom.ErrorUpdated += ErrorUpdatedNautilusCom;
            NautilusCom.StatusUpdated += StatusUpdatedNautilusCom;
        }

        private void EcgPulseUpdatedNautilusCom(object sender, EcgPulseUpdatedEventArgs e)
        {
            EcgPulseUpdated(this, e);
        }

        private void HealthParamsUpdatedNautilusCom(object sender, HealthParamsUpdatedEventArgs e)
        {
            HealthParamsUpdated(this, e);
        }

        /// <summary>
        /// The properties are updated before StatusUpdated is raised, so subscribers that read
        /// FirmwareVersion, SoC, TTE_TTF or CalcPercent inside the event see the new values.
        /// </summary>
        private void StatusUpdatedNautilusCom(object sender, StatusUpdatedEventArgs e)
        {
            FirmwareVersion = NautilusCom.getFirmwareVersion();
            BatteryState = NautilusCom.updateBatteryState(e.status.batteryState);
            SoC = BatteryState.soc;
            TTE_TTF = BatteryState.tte_ttf;
            // Stores the raw buffer level; the CalcPercent getter converts it to a percentage.
            CalcPercent = e.status.calcBufferLevel;

            // Exact equality with the STATUS_SHUTDOWN id, so a flags byte with any further bit set
            // shows no toast.
            if (e.status.statusFlags == NautilusCom_t.IdDictionary["STATUS_SHUTDOWN"])
            {
                UserDialogs.Instance.Toast(AppResources.DeviceStatus_Shutdown);
            }
            StatusUpdated(this, e);
        }

        private void ErrorUpdatedNautilusCom(object sender, ErrorUpdatedEventArgs e)
        {
            // Only errors whose text contains ERR_PERM produce a toast, but every error is
            // forwarded.
            if (e.error.extraInfo.Contains("ERR_PERM"))
            {
                UserDialogs.Instance.Toast(e.error.extraInfo);
            }
            ErrorUpdated(this, e);
        }

        public void StartScanningForDevices()
        {
            // IsScanning is set before the scan starts, so bindings update at once.
            IsScanning = true;
            // The scan is not awaited. IsScanning is cleared again by ScanTimeoutElapsed,
            // StopScanningForDevices or ConnectToDevice.
            _bluetoothAdapter.StartScanningForDevicesAsync();
        }

        public async Task StopScanningForDevices()
        {
            // Stopping is skipped when no scan is marked as running.
            if (IsScanning)
            {
                await App.BleCom.BluetoothAdapter.StopScanningForDevicesAsync();
                // A stopped scan raises no ScanTimeoutElapsed.
                IsScanning = false;
            }
        }

        /// <summary>
        /// An async void event handler, so nothing awaits it. It records the device, stores its Id
        /// in Settings.LastGuid, raises the connection interval, sets up the characteristics, and
        /// then sends user data: a new default User with the uncalibrated model when there is no
        /// current user, otherwise the current user's data.
        /// </summary>
        private async void DeviceConnected(object sender, DeviceEventArgs e)
        {
            ConnectedDevice = e.Device;
            Settings.LastGuid = e.Device.Id;
            ConnectedDevice.UpdateConnectionInterval(ConnectionInterval.High);
            await InitSimblee();
            // ConnectedDevice is checked again because a failure inside InitSimblee calls
            // DisconnectFromDevice, which sets it to null.
            if (App.DataStorage.CurrentUser == null && ConnectedDevice != null)
            {
                User defaultUser = new User(true);
                ActivateUncalibratedBPModel(defaultUser);
            }
            if (App.DataStorage.CurrentUser != null && ConnectedDevice != null)
            {
                SendUserData(App.DataStorage.CurrentUser);
            }
        }

        /// <summary>
        /// Does the same cleanup as DeviceConnectionLost; with the characteristics nulled,
        /// SendPacket drops writes until the next connection. SimbleeService is not cleared here.
        /// </summary>
        private void DeviceDisconnected(object sender, DeviceEventArgs e)
        {
            UserDialogs.Instance.Toast(AppResources.Device_Disconnected);
            ConnectedDevice = null;
            FromSimblee = null;
            ToSimblee = null;
            TTE_TTF = 0;
            SoC = 0;
            NautilusCom.reset();
            App.DataStorage.Reset();
        }

        private void DeviceConnectionLost(object sender, DeviceErrorEventArgs e)
        {
            UserDialogs.Instance.Toast(AppResources.Device_ConnectionLost);
            ConnectedDevice = null;
            FromSimblee = null;
            ToSimblee = null;
            TTE_TTF = 0;
            SoC = 0;
            NautilusCom.reset();
            App.DataStorage.Reset();
        }

        private void ScanTimeoutElapsed(object sender, System.EventArgs e)
        {
            // Along with StopScanningForDevices and ConnectToDevice, this is the only place that
            // clears IsScanning.
            IsScanning = false;
        }

        public async Task ConnectToDevice(Guid guid, ConnectParameters cp, CancellationToken token)
        {
            // IsScanning is only marked false here. The setup of characteristics happens in
            // DeviceConnected, not in this method.
            IsScanning = false;
            await BluetoothAdapter.ConnectToKnownDeviceAsync(guid, cp, token);
        }

        public async Task DisconnectFromDevice()
        {
            // Notifications are stopped before disconnecting. Any exception is swallowed, so if
            // the disconnect throws, ConnectedDevice keeps its value.
            try
            {
                if (FromSimblee != null)
                {
                    await FromSimblee.StopUpdatesAsync();
                }
                await BluetoothAdapter.DisconnectDeviceAsync(ConnectedDevice);
                ConnectedDevice = null;
            }
            catch (Exception)
            {
            }
        }

        #region Communication
        //Buffer for comparation of the previously received value
        private string PrevResult;

        /// <summary>
        /// Looks up the service, then the writer, then the listener. A failure at any step
        /// disconnects and nulls the service and both characteristics; a missing service only
        /// disconnects.
        /// </summary>
        private async Task InitSimblee()
        {
            //Receives the Service and calls subroutines for write and read characteristic
            try
            {
                IService service = await ConnectedDevice.GetServiceAsync(Guid.Parse(SIMBLEE_SERVICE_GUID));
                SimbleeService = service;

                if (SimbleeService != null)
                {
                    //Call Writer Subroutine
                    try
                    {
                        await StartSimbleeWriter();
                    }
                    catch (Exception e)
                    {
                        await DisconnectFromDevice();
                        SimbleeService = null;
                        FromSimblee = null;
                        ToSimblee = null;
                        return;
                    }

                    //Call Reader Subroutine
                    try
                    {
                        await StartSimbleeListener();
                    }
                    catch (Exception e)
                    {
                        await DisconnectFromDevice();
                        SimbleeService = null;
                        FromSimblee = null;
                        ToSimblee = null;
                        return;
                    }
                }
                else
                {
                    await DisconnectFromDevice();
                }
            }
            catch (Exception e)
            {
                await DisconnectFromDevice();
                SimbleeService = null;
                FromSimblee = null;
                ToSimblee = null;
            }
        }

        //Gets the Write Characteristic
        private async Task StartSimbleeWriter()
        {
            // Errors here are passed on, so the caller's catch disconnects and cleans up.
            ToSimblee = await SimbleeService.GetCharacteristicAsync(Guid.Parse(SIMBLEE_CHAR_GUID_WRITE));
            if (ToSimblee != null)
            {
                // Writes go out without waiting for a response from the peripheral.
                ToSimblee.WriteType = CharacteristicWriteType.WithoutResponse;
            }
        }

        //Gets all Read Characteristics and links them with the ReceivePacket subroutine
        private async Task StartSimbleeListener()
        {
            // With the bound 1, the loop runs exactly once, for index 0.
            for (int i = 0; i < 1; i++) //Only the 1st characteristic is needed for now
            {
                // Errors here are passed on, so the caller's catch disconnects and cleans up.
                FromSimblee = await SimbleeService.GetCharacteristicAsync(Guid.Parse(SIMBLEE_CHAR_GUID_READ[i]));
                if (FromSimblee != null)
                {
                    // Removing the handler before adding it keeps ReceivePacket attached once,
                    // even if setup runs again on the same characteristic object.
                    FromSimblee.ValueUpdated -= ReceivePacket;
                    FromSimblee.ValueUpdated += ReceivePacket;
                    // Updates start only after the handler is attached.
                    await FromSimblee.StartUpdatesAsync();
                }
            }
        }

        //Evaluates the received nautilus packet and links the payload with the Nautilus-Com library
        private void ReceivePacket(object sender, CharacteristicUpdatedEventArgs args)
        {
            byte[] incomingBytes = args.Characteristic.Value;
            // The bytes are formatted as hex for comparison, e.g. {0x01, 0xAB} becomes "01-AB".
            string result = BitConverter.ToString(incomingBytes);

            // A value identical to the previous one is dropped, including a genuinely repeated
            // packet. PrevResult is updated even for values of the wrong length.
            if (result != PrevResult)
            {
                PrevResult = result;
                // Only values of exactly 20 bytes reach NautilusCom_t.
                if (incomingBytes.Length == 20) //incomingBytes length is cut of if too long
                {
                    NautilusCom.receivePacket(incomingBytes);
                }
            }
        }

        //Sends a packet to the Nautilus-BPM module
        private async void SendPacket(object sender, SendPacketEventArgs e)
        {
            try
            {
                // When the characteristic is missing or not writable, the packet is dropped.
                // Exceptions are swallowed because this async void handler has no caller to report
                // to.
                if (ToSimblee != null && ToSimblee.CanWrite)
                {
                    await ToSimblee.WriteAsync(e.packet);
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region UserWired
        public void SendUserData(User user)
        {
            NautilusCom.setUserData(user.ToUserData_t());
        }

        /// <summary>
        /// Mutates the caller's User object, setting gains to 1 and offsets to 0, before it is
        /// converted and sent.
        /// </summary>
        public void ActivateCalibratedBPModel(User user)
        {
            user.GainSys = 1;
            user.GainDia = 1;
            user.OffsetSys = 0;
            user.OffsetDia = 0;
            NautilusCom.setUserData(user.ToUserData_t());
        }

        /// <summary>
        /// Same as the calibrated variant, but both gains are 0; DeviceConnected uses it for the
        /// default user.
        /// </summary>
        public void ActivateUncalibratedBPModel(User user)
        {
            user.GainSys = 0;
            user.GainDia = 0;
            user.OffsetSys = 0;
            user.OffsetDia = 0;
            NautilusCom.setUserData(user.ToUserData_t());

        }

        public void SendShutdown()
        {
            NautilusCom.shutdown();
        }

        public void GetStatus()
        {
            NautilusCom.getStatus();
        }
        #endregion

        #region PropertyChanged
        public bool IsScanning
        {
            get { return isScanning; }
            private set
            {
                if (isScanning == value) return;
                isScanning = value;
                OnPropertyChanged();
            }
        }
        private bool isScanning = false;

        public IDevice ConnectedDevice
        {
            get { return connectedDevice; }
            private set
            {
                if (connectedDevice == value) return;
                connectedDevice = value;
                OnPropertyChanged();
            }
        }
        private IDevice connectedDevice = null;

        public string FirmwareVersion
        {
            get { return firmwareVersion; }
            private set
            {
                if (firmwareVersion == value) return;
                firmwareVersion = value;
                OnPropertyChanged();
            }
        }
        private string firmwareVersion = null;

        public int SoC
        {
            get { return soc; }
            private set
            {
                if (soc == value) return;
                soc = value;
                OnPropertyChanged();
            }
        }
        private int soc = 0;

        public int TTE_TTF
        {
            get { return tte_ttf; }
            private set
            {
                if (tte_ttf == value) return;
                tte_ttf = value;
                OnPropertyChanged();
            }
        }
        private int tte_ttf = 0;

        public int CalcPercent
        {
            // Scales the raw peak count against 12 with integer division: raw 6 gives 50, raw 5
            // gives 41 (500/12), and raw values above 12 exceed 100. PropertyChanged fires when
            // the raw value changes.
            get { return calcPercent * 100 / NECESSARY_PEAKS_FOR_CALC; }
            private set
            {
                if (calcPercent == value) return;
                calcPercent = value;
                OnPropertyChanged();
            }
        }
        private const int NECESSARY_PEAKS_FOR_CALC = 12;
        private int calcPercent = 0;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters pass no argument.
        /// </summary>
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }
        #endregion
    }
}
