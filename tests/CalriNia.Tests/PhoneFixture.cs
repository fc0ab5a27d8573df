/*
 * Starts one simulated phone for the whole "Phone" collection and gives tests helpers that drive
 * it through text commands. The fixture points the data folders at a fresh temp folder, starts the
 * host, answers the first prompt and logs in. Tests then send commands through Run and check the
 * returned screen text with Shows. They read app state with OnMain, which WaitFor polls. RunHost
 * instead starts a separate host process, for tests that need a restart.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Host;
using Plugin.BLE;
using Xunit;

namespace CalriNia.Tests
{
    /// <summary>One phone with the app started, shared by the tests of the "Phone" collection.</summary>
    public class PhoneFixture
    {
        public PhoneHost Host { get; }
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "calrinia-phone-" + Guid.NewGuid().ToString("N"));

        public PhoneFixture()
        {
            // These are set before the host starts, so data folders derived from them lie inside
            // Folder rather than the real home.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Folder, "data"));
            Environment.SetEnvironmentVariable("HOME", Folder);
            Host = PhoneHost.Start();
            // The first prompt must appear before yes can answer it.
            Phone.WaitFor(this, () => Stubs.Phone.Prompts.Count > 0);
            Host.Run("yes");
            Phone.WaitFor(this, () => Host.VisiblePage is LoginPage);
            Host.Run("enter entPassword 10000");
            Host.Run("tap btnLogin");
            // Startup after login may take longer than the default 5 seconds, so this wait allows
            // 10.
            Phone.WaitFor(this, () => App.Initialized && Xamarin.Forms.Application.Current.MainPage is MainPage, 10);
            Host.Run("ok");
        }
    }

    [CollectionDefinition("Phone")]
    public class PhoneCollection : ICollectionFixture<PhoneFixture> { }

    /// <summary>Helpers for driving the phone as a person would.</summary>
    public static class Phone
    {
        /// <summary>Carries out the commands; returns every screen they showed.</summary>
        public static string Run(this PhoneFixture phone, params string[] commands)
        {
            // Screens are joined in command order, so a later Shows can match text from any of
            // them.
            return string.Concat(commands.Select(c => phone.Host.Run(c)));
        }

        public static void Shows(this string screen, string text)
        {
            Assert.True(screen.Contains(text), "expected \"" + text + "\" on the screen:\n" + screen);
        }

        public static T OnMain<T>(this PhoneFixture phone, Func<T> function)
        {
            // Runs the function through the host platform's Invoke and returns its result; tests
            // read view models and services only through this.
            return phone.Host.Platform.Invoke(function);
        }

        public static void WaitFor(this PhoneFixture phone, Func<bool> condition, double seconds = 5)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            // Polls every 100 ms, and the deadline is checked only after a false result. On
            // timeout the failure message carries the current screen.
            while (!phone.OnMain(condition))
            {
                if (DateTime.Now > until)
                    Assert.Fail("timed out waiting; the phone shows:\n" + phone.Host.Screen());
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Module numbers start at 1, the same numbering the "Connect n" command uses.
        /// </summary>
        public static SimulatedModule Module(int number) { return Radio.Instance.InRange[number - 1]; }

        /// <summary>Connects the module through the devices page, unless it is connected already.</summary>
        public static void Connect(this PhoneFixture phone, int number)
        {
            // When this module is already connected, nothing is done, so repeated calls don't
            // reconnect.
            if (phone.OnMain(() => App.BleCom.ConnectedDevice == Module(number)))
                return;
            phone.OnMain(() => { App.BleCom.DisconnectFromDevice(); return true; });
            phone.WaitFor(() => App.BleCom.ConnectedDevice == null);
            phone.Run("menu Devices");
            phone.WaitFor(() => phone.Host.Screen().Contains(Module(number).Name));
            // The current main page is kept so the wait below can tell when the app has replaced
            // it.
            var before = phone.OnMain(() => Xamarin.Forms.Application.Current.MainPage);
            phone.Run("tap Connect " + number);
            // Connected, the app puts up a new main page with the measurement page.
            phone.WaitFor(() => App.BleCom.ConnectedDevice == Module(number) && App.BleCom.SoC > 0 && Xamarin.Forms.Application.Current.MainPage != before, 10);
            phone.Run("wait 0.2");
            // The short pause above lets a prompt raised by connecting appear; a pending one is
            // dismissed with ok.
            if (Stubs.Phone.Prompts.Count > 0)
                phone.Run("ok");
        }

        /// <summary>Waits until the module reports blood pressure (12 beats after connecting).</summary>
        public static void WaitForPressure(this PhoneFixture phone)
        {
            // Skip(Count - 1) leaves only the newest reading. On an empty buffer nothing remains,
            // so Any is false and the wait goes on for up to 20 s.
            phone.WaitFor(() => App.DataStorage.HealthParamsBuffer.Skip(App.DataStorage.HealthParamsBuffer.Count - 1).Any(h => h.sbp != 0), 20);
        }

        /// <summary>Runs the host in a process of its own over the data folder, as a start from the phone's icon.</summary>
        public static string RunHost(string folder, params string[] commands)
        {
            Directory.CreateDirectory(folder);
            string bin = AppContext.BaseDirectory;
            string root = bin;
            // Walks up from the test binaries until it reaches the folder holding the solution
            // file.
            while (!File.Exists(Path.Combine(root, "CalriNia.slnx")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            // The output path ends in the configuration folder and then the framework folder, so
            // the parent's name gives the configuration used to find the host.
            string configuration = new DirectoryInfo(bin.TrimEnd('/')).Parent.Name;
            var start = new ProcessStartInfo("dotnet", Path.Combine(root, "stubs/Host/bin", configuration, "net10.0/Host.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            // The child gets its data folders the same way the fixture does, so two calls with one
            // folder see each other's saved data, like a restart.
            start.Environment["XDG_DATA_HOME"] = Path.Combine(folder, "data");
            start.Environment["HOME"] = folder;
            using (var process = Process.Start(start))
            {
                // quit is appended so the host exits and ReadToEnd can finish.
                foreach (var command in commands.Concat(new[] { "quit" }))
                    process.StandardInput.WriteLine(command);
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                // Both streams are read to the end before waiting, and the host must exit within
                // 60 s.
                Assert.True(process.WaitForExit(60000));
                return output;
            }
        }
    }
}
