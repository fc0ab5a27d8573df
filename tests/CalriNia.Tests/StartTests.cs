/*
 * UI tests that drive the app through text commands and check the screen text each command
 * returns. The shared phone fixture from the constructor runs commands one by one: menu entries,
 * the credits list and its licence and homepage rows. The last two tests use Phone.RunHost on a
 * fresh temporary folder instead. Two runs on the same folder then show what one start leaves for
 * the next: a stored login, or Bluetooth and location switched off.
 */
using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace CalriNia.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so no two tests drive the shared
    /// phone at the same time.
    /// </summary>
    [Collection("Phone")]
    public class StartTests
    {
        private readonly PhoneFixture phone;

        public StartTests(PhoneFixture phone) { this.phone = phone; }

        [Fact]
        public void EveryMenuEntryOpensItsPage()
        {
            // Each pair is a menu entry and text its page must show; History and Parameters are
            // checked by their tab rows instead.
            foreach (var (entry, shown) in new[] { ("Devices", "== Devices"), ("Users", "== Users"), ("Calibration", "== Calibration"), ("History", "tabs: *BP values | BP table | BP tendency | HP tendency"),
                ("Settings", "== Settings"), ("Parameters", "tabs: *VT | SDNN | PWV"), ("About", "== About"), ("Measurement", "== Measurement") })
            {
                string screen = phone.Run("menu " + entry);
                Assert.Contains(shown, screen);
                // The menu's own title carries "(menu)", so its absence shows the menu closed
                // after the page opened.
                Assert.DoesNotContain("(menu)", screen);
            }
        }

        [Fact]
        public void CreditsShowEachLibrarysLicenceAndHomepage()
        {
            Assert.Contains("== About", phone.Run("menu About"));
            Assert.Contains("== Credits", phone.Run("tap Credits"));
            phone.WaitFor(() => phone.Host.VisiblePage is CreditPage);
            // Waiting for CreditPage first keeps the cast from running against the About page; the
            // list must hold 15 libraries.
            Assert.Equal(15, phone.OnMain(() => ((ListView)((ContentPage)phone.Host.VisiblePage).Content).ItemsSource.Cast<object>().Count()));

            string licence = phone.Run("tap License 7");
            Assert.Contains("Apache License, Version 2.0", licence);
            // Dismisses the licence dialog so the homepage row of the same entry can be tapped.
            phone.Run("ok");
            Assert.Contains("Browser opens https://github.com/xabre/xamarin-bluetooth-le", phone.Run("tap Homepage 7"));
        }

        [Fact]
        public void LoginTakesAPinFrom10000To11000AndTheNextStartSkipsIt()
        {
            string folder = Path.Combine(Path.GetTempPath(), "calrinia-login-" + Guid.NewGuid().ToString("N"));
            // Splitting on the prompt gives one piece per command, each starting with that
            // command. Piece 0 is the screen before any input, so command k is in screens[k]; the
            // taps follow the PINs 9999, 10a00, a twelve-digit number, a non-Latin number and
            // 11000 at screens 4, 6, 8, 10 and 12.
            string[] screens = Phone.RunHost(folder, "yes", "wait 3", "enter entPassword 9999", "tap btnLogin", "enter entPassword 10a00", "tap btnLogin",
                "enter entPassword 123456789012", "tap btnLogin", "enter entPassword \u0661\u0660\u0665\u0660\u0660", "tap btnLogin",
                "enter entPassword 11000", "tap btnLogin", "wait 0.5").Split("\n> ");
            // A second start on the same folder, which should remember the successful login.
            string next = Phone.RunHost(folder, "wait 3");

            Assert.StartsWith("wait 3\n== Login\n", screens[2]);
            // Too long for an int, and digits of another script: turned down, not a crash.
            foreach (var wrong in new[] { screens[4], screens[6], screens[8], screens[10] })
            {
                Assert.StartsWith("tap btnLogin\n== Login\n", wrong);
                wrong.Shows("Toast: Wrong PIN");
            }
            screens[12].Shows("Toast: Success");
            Assert.StartsWith("wait 0.5\n== Measurement\n", screens[13]);
            Assert.DoesNotContain("Exception", string.Concat(screens));
            // Skips output shown before the first prompt, so the check starts at the echoed "wait
            // 3".
            Assert.StartsWith("wait 3\n== Measurement\n", next.Substring(next.IndexOf("> ") + 2));
            Assert.DoesNotContain("== Login", next);
        }

        [Fact]
        public void StartShowsTheSplashThenTheMainPage()
        {
            string folder = Path.Combine(Path.GetTempPath(), "calrinia-start-" + Guid.NewGuid().ToString("N"));
            // The phone's Bluetooth and location are off when the app starts.
            Phone.RunHost(folder, "bluetooth off", "location off");
            // The two "ok"s close the Bluetooth and location warnings, "yes" grants the location
            // permission, and the last "ok" closes the no-user dialog before the menu opens.
            string output = Phone.RunHost(folder, "ok", "ok", "yes", "wait 3.5", "enter entPassword 10000", "tap btnLogin", "wait 0.5", "ok", "menu");

            Assert.StartsWith("== SplashPage", output);
            output.Shows("dialog: Warning: Please switch Bluetooth on to connect to the module. [OK]");
            output.Shows("Phone settings open: Bluetooth");
            output.Shows("dialog: Warning: Please switch location on: the phone needs it to find Bluetooth modules. [OK]");
            output.Shows("Phone settings open: Location");
            output.Shows("dialog: Permission: Allow the app access to Location?");
            output.Substring(output.IndexOf("> wait 3.5")).Shows("== Login");
            string main = output.Substring(output.IndexOf("> wait 0.5"));
            Assert.Contains("== Measurement", main);
            Assert.Contains("dialog: No user is chosen.", main);
            string menu = output.Substring(output.IndexOf("> menu"));
            // Rows with an image are left out; the remaining text rows must be the eight entries
            // opened in EveryMenuEntryOpensItsPage.
            Assert.Equal(8, menu.Split('\n').Count(l => l.StartsWith("  row ") && !l.Contains("image")));
        }
    }
}
