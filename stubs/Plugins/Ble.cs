// Stand-in for Plugin.BLE (not served here): the phone's Bluetooth LE radio. Its only peers are
// the simulated sensor modules of SimulatedModule.cs (two named modules and one nameless
// advertiser in range). Events reach the app on the main thread, as the phone delivers them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using Stubs;

namespace Plugin.BLE.Abstractions
{
    public enum DeviceState { Disconnected, Connecting, Connected, Limited }
    public enum ScanMode { Passive, LowPower, Balanced, LowLatency }
    public enum ConnectionInterval { Normal, High, Low }
    public enum CharacteristicWriteType { Default, WithResponse, WithoutResponse }

    public struct ConnectParameters
    {
        /// <summary>
        /// Both arguments are dropped here, unlike Plugin.BLE, which keeps them as AutoConnect and
        /// ForceBleTransport.
        /// </summary>
        public ConnectParameters(bool autoconnect = false, bool forceBleTransport = false)
        {
        }
    }
}

namespace Plugin.BLE.Abstractions.EventArgs
{
    public class DeviceEventArgs : System.EventArgs
    {
        public IDevice Device { get; set; }
    }

    public class DeviceErrorEventArgs : DeviceEventArgs
    {
    }

    public class CharacteristicUpdatedEventArgs : System.EventArgs
    {
        public CharacteristicUpdatedEventArgs(ICharacteristic characteristic) { Characteristic = characteristic; }
        public ICharacteristic Characteristic { get; }
    }
}

namespace Plugin.BLE.Abstractions.Exceptions
{
    public class DeviceConnectionException : Exception
    {
        public DeviceConnectionException(string message) : base(message)
        {
        }
    }
}

namespace Plugin.BLE.Abstractions.Contracts
{
    public interface IBluetoothLE
    {
        bool IsOn { get; }
        IAdapter Adapter { get; }
    }

    public interface IAdapter
    {
        event EventHandler<DeviceEventArgs> DeviceDiscovered;
        event EventHandler<DeviceEventArgs> DeviceConnected;
        event EventHandler<DeviceEventArgs> DeviceDisconnected;
        event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        event EventHandler ScanTimeoutElapsed;
        int ScanTimeout { get; set; }
        ScanMode ScanMode { get; set; }
        Task StartScanningForDevicesAsync(Guid[] serviceUuids = null, Func<IDevice, bool> deviceFilter = null, bool allowDuplicatesKey = false, CancellationToken cancellationToken = default(CancellationToken));
        Task StopScanningForDevicesAsync();
        Task<IDevice> ConnectToKnownDeviceAsync(Guid deviceGuid, ConnectParameters connectParameters = default(ConnectParameters), CancellationToken cancellationToken = default(CancellationToken));
        Task DisconnectDeviceAsync(IDevice device);
    }

