/*
 * Runs the device features end to end on the shared simulated phone: scanning, connecting, live
 * readings, status and shutdown, a lost link and reconnecting at start. Tests work through the
 * menu commands that the host runs and reach app state with phone.OnMain. Every test that changes
 * the link, the Bluetooth radio or a module's power sets it back, because the other tests share
 * the same app and the same two modules.
 */
using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace CalriNia.Tests
{
    [Collection("Phone")]
    public class DeviceTests
    {
        private readonly PhoneFixture phone;

        public DeviceTests(PhoneFixture phone) { this.phone = phone; }

        [Fact]
        public void ScanListsTheNamedModulesAndConnectSendsTheEmptyProfile()
        {
            // Without a user the connect sends an empty profile, and without a link the scan lists
            // every module.
            phone.OnMain(() => { App.DataStorage.CurrentUser = null; return App.BleCom.DisconnectFromDevice(); });
            phone.Run("menu Devices");
            phone.WaitFor(() => phone.Host.Screen().Contains("BPM-Module 2"));
            string devices = phone.Run("wait 0.5");
            // Two Connect buttons mean both simulated modules appear and neither is connected.
            Assert.Equal(2, devices.Split('\n').Count(l => l.Contains("[Connect]")));

            (phone.Run("tap Connect 1")).Shows("dialog: Connecting to BPM-Module 1");
            phone.WaitFor(() => App.BleCom.ConnectedDevice == Phone.Module(1));
            phone.WaitFor(() => phone.Host.VisiblePage is MeasurementPage);
            (phone.Run("ok", "menu")).Shows("Success: Connected to BPM-Module 1!");
            (phone.Run("menu")).Shows("Module\nBPM-Module 1");
            // The zero profile with gains 0 selects the module's uncalibrated model.
            phone.WaitFor(() => Phone.Module(1).UserData[0] == 0x10);
            Assert.Equal(new byte[] { 0, 0x2 + 0x8 + 0x20, 0, 0, 0 }, Phone.Module(1).UserData.Skip(1).Take(5));
            phone.Run("back");

            // A refresh lists the connected module first, and its button disconnects it.
            phone.Run("menu Devices", "tap Refresh", "wait 1").Shows("row 1: BPM-Module 1\n  row 1: [Disconnect]");
            int changes = 0, offMain = 0;
            // The handler counts every change of the page's device list and how many came from a
            // thread other than the UI thread; both counters are then read through OnMain.
            phone.OnMain(() =>
            {
                ((DevicesPageViewModel)phone.Host.VisiblePage.BindingContext).DiscoveredDevices.CollectionChanged += (s, e) =>
                {
                    changes++;
                    offMain += Device.IsInvokeRequired ? 1 : 0;
                };
                return true;
            });
            phone.Run("tap Disconnect 1");
            // Waiting for a change as well makes sure the disconnect has already rebuilt the list
            // before offMain is read.
            phone.WaitFor(() => App.BleCom.ConnectedDevice == null && changes > 0);
            // The list that the page shows is refreshed on the UI thread.
            Assert.Equal(0, phone.OnMain(() => offMain));

            // A scan that is stopped no longer shows as running.
            phone.WaitFor(() => App.BleCom.IsScanning);
            // IsScanning must be false straight after the stop, with no wait in between.
            phone.OnMain(() => App.BleCom.StopScanningForDevices());
            Assert.False(phone.OnMain(() => App.BleCom.IsScanning));
        }

        [Fact]
        public void ReadingsReachDataStorageAndTheMeasurementPage()
        {
            phone.Connect(1);
            phone.WaitForPressure();
            phone.WaitFor(() => App.DataStorage.CurrentSBP != 0, 6);
            string folder = Path.Combine(phone.Folder, "snap");
            string screen = phone.Run("menu Measurement", "wait 0.5", "snap " + folder);
            // A measurement page opened again at the same size is laid out too, and only the shown
            // page listens to the module.
            screen.Shows("canvas skEcg: 340x128");
            phone.Run("menu Measurement");
            // The private EcgPulseUpdated field holds the event's handlers; exactly one of them
            // may belong to a MeasurementPage, so opening the page again must not leave the
            // earlier page subscribed.
            var listeners = typeof(BleCom).GetField("EcgPulseUpdated", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            Assert.Single(phone.OnMain(() => ((Delegate)listeners.GetValue(App.BleCom)).GetInvocationList()), d => d.Target is MeasurementPage);

            var (sbp, dbp, hr) = phone.OnMain(() => (App.DataStorage.CurrentSBP, App.DataStorage.CurrentDBP, App.DataStorage.CurrentHR));
            // The ranges match the simulated module: a model of 120 ±4 over 80 ±3, and a heart
            // rate of 67 to 73 from its 70 ±3 beats a minute.
            Assert.InRange(sbp, 100, 140);
            Assert.InRange(dbp, 60, 100);
            Assert.InRange(hr, 60, 80);
            // 100 is the value that a lost link resets to, so a different value shows that
            // readings have arrived.
            Assert.NotEqual(100f, phone.OnMain(() => App.DataStorage.CumulativeVT));

            // The ECG trace is drawn in red on white.
            using (var bitmap = SkiaSharp.SKBitmap.Decode(Path.Combine(folder, "skEcg.png")))
                Assert.Contains(bitmap.Pixels, p => p.Red > 200 && p.Green < 80);

            // The labels follow DataStorage's 5 s refresh.
            phone.WaitFor(() => System.Text.RegularExpressions.Regex.IsMatch(phone.Host.Screen(), @"HR\n\d+\n\d+\n\d+\n"), 6);

            string landscape = phone.Run("rotate", "wait 0.3");
            phone.WaitFor(() => App.ScreenWidth > App.ScreenHeight, 3);
            // After turning, the canvas gets a new size; the second rotate turns the phone back
            // for later tests.
            Assert.DoesNotContain("canvas skEcg: 340x128", landscape);
            phone.Run("rotate");
        }

        [Fact]
        public void StatusFollowsTheModuleAndShutdownDisconnects()
        {
            phone.Connect(2);
            int statuses = 0;
            // GetStatus asks for a status packet at once; the simulated module stores version
            // 0x0102 low byte first, which the app shows as "1.2".
            phone.OnMain(() => { App.BleCom.StatusUpdated += (s, e) => statuses++; App.BleCom.GetStatus(); return true; });
            phone.WaitFor(() => statuses > 0);
            Assert.Equal("1.2", phone.OnMain(() => App.BleCom.FirmwareVersion));
            phone.Run("menu").Shows(phone.OnMain(() => App.BleCom.SoC) + " %");
            phone.Run("back");

            // On SHUTDOWN the module sends a status with its shutdown flag, stops streaming and
            // drops the link 200 ms later, so both toasts show.
            phone.OnMain(() => { App.BleCom.SendShutdown(); return true; });
            phone.WaitFor(() => App.BleCom.ConnectedDevice == null);
            string screen = phone.Run("wait 0.3");
            (screen).Shows("Toast: The module is switching off.");
            (screen).Shows("Toast: Module disconnected.");

            // The module is gone now: connecting to it fails.
            phone.OnMain(() => Application.Current.MainPage = new MainPage());
            phone.Run("ok", "menu Devices");
            // The command is run with module 2 directly; the module stays switched off, so the
            // connect must fail.
            phone.OnMain(() => { ((DevicesPageViewModel)phone.Host.VisiblePage.BindingContext).ConnectCommand.Execute(Phone.Module(2)); return true; });
            phone.WaitFor(() => phone.Host.Screen().Contains("Error: Could not connect to the module."), 5);
            // The person switches the module on again for the other tests.
            Phone.Module(2).PoweredOn = true;
        }

        [Fact]
        public void CancellingAConnectShowsCouldNotConnect()
        {
            phone.OnMain(() => App.BleCom.DisconnectFromDevice());
            phone.Run("menu Devices");
            phone.WaitFor(() => phone.Host.Screen().Contains("BPM-Module 1"));
            phone.Run("tap Connect 1");
            (phone.Run("no", "wait 0.6")).Shows("Error: Could not connect to the module.");
            Assert.Null(phone.OnMain(() => App.BleCom.ConnectedDevice));
        }

        [Fact]
        public void BluetoothOffDropsTheLinkAndResetsTheReadings()
        {
            phone.Connect(1);
            phone.WaitFor(() => App.DataStorage.CurrentHR != 0);
            string screen = phone.Run("bluetooth off", "wait 0.3");
            // Bluetooth is switched on again before the checks, so a failed assertion still leaves
            // the radio on for the other tests.
            phone.Run("bluetooth on");

            (screen).Shows("Toast: Connection to the module lost.");
            Assert.Equal((null, 0, 100f), phone.OnMain(() => (App.BleCom.ConnectedDevice, App.DataStorage.CurrentHR, App.DataStorage.CumulativeVT)));
        }

        [Fact]
        public void ReconnectsToTheLastModuleAtTheNextStart()
        {
            // A new folder for each run means the first start finds no stored module; the three
            // RunHost calls share it, so saved settings carry from one start to the next.
            string folder = Path.Combine(Path.GetTempPath(), "calrinia-reconnect-" + Guid.NewGuid().ToString("N"));
            // Reconnect on, no module stored yet: the devices page opens.
            string first = Phone.RunHost(folder, "yes", "wait 3", "enter entPassword 10000", "tap btnLogin", "wait 0.5", "menu Settings", "toggle swiReconnect", "wait 0.5", "quit");
            // The second start has reconnect on but no module stored, so it must open the devices
            // page; connecting there stores module 1.
            string second = Phone.RunHost(folder, "wait 3.5", "wait 1", "tap Connect 1", "wait 1");
            string third = Phone.RunHost(folder, "wait 3.5", "wait 1", "menu");

            (first).Shows("switch swiReconnect: on");
            (second.Substring(second.IndexOf("> wait 1"))).Shows("== Devices");
            // At the third start the app connects to module 1 by itself, and the menu shows it.
            Assert.Contains("Success: Connected to BPM-Module 1!", third);
            (third.Substring(third.IndexOf("> menu"))).Shows("BPM-Module 1");
        }
    }
}
