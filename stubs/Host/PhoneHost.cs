// Part of the phone's stand-in: brings Xamarin.Forms up on the host platform, starts the app,
// lays out and tracks the visible page, and carries out the typed commands (see README). It knows
// Xamarin.Forms elements, not the app's pages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using CalriNia;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Xamarin.Forms;
using Plugin.BLE;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Stubs;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Element = Xamarin.Forms.Element;
using SvgExporter = OxyPlot.SvgExporter;

namespace Host
{
    public class PhoneHost
    {
        private static readonly FieldInfo NameValues = typeof(NameScope).GetField("_values", BindingFlags.Instance | BindingFlags.NonPublic);
        // A renderer marks each element it shows as platform-enabled; Xamarin.Forms lays out only those.
        private static readonly PropertyInfo PlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        private readonly HostDeviceInfo deviceInfo = new HostDeviceInfo();
        private List<Page> shownChain = new List<Page>();
        private Size laidOutSize;
        // What was said since the current command began: each screen of the command shows it.
        private readonly List<string> shownMessages = new List<string>();

        public PlatformServices Platform { get; }
        public App App { get; private set; }
        public bool Quitting { get; private set; }

        private PhoneHost()
        {
            Platform = new PlatformServices();
            Platform.AfterEachItem = Track;
            Platform.Quit += () => Quitting = true;
            Device.PlatformServices = Platform;
            Device.Info = deviceInfo;
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlags(new string[0]);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IPermissionHandler, PermissionHandler>();
            SKCanvasView.IsShown = view => Platform.Invoke(() => IsShown(view));
        }

        private static string SwitchesFile { get { return Path.Combine(Phone.DataFolder, "switches.txt"); } }

        /// <summary>The phone's Bluetooth and location switches stay as they were left.</summary>
        private static void Switch(string name, bool on)
        {
            if (name == "bluetooth")
                Radio.Instance.SwitchBluetooth(on);
            else
                PermissionHandler.LocationOn = on;
            File.WriteAllLines(SwitchesFile, new[] { "bluetooth " + (Radio.Instance.IsOn ? "on" : "off"), "location " + (PermissionHandler.LocationOn ? "on" : "off") });
        }

        /// <summary>Brings the phone up with the app started, as a tap on its icon does.</summary>
        public static PhoneHost Start()
        {
            if (File.Exists(SwitchesFile))
                foreach (var line in File.ReadAllLines(SwitchesFile).Select(l => l.Split(' ')))
                    Switch(line[0], line[1] == "on");
            var host = new PhoneHost();
            host.Platform.Invoke(() =>
            {
                App.ScreenWidth = host.deviceInfo.Screen.Width;
                App.ScreenHeight = host.deviceInfo.Screen.Height;
                host.App = new App();
                ((IApplicationController)host.App).SetAppIndexingProvider(null);
                host.App.SendStart();
                host.Track();
            });
            return host;
        }

        #region Visible page
        /// <summary>The pages from the main page down to the one on screen.</summary>
        public List<Page> Chain()
        {
            var chain = new List<Page>();
            Page page = Application.Current?.MainPage;
            if (page?.Navigation.ModalStack.Count > 0)
                page = page.Navigation.ModalStack.Last();
            while (page != null)
            {
                chain.Add(page);
                if (page is MasterDetailPage master)
                    page = master.IsPresented ? master.Master : master.Detail;
                else if (page is NavigationPage navigation)
                    page = navigation.CurrentPage;
                else if (page is TabbedPage tabbed)
                    page = tabbed.CurrentPage;
                else
                    page = null;
            }
            return chain;
        }

        public Page VisiblePage { get { return Platform.Invoke(() => Chain().LastOrDefault()); } }

        /// <summary>Lays out pages that came into view and tells pages that they appear or go.</summary>
        private void Track()
        {
            var chain = Chain();
            bool enabled = false;
            foreach (var page in chain)
                enabled |= Enable(page);
            if (enabled && chain.LastOrDefault() is Page shown)
                shown.ForceLayout();
            if (!chain.SequenceEqual(shownChain) || laidOutSize != deviceInfo.Screen)
            {
                laidOutSize = deviceInfo.Screen;
                var screen = new Rectangle(0, 0, deviceInfo.Screen.Width, deviceInfo.Screen.Height);
                foreach (var page in chain)
                {
                    if (page is MasterDetailPage master)
                    {
                        ((IMasterDetailPageController)master).MasterBounds = new Rectangle(0, 0, screen.Width * 0.8, screen.Height);
                        ((IMasterDetailPageController)master).DetailBounds = screen;
                    }
                    // Every page of the chain fills the screen (the host draws no bars).
                    page.Layout(screen);
                }
            }
            if (!chain.SequenceEqual(shownChain))
            {
                var old = shownChain;
                shownChain = chain;
                foreach (var page in old.Where(p => !chain.Contains(p)).Reverse())
                    ((IPageController)page).SendDisappearing();
                foreach (var page in chain.Where(p => !old.Contains(p)))
                    ((IPageController)page).SendAppearing();
            }
        }

