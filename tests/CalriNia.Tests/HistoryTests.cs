/*
 * Drives the shared simulated phone through its menus to check the history page, some settings and
 * the CSV export. Most tests store a user and readings straight into the app's database and select
 * that user on the Users page. They then set the timeframe and demo switch on the Settings page
 * and read the history view model's plot models on the main thread. Because all these tests share
 * one running app, the demo and zoom tests set those settings to off and 0 before they end. The
 * restart test instead starts its own host processes over a fresh data folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Xamarin.Forms;
using Xunit;

namespace CalriNia.Tests
{
    [Collection("Phone")]
    public class HistoryTests
    {
        private readonly PhoneFixture phone;

        public HistoryTests(PhoneFixture phone) { this.phone = phone; }

        /// <summary>
        /// Saves a new user and its readings directly to the database, then selects the user by
        /// tapping a 1-based row. The row is the user's position in the list GetUsersAsync returns,
        /// plus one.
        /// </summary>
        private async Task<User> ChooseUserWith(string name, params Measurement[] measurements)
        {
            var user = new User { Username = name };
            await App.DataStorage.Database.SaveUserAsync(user);
            foreach (var m in measurements)
            {
                // Readings are tied to the user through the ID it got when it was saved just
                // above.
                m.UserID = user.ID;
                await App.DataStorage.Database.SaveMeasurementAsync(m);
            }
            int row = (await App.DataStorage.Database.GetUsersAsync()).FindIndex(u => u.ID == user.ID) + 1;
            phone.Run("menu Users", "wait 0.3", "row " + row);
            // Readings of a connected module join the loaded ones.
            phone.WaitFor(() => App.DataStorage.CurrentUser?.ID == user.ID && measurements.All(m => App.DataStorage.CurrentUser.Measurements?.Any(x => x.ID == m.ID) == true));
            return user;
        }

        /// <summary>
        /// Builds a reading with fixed PWV, VT and SDNN. Passing 0 for SBP or DBP gives a reading
        /// without that value, which the history averages and point counts leave out.
        /// </summary>
        private static Measurement M(DateTime time, int sbp, int dbp, int hr = 60)
        {
            return new Measurement { Datetime = time, SBP = sbp, DBP = dbp, HR = hr, PWV = 800, VT = 100, SDNN = 90 };
        }

        private void SetTimeframeAndDemo(int timeframe, bool demo)
        {
            phone.Run("menu Settings", "pick picTimeframe " + timeframe);
            // A toggle flips the switch, so it is sent only when the stored setting differs from
            // the wanted one. Toggling every time would invert a demo state left by another test.
            if (Settings.DemoData != demo)
                phone.Run("toggle swiDemoData");
        }

        private HistoryPageViewModel History()
        {
            // The view model sits on the parent page of the visible one. Reading it through OnMain
            // keeps the access on the app's main thread.
            return phone.OnMain(() => (HistoryPageViewModel)((Page)phone.Host.VisiblePage.Parent).BindingContext);
        }

        [Fact]
        public async Task HistoryShowsTheReadingsOfTheWindowAndTheDailyAverages()
        {
            var today = DateTime.Today;
            // Disconnecting first keeps live module readings out of the counts and averages
            // checked below.
            await phone.OnMain(() => App.BleCom.DisconnectFromDevice());
            phone.WaitFor(() => App.BleCom.ConnectedDevice == null);
            await ChooseUserWith("Jana",
                M(today.AddDays(-40).AddHours(9), 150, 95),
                M(today.AddDays(-5).AddHours(9), 0, 0, 70),
                M(today.AddDays(-2).AddHours(9), 140, 90),
                M(today.AddHours(0.1), 120, 80),
                M(today.AddHours(0.2), 131, 0),
                M(today.AddHours(0.3), 0, 86));
            SetTimeframeAndDemo(5, false);

            // Timeframe 5 gives a one-month window, as the axis check shows. The 40-day-old
            // reading is outside it and the 5-day-old one has no pressure, so SBP points are 140,
            // 120 and 131 and DBP points are 90, 80 and 86, three each.
            phone.Run("menu History").Shows("plot pvBloodPressure: BP values: SBP 3 points, DBP 3 points");
            var history = History();
            double minimum = phone.OnMain(() => history.BloodPressurePlotModel.Axes[1].Minimum);
            // Axis values are OxyPlot day numbers. ToDateTime turns the minimum back into a time,
            // which must lie at most a minute before now minus one month.
            Assert.InRange(DateTimeAxis.ToDateTime(minimum), DateTime.Now.AddMonths(-1).AddMinutes(-1), DateTime.Now.AddMonths(-1));

            // One row a day with blood pressure, newest first; zeros are left out of each average.
            string table = phone.Run("tab BP table");
            // Today's average is SBP (120+131)/2 = 125.5, truncated to 125, and DBP (80+86)/2 =
            // 83. The 5-day-old reading has no pressure and the 40-day-old one is outside the
            // window, so there is no third row.
            table.Shows("  row 1: " + today.ToString("dd/MM/yyyy") + "\n  row 1: 125\n  row 1: 83\n  row 2: " + today.AddDays(-2).ToString("dd/MM/yyyy") + "\n  row 2: 140\n  row 2: 90\n");
            Assert.DoesNotContain("row 3:", table);
            // The daily average is stamped with the day's midnight, not with the time of any of
            // its readings.
            Assert.Equal(today, history.AverageMeasurements[0].Datetime);

            phone.Run("tab BP tendency").Shows("plot pvTendencySBP: SBP: HeatMapSeries 31 cells");
            var sbp = phone.OnMain(() => ((HeatMapSeries)history.TendencySBPPlotModel.Series[0]).Data);
            // Cell 30 is today and cell 30 − k is k days back. So cell 28 holds the reading from
            // two days ago, and cell 0, thirty days back with no reading, holds 0.
            Assert.Equal((125.0, 140.0, 0.0), (sbp[30, 0], sbp[28, 0], sbp[0, 0]));
            var vt = phone.OnMain(() => ((HeatMapSeries)history.TendencyVTPlotModel.Series[0]).Data);
            // Cell 25 is five days back, whose reading has VT 100 but no blood pressure; its VT
            // cell holds -1.
            Assert.Equal(-1, vt[25, 0]);

            string folder = Path.Combine(phone.Folder, "plots");
            // snap writes each plot of the tab as an SVG file into the folder and lists the file
            // names.
            phone.Run("tab HP tendency", "snap " + folder).Shows("snap: pvTendencyPWV.svg, pvTendencyVT.svg, pvTendencySDNN.svg, pvTendencyLegendHP.svg");
            Assert.Contains("<svg", File.ReadAllText(Path.Combine(folder, "pvTendencyPWV.svg")));
        }

        [Fact]
        public async Task LiveReadingsExtendThePlotAndCropWithTheEdgePointCarried()
        {
            await ChooseUserWith("Karl", M(DateTime.Now.AddMinutes(-3), 141, 91), M(DateTime.Now.AddMinutes(-2), 142, 92));
            SetTimeframeAndDemo(0, false);
            // Connecting module 1 and waiting for pressure starts the live readings that extend
            // the plot.
            phone.Connect(1);
            phone.WaitForPressure();
            phone.Run("menu History");
            var history = History();
            var series = phone.OnMain(() => (LineSeries)history.BloodPressurePlotModel.Series[0]);
            // A live reading arrives: the minute's window drops both stored points, carrying the newer one's value to its edge.
            Assert.Equal(141, phone.OnMain(() => series.Points[0].Y));
            phone.WaitFor(() => series.Points[0].Y != 141, 5);
            var (first, minimum) = phone.OnMain(() => (series.Points[0], history.BloodPressurePlotModel.Axes[1].Minimum));
            Assert.Equal(142, first.Y);
            // X is in days, so 1.0 / 86400 is one second. The carried point may lie up to three
            // seconds before the axis minimum, but not after it.
            Assert.InRange(first.X, minimum - 1.0 / 86400 * 3, minimum);
        }

        [Fact]
        public void DemoDataFillsTheTendencies()
        {
            // The finally block turns demo data off and the timeframe back to 0, so later tests on
            // the shared phone see stored data.
            SetTimeframeAndDemo(3, true);
            try
            {
                // With demo data the line plot has no points, while the tendency and table are
                // filled, 170 over 110 for today.
                phone.Run("menu History").Shows("SBP 0 points");
                var history = History();
                Assert.Equal(170, phone.OnMain(() => ((HeatMapSeries)history.TendencySBPPlotModel.Series[0]).Data[30, 0]));
                phone.Run("tab BP table").Shows("  row 1: " + DateTime.Now.ToString("dd/MM/yyyy") + "\n  row 1: 170\n  row 1: 110\n");
            }
            finally
            {
                SetTimeframeAndDemo(0, false);
            }
        }

        [Fact]
        public async Task ExportAsksForStorageAndWritesEveryStoredReading()
        {
            await ChooseUserWith("Lena", M(new DateTime(2026, 11, 3, 7, 45, 0), 118, 77, 64));
            string documents = Path.Combine(phone.Folder, "Documents");
            // Directory.GetFiles throws on a missing folder, so a missing documents folder counts
            // as no exports.
            Func<string[]> exports = () => Directory.Exists(documents) ? Directory.GetFiles(documents, "Export_*.csv") : new string[0];
            phone.Run("menu Settings", "tap Export").Shows("dialog: Permission: Allow the app access to Storage? [Allow / Deny]");
            phone.Run("no", "wait 0.3");
            // Denying the permission must leave no export file.
            Assert.Empty(exports());

            phone.Run("tap Export").Shows("dialog: Warning: The app needs access to storage to save the export. [OK]");
            // After the warning, OK brings up the busy page, and the following yes answers the
            // permission prompt so the file is written.
            phone.Run("ok").Shows("(busy)");
            phone.Run("yes", "wait 0.5").Shows("Toast: Export saved in the documents folder.");

            string[] lines = File.ReadAllLines(exports().Single());
            Assert.Equal("User,Date and time,SBP,DBP,HR", lines[0]);
            // The file must hold one line for each reading GetMeasurementsAsync returns, plus the
            // header, not just Lena's one.
            Assert.Equal((await App.DataStorage.Database.GetMeasurementsAsync()).Count, lines.Length - 1);
            // The date is written with DateTime's default ToString, so the expected line follows
            // the current culture's format.
            Assert.Contains("Lena," + new DateTime(2026, 11, 3, 7, 45, 0) + ",118,77,64", lines);

            // No documents folder can be made: the export ends with an error, not a busy page.
            Directory.Delete(documents, true);
            // A plain file at the documents path stops a folder from being created there.
            File.WriteAllText(documents, "");
            try
            {
                string failed = phone.Run("tap Export", "wait 0.5");
                failed.Shows("Toast: Error");
                // Searching from index 1 skips a Settings heading at the very start of the output,
                // so only later screens are checked for a lingering busy page.
                Assert.DoesNotContain("(busy)", failed.Substring(failed.IndexOf("== Settings", 1)));
            }
            finally
            {
                // Removing the file lets later exports create the folder again.
                File.Delete(documents);
            }
        }

        [Fact]
        public void ZoomSetsTheEcgRangeOfTheNextMeasurementPage()
        {
            phone.Run("menu Settings", "pick picZoom 2", "menu Measurement");
            // The painter is taken from the measurement page built while zoom was 2.
            var painter = phone.OnMain(() => ((MeasurementPageViewModel)phone.Host.VisiblePage.BindingContext).SignalPainter);
            phone.Run("menu Settings", "pick picZoom 0");
            // ECG_RANGE is a private instance field read through reflection. It still holds 1.5
            // after zoom is set back to 0, so an existing painter keeps the range it was created
            // with.
            Assert.Equal(1.5f, typeof(SignalPainter).GetField("ECG_RANGE", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(painter));
        }

        [Fact]
        public void SettingsLastAcrossARestart()
        {
            // A fresh folder outside the shared fixture makes both runs start from defaults and
            // share only what the first run saved.
            string folder = Path.Combine(Path.GetTempPath(), "calrinia-settings-" + Guid.NewGuid().ToString("N"));
            // The first run answers the opening prompt, logs in and dismisses the dialog as the
            // fixture does. It then flips four switches, sets three pickers and sets two times.
            Phone.RunHost(folder, "yes", "wait 3", "enter entPassword 10000", "tap btnLogin", "wait 0.5", "ok", "menu Settings", "toggle swiLogging", "toggle swiRealTime", "toggle swiDemoData", "toggle swiReconnect",
                "pick picTimeframe 4", "pick picRegion 2", "pick picZoom 1", "time tpMorning 07:15", "time tpEvening 21:30");
            string settings = Phone.RunHost(folder, "wait 3", "menu Settings");
            // Only the last Settings screen, the one shown after the restart, is checked.
            settings = settings.Substring(settings.LastIndexOf("== Settings"));

            foreach (var name in new[] { "swiLogging", "swiRealTime", "swiDemoData", "swiReconnect" })
                settings.Shows("switch " + name + ": on");
            // A leading * marks the selected picker entry.
            settings.Shows("*4 Week");
            settings.Shows("*2 Asia");
            settings.Shows("*1 2x");
            settings.Shows("time tpMorning: 07:15\n");
            settings.Shows("time tpEvening: 21:30\n");
        }
    }
}