    public interface IDevice
    {
        Guid Id { get; }
        string Name { get; }
        DeviceState State { get; }
        bool UpdateConnectionInterval(ConnectionInterval interval);
        Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default(CancellationToken));
    }

    public interface IService
    {
        Guid Id { get; }
        Task<ICharacteristic> GetCharacteristicAsync(Guid id);
    }

    public interface ICharacteristic
    {
        event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;
        Guid Id { get; }
        byte[] Value { get; }
        bool CanWrite { get; }
        CharacteristicWriteType WriteType { get; set; }
        Task<bool> WriteAsync(byte[] data, CancellationToken cancellationToken = default(CancellationToken));
        Task StartUpdatesAsync(CancellationToken cancellationToken = default(CancellationToken));
        Task StopUpdatesAsync(CancellationToken cancellationToken = default(CancellationToken));
    }
}

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        public static IBluetoothLE Current { get { return Radio.Instance; } }
    }

    /// <summary>The phone's radio, with the modules in range.</summary>
    public class Radio : IBluetoothLE, IAdapter
    {
        public static readonly Radio Instance = new Radio();

        private readonly object sync = new object();
        private CancellationTokenSource scan;
        private bool isOn = true;

        /// <summary>What is in range: two modules and an advertiser with no name.</summary>
        public List<SimulatedModule> InRange { get; } = new List<SimulatedModule>
        {
            new SimulatedModule(new Guid("00000000-0000-0000-0000-c0ffee000001"), "BPM-Module 1"),
            new SimulatedModule(new Guid("00000000-0000-0000-0000-c0ffee000002"), "BPM-Module 2"),
            new SimulatedModule(new Guid("00000000-0000-0000-0000-0000beac0000"), null),
        };

        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler<DeviceEventArgs> DeviceConnected;
        public event EventHandler<DeviceEventArgs> DeviceDisconnected;
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        public event EventHandler ScanTimeoutElapsed;

        public bool IsOn { get { return isOn; } }
        public IAdapter Adapter { get { return this; } }
        public int ScanTimeout { get; set; } = 10000;
        /// <summary>
        /// Stored but never read by the scan here, whereas Plugin.BLE applies it to the radio's
        /// scan settings.
        /// </summary>
        public ScanMode ScanMode { get; set; }

        /// <summary>The phone's Bluetooth switch; switching it off drops a live link.</summary>
        public void SwitchBluetooth(bool on)
        {
            isOn = on;
            if (!on)
            {
                StopScanningForDevicesAsync();
                foreach (var module in InRange.Where(m => m.State == DeviceState.Connected))
                {
                    module.Disconnect();
                    Phone.OnMainThread(() => DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs { Device = module }));
                }
            }
        }

        /// <summary>
        /// The service ids, the device filter, the duplicates flag and the token are all ignored
        /// here, so every powered, disconnected module is reported. Plugin.BLE reports only devices
        /// that pass the filter and stops when the token is cancelled.
        /// </summary>
        public async Task StartScanningForDevicesAsync(Guid[] serviceUuids = null, Func<IDevice, bool> deviceFilter = null, bool allowDuplicatesKey = false, CancellationToken cancellationToken = default(CancellationToken))
        {
            CancellationTokenSource mine;
            lock (sync)
            {
                scan?.Cancel();
                scan = mine = new CancellationTokenSource();
            }
            try
            {
                var started = DateTime.Now;
                foreach (var module in InRange.Where(m => m.PoweredOn && m.State == DeviceState.Disconnected).ToList())
                {
                    await Task.Delay(300, mine.Token);
                    if (isOn)
                        await Phone.OnMainThread(() => DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = module }));
                }
                var rest = ScanTimeout - (int)(DateTime.Now - started).TotalMilliseconds;
                await Task.Delay(Math.Max(rest, 0), mine.Token);
                lock (sync)
                    if (scan == mine) scan = null;
                await Phone.OnMainThread(() => ScanTimeoutElapsed?.Invoke(this, System.EventArgs.Empty));
            }
            catch (OperationCanceledException)
            {
            }
        }

        public Task StopScanningForDevicesAsync()
        {
            lock (sync)
            {
                scan?.Cancel();
                scan = null;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// The connect parameters have no effect here, so asking for autoconnect changes nothing.
        /// </summary>
        public async Task<IDevice> ConnectToKnownDeviceAsync(Guid deviceGuid, ConnectParameters connectParameters = default(ConnectParameters), CancellationToken cancellationToken = default(CancellationToken))
        {
            var module = InRange.FirstOrDefault(m => m.Id == deviceGuid);
            // Connecting takes a moment, and the caller may give up meanwhile.
            await Task.Delay(500, cancellationToken);
            if (!isOn || module == null || !module.PoweredOn || module.Name == null)
                throw new DeviceConnectionException("Device not found or not connectable");
            module.Connect();
            module.ShutDown = () =>
            {
                module.Disconnect();
                Phone.OnMainThread(() => DeviceDisconnected?.Invoke(this, new DeviceEventArgs { Device = module }));
            };
            await Phone.OnMainThread(() => DeviceConnected?.Invoke(this, new DeviceEventArgs { Device = module }));
            return module;
        }

        public async Task DisconnectDeviceAsync(IDevice device)
        {
            var module = device as SimulatedModule;
            if (module == null || module.State != DeviceState.Connected)
                return;
            module.Disconnect();
            await Phone.OnMainThread(() => DeviceDisconnected?.Invoke(this, new DeviceEventArgs { Device = module }));
        }
    }
}