        /// <summary>Enables the element and what hangs under it, as renderers would; true when any was new.</summary>
        private static bool Enable(Element element)
        {
            bool changed = false;
            if (element is VisualElement visual && !visual.IsPlatformEnabled)
            {
                // Set by reflection, where a device's renderer would set it when it creates the
                // native view. Only logical children and list view cells reached here get marked.
                PlatformEnabled.SetValue(visual, true);
                changed = true;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                changed |= Enable(child);
            if (element is ListView list)
                foreach (Cell cell in list.TemplatedItems)
                    if (cell is ViewCell viewCell && viewCell.View != null)
                        changed |= Enable(viewCell.View);
            return changed;
        }

        /// <summary>A view is shown when it hangs under the visible page.</summary>
        private bool IsShown(Element view)
        {
            var chain = Chain();
            for (Element e = view; e != null; e = e.Parent)
                if (e is Page page)
                    return chain.Contains(page);
            return false;
        }

        /// <summary>The visible elements of the page in reading order, with their list row (0 outside a list).</summary>
        private IEnumerable<Tuple<Element, int, ListView>> Elements(Element element, int row = 0, ListView list = null)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                yield break;
            yield return Tuple.Create(element, row, list);
            IEnumerable<Element> children;
            if (element is ListView listView)
            {
                if (listView.HeaderElement != null)
                    foreach (var child in Elements(listView.HeaderElement))
                        yield return child;
                int n = 0;
                foreach (Cell cell in listView.TemplatedItems)
                {
                    n++;
                    foreach (var child in Elements(cell is ViewCell viewCell ? viewCell.View : (Element)cell, n, listView))
                        yield return child;
                }
                yield break;
            }
            else if (element is TabbedPage)
                children = new Element[0];
            else if (element is ContentPage page)
                children = new[] { page.Content };
            else if (element is ScrollView scroll)
                children = new[] { scroll.Content };
            else if (element is ContentView content)
                children = new[] { content.Content };
            else if (element is Layout<View> layout)
                children = layout.Children;
            else
                children = new Element[0];
            foreach (var child in children.Where(c => c != null))
                foreach (var item in Elements(child, row, list))
                    yield return item;
        }

        private static string NameOf(Element element)
        {
            for (Element e = element; e != null; e = e.Parent)
            {
                if (NameScope.GetNameScope(e) is NameScope scope && NameValues.GetValue(scope) is Dictionary<object, string> names && names.TryGetValue(element, out var name))
                    return name;
            }
            return null;
        }
        #endregion

        #region Screen
        /// <summary>What the phone shows now, as text.</summary>
        public string Screen()
        {
            return Platform.Invoke(() =>
            {
                var text = new StringBuilder();
                var chain = Chain();
                var leaf = chain.LastOrDefault();
                if (leaf == null)
                    return "(no page)\n";
                text.AppendLine("== " + (leaf.Title ?? leaf.GetType().Name) + (chain.OfType<MasterDetailPage>().Any(m => m.IsPresented) ? " (menu)" : ""));
                var tabbed = chain.OfType<TabbedPage>().LastOrDefault();
                if (tabbed != null)
                    text.AppendLine("tabs: " + string.Join(" | ", tabbed.Children.Select(c => (c == tabbed.CurrentPage ? "*" : "") + c.Title)));
                var toolbar = chain.SelectMany(p => p.ToolbarItems).Select(t => "[" + t.Text + "]").ToList();
                if (toolbar.Count > 0)
                    text.AppendLine("toolbar: " + string.Join(" ", toolbar));
                foreach (var item in Elements(leaf))
                {
                    string line = Describe(item.Item1);
                    if (line != null)
                        text.AppendLine((item.Item2 > 0 ? "  row " + item.Item2 + ": " : "") + line);
                }
                foreach (var prompt in Phone.Prompts)
                    text.AppendLine("dialog: " + prompt);
                shownMessages.AddRange(Phone.TakeMessages());
                foreach (var message in shownMessages)
                    text.AppendLine(message);
                return text.ToString();
            });
        }

