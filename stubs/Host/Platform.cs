// Part of the phone's stand-in (no phone or renderer here): the platform services that
// Xamarin.Forms asks of a phone. One main thread runs a queue; timers and the animation ticker
// post to it; the phone's settings screens are only printed.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CalriNia;
using Plugin.BLE;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    public class PlatformServices : IPlatformServices
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread mainThread;

        /// <summary>Runs after each item of the main queue (the host lays out and tracks pages there).</summary>
        public Action AfterEachItem { get; set; } = () => { };
        public Action<Exception> OnError { get; set; } = e => Console.WriteLine("Exception: " + e);
        public event Action Quit = delegate { };

        public PlatformServices()
        {
            mainThread = new Thread(Loop) { IsBackground = true, Name = "main" };
            mainThread.Start();
        }

        private void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainContext(this));
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try { action(); AfterEachItem(); }
                catch (Exception e) { OnError(e); }
            }
        }

        private class MainContext : SynchronizationContext
        {
            private readonly PlatformServices services;
            public MainContext(PlatformServices services) { this.services = services; }
            public override void Post(SendOrPostCallback d, object state) { services.BeginInvokeOnMainThread(() => d(state)); }
            public override void Send(SendOrPostCallback d, object state) { services.Invoke(() => d(state)); }
            public override SynchronizationContext CreateCopy() { return this; }
        }

        /// <summary>Runs the function on the main thread and waits for its result.</summary>
        public T Invoke<T>(Func<T> function)
        {
            if (!IsInvokeRequired)
                return function();
            var done = new TaskCompletionSource<T>();
            queue.Add(() =>
            {
                try { done.SetResult(function()); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action action)
        {
            Invoke(() => { action(); return true; });
        }

        public bool IsInvokeRequired { get { return Thread.CurrentThread != mainThread; } }
        public void BeginInvokeOnMainThread(Action action) { queue.Add(action); }
        public Ticker CreateTicker() { return new HostTicker(this); }
        public Assembly[] GetAssemblies() { return AppDomain.CurrentDomain.GetAssemblies(); }

        public string GetHash(string input) { return GetMD5Hash(input); }

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "").ToLowerInvariant();
        }

        /// <summary>
        /// The sizes are fixed here, and the element type and the useOldSizes flag are ignored,
        /// where a phone's platform services take them into account.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) { return Color.Default; }
        /// <summary>
        /// Always Light here, whereas a phone reports the theme set in its system.
        /// </summary>
        public OSAppTheme RequestedTheme { get { return OSAppTheme.Light; } }
        /// <summary>
        /// Gives a null stream for every URI and fetches nothing, where a phone downloads the
        /// content.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) { return Task.FromResult<Stream>(null); }
        /// <summary>
        /// Throws here, where a phone hands out the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() { throw new NotSupportedException(); }
        public void OpenUriAction(Uri uri) { Stubs.Phone.Say("Browser opens " + uri); }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (timer != null && !callback())
                {
                    timer.Dispose();
                    timer = null;
                }
            }), null, interval, interval);
        }

        public string RuntimePlatform { get { return Device.Android; } }
        public void QuitApplication() { Quit(); }

        /// <summary>An estimate of what a phone would measure for a leaf view.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            double width = double.IsInfinity(widthConstraint) ? 300 : widthConstraint;
            switch (view)
            {
                case Label label:
                    double fontSize = label.FontSize > 0 ? label.FontSize : 14;
                    double textWidth = (label.Text ?? "").Length * fontSize * 0.5;
                    int lines = Math.Max(1, (int)Math.Ceiling(textWidth / Math.Max(width, 1)));
                    return new SizeRequest(new Size(Math.Min(textWidth, width), lines * fontSize * 1.3));
                case Button button:
                    return new SizeRequest(new Size(Math.Min((button.Text ?? "").Length * 8 + 32, width), 48));
                case Switch _:
                    return new SizeRequest(new Size(52, 32));
                case ActivityIndicator _:
                    return new SizeRequest(new Size(40, 40));
                case Image _:
                    return new SizeRequest(new Size(0, 0));
                case SKCanvasView _:
                case OxyPlot.Xamarin.Forms.PlotView _:
                    return new SizeRequest(new Size(width, double.IsInfinity(heightConstraint) ? 200 : heightConstraint), new Size(40, 40));
                default:
                    return new SizeRequest(new Size(Math.Min(150, width), 48));
            }
        }
    }

    /// <summary>Drives Xamarin.Forms animations at about 60 frames a second on the main thread.</summary>
    public class HostTicker : Ticker
    {
        private readonly PlatformServices services;
        private Timer timer;

        public HostTicker(PlatformServices services) { this.services = services; }

        protected override void EnableTimer()
        {
            timer = timer ?? new Timer(_ => services.BeginInvokeOnMainThread(() => SendSignals()), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    public class HostDeviceInfo : DeviceInfo
    {
        public Size Screen { get; set; } = new Size(360, 640);
        public override Size PixelScreenSize { get { return Screen; } }
        public override Size ScaledScreenSize { get { return Screen; } }
        /// <summary>
        /// Fixed at 1, so pixel and scaled sizes are the same, where a phone reports its display
        /// density.
        /// </summary>
        public override double ScalingFactor { get { return 1; } }
    }

    public class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() { return new ResourceDictionary(); }
    }

    /// <summary>The phone's Bluetooth and location switches, and its settings screens.</summary>
    public class PermissionHandler : IPermissionHandler
    {
        public static bool LocationOn { get; set; } = true;

        public bool IsBluetoothEnabled() { return Radio.Instance.IsOn; }
        public bool IsLocationEnabled() { return LocationOn; }
        public void ShowBluetoothSetting() { Stubs.Phone.Say("Phone settings open: Bluetooth"); }
        public void ShowLocationSetting() { Stubs.Phone.Say("Phone settings open: Location"); }
    }
}