        private static string Describe(Element element)
        {
            string name = NameOf(element);
            string named = name == null ? "" : name + ": ";
            switch (element)
            {
                case Label label:
                    return string.IsNullOrEmpty(label.Text) ? null : label.Text;
                case Button button:
                    return "[" + button.Text + "]" + (button.IsEnabled ? "" : " (disabled)");
                case Entry entry:
                    return "entry " + named + "\"" + entry.Text + "\"" + (string.IsNullOrEmpty(entry.Text) && entry.Placeholder != null ? " (" + entry.Placeholder + ")" : "");
                case Switch toggle:
                    return "switch " + named + (toggle.IsToggled ? "on" : "off");
                case Picker picker:
                    var items = picker.ItemsSource != null ? picker.ItemsSource.Cast<object>().Select(i => i.ToString()).ToList() : picker.Items.ToList();
                    return "picker " + named + string.Join(" | ", items.Select((t, i) => (i == picker.SelectedIndex ? "*" : "") + i + " " + t));
                case TimePicker time:
                    return "time " + named + time.Time.ToString(@"hh\:mm");
                case ActivityIndicator busy:
                    return busy.IsRunning ? "(busy)" : null;
                case Image image:
                    return image.Source == null ? null : "image " + (image.Source as FileImageSource)?.File;
                case SKCanvasView canvas:
                    return "canvas " + named + (int)canvas.Width + "x" + (int)canvas.Height;
                case PlotView plot:
                    if (plot.Model == null)
                        return "plot " + named + "(empty)";
                    var series = plot.Model.Series.Select(s => (s.Title ?? s.GetType().Name) + " " + Points(s));
                    return "plot " + named + plot.Model.Title + ": " + string.Join(", ", series);
                default:
                    return null;
            }
        }

        private static string Points(Series series)
        {
            if (series is DataPointSeries points)
                return points.Points.Count + " points";
            if (series is HeatMapSeries heat)
                return heat.Data.GetLength(0) + " cells";
            return "";
        }
        #endregion

        #region Commands
        /// <summary>Carries out one command and returns the screen after it.</summary>
        public string Run(string line)
        {
            var words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return Screen();
            string rest = line.Trim().Substring(words[0].Length).Trim();
            Platform.Invoke(() => shownMessages.Clear());
            try
            {
                switch (words[0].ToLowerInvariant())
                {
                    case "wait":
                        Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest, CultureInfo.InvariantCulture)));
                        break;
                    case "bluetooth":
                    case "location":
                        Switch(words[0], rest == "on");
                        break;
                    case "yes":
                    case "no":
                    case "ok":
                        var prompt = Phone.Prompts.LastOrDefault();
                        if (prompt == null)
                            return "no dialog is open\n" + Screen();
                        prompt.Close(words[0] != "no");
                        break;
                    case "quit":
                        Quitting = true;
                        return "";
                    default:
                        string error = Platform.Invoke(() => Act(words, rest));
                        if (error != null)
                            return error + "\n" + Screen();
                        break;
                }
            }
            catch (Exception e)
            {
                return "error: " + e.Message + "\n" + Screen();
            }
            // Lets what the command started (awaits, navigation) settle on the main thread.
            for (int i = 0; i < 3; i++)
            {
                // Unlike a device, whose main loop keeps running, work here gets three 30 ms
                // pauses, each ending in a call through Platform.Invoke, before the screen is
                // read. Work still running after that shows only on a later screen.
                Thread.Sleep(30);
                Platform.Invoke(() => { });
            }
            return Screen();
        }

        /// <summary>A command on the main thread; returns an error text or null.</summary>
        private string Act(string[] words, string rest)
        {
            var chain = Chain();
            var leaf = chain.Last();
            var elements = Elements(leaf).ToList();
            switch (words[0].ToLowerInvariant())
            {
                case "menu":
                    var master = chain.OfType<MasterDetailPage>().FirstOrDefault();
                    if (master == null)
                        return "no menu here";
                    master.IsPresented = true;
                    if (rest.Length > 0)
                    {
                        var list = Elements(master.Master).Select(e => e.Item1).OfType<ListView>().First();
                        int index = list.ItemsSource.Cast<object>().ToList().FindIndex(i => (i.GetType().GetProperty("Title")?.GetValue(i) as string) == rest);
                        if (index < 0)
                            return "no menu entry " + rest;
                        list.NotifyRowTapped(index, null);
                    }
                    return null;
                case "tap":
                    int row = 0;
                    string target = rest;
                    if (words.Length > 2 && int.TryParse(words.Last(), out row))
                        target = rest.Substring(0, rest.LastIndexOf(' ')).Trim();
                    var toolbarItem = chain.SelectMany(p => p.ToolbarItems).FirstOrDefault(t => t.Text == target || NameOf(t) == target);
                    if (toolbarItem != null && row == 0)
                    {
                        ((IMenuItemController)toolbarItem).Activate();
                        return null;
                    }
                    var button = elements.Where(e => row == 0 || e.Item2 == row).Select(e => e.Item1).OfType<Button>().FirstOrDefault(b => b.Text == target || NameOf(b) == target || (b.Text ?? "").StartsWith(target));
                    if (button == null)
                        return "no button " + rest;
                    if (!button.IsEnabled)
                        return "button " + target + " is disabled";
                    ((IButtonController)button).SendClicked();
                    return null;
                case "row":
                    var lists = elements.Select(e => e.Item1).OfType<ListView>().ToList();
                    var listView = words.Length > 2 ? lists.FirstOrDefault(l => NameOf(l) == words[2]) : lists.FirstOrDefault();
                    if (listView == null)
                        return "no list here";
                    int n = int.Parse(words[1]);
                    listView.NotifyRowTapped(n - 1, listView.TemplatedItems[n - 1]);
                    return null;
                case "tab":
                    var tabbed = chain.OfType<TabbedPage>().LastOrDefault();
                    var tab = tabbed?.Children.FirstOrDefault(c => c.Title == rest);
                    if (tab == null)
                        return "no tab " + rest;
                    tabbed.CurrentPage = tab;
                    return null;
                case "back":
                    var presented = chain.OfType<MasterDetailPage>().FirstOrDefault(m => m.IsPresented);
                    if (presented != null)
                        presented.IsPresented = false;
                    else if (chain.OfType<NavigationPage>().LastOrDefault(p => p.Navigation.NavigationStack.Count > 1) is NavigationPage navigation)
                        navigation.PopAsync();
                    else
                        return "nothing to go back to";
                    return null;
                case "rotate":
                    // Rotating only swaps the stored screen size; the next Track sees it differ
                    // from laidOutSize and lays every page of the chain out again.
                    deviceInfo.Screen = new Size(deviceInfo.Screen.Height, deviceInfo.Screen.Width);
                    deviceInfo.CurrentOrientation = deviceInfo.Screen.Width > deviceInfo.Screen.Height ? DeviceOrientation.Landscape : DeviceOrientation.Portrait;
                    return null;
                case "snap":
                    return Snap(elements.Select(e => e.Item1), rest);
            }
            var named = elements.Select(e => e.Item1).FirstOrDefault(e => NameOf(e) == (words.Length > 1 ? words[1] : ""));
            if (named == null)
                return words.Length > 1 ? "no " + words[1] + " here" : "unknown command " + words[0];
            string value = rest.Substring(words[1].Length).Trim();
            switch (words[0].ToLowerInvariant())
            {
                case "enter" when named is Entry entry:
                    entry.Text = value;
                    return null;
                case "toggle" when named is Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    return null;
                case "pick" when named is Picker picker:
                    picker.SelectedIndex = int.Parse(value);
                    return null;
                case "time" when named is TimePicker timePicker:
                    timePicker.Time = TimeSpan.Parse(value, CultureInfo.InvariantCulture);
                    return null;
            }
            return "unknown command " + words[0] + " for " + named.GetType().Name;
        }

        /// <summary>Writes each canvas of the page as PNG and each plot as SVG.</summary>
        private string Snap(IEnumerable<Element> elements, string folder)
        {
            Directory.CreateDirectory(folder);
            var written = new List<string>();
            int n = 0;
            foreach (var element in elements)
            {
                string name = NameOf(element) ?? "view" + ++n;
                if (element is SKCanvasView canvas && canvas.Snapshot() is SKImage image)
                {
                    using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
                    using (var file = File.Create(Path.Combine(folder, name + ".png")))
                        data.SaveTo(file);
                    written.Add(name + ".png");
                }
                else if (element is PlotView plot && plot.Model != null)
                {
                    using (var file = File.Create(Path.Combine(folder, name + ".svg")))
                        new SvgExporter { Width = Math.Max(plot.Width, 300), Height = Math.Max(plot.Height, 150) }.Export(plot.Model, file);
                    written.Add(name + ".svg");
                }
            }
            Phone.Say("snap: " + (written.Count == 0 ? "nothing to write" : string.Join(", ", written)));
            return null;
        }
        #endregion
    }
}
