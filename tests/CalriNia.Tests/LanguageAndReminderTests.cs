/*
 * Checks that the language choice survives a restart and that reminders are scheduled for the next
 * morning and evening times. The language test runs two host processes over one fresh folder. The
 * reminder test uses the shared phone and reads the times the notification stub recorded.
 */
using System;
using System.IO;
using Plugin.LocalNotifications;
using Xunit;

namespace CalriNia.Tests
{
    [Collection("Phone")]
    public class LanguageAndReminderTests
    {
        private readonly PhoneFixture phone;

        public LanguageAndReminderTests(PhoneFixture phone) { this.phone = phone; }

        [Fact]
        public void ChoosingGermanShowsEveryPageInGermanAfterARestart()
        {
            string folder = Path.Combine(Path.GetTempPath(), "calrinia-language-" + Guid.NewGuid().ToString("N"));
            Phone.RunHost(folder, "yes", "wait 3", "enter entPassword 10000", "tap btnLogin", "wait 0.5", "ok", "menu Settings", "pick picLanguage 1");
            // This second run is a restart over the same folder; it collects the screens of the
            // menu, Info and users pages and of the add button.
            string german = Phone.RunHost(folder, "wait 3", "menu", "menu Info", "menu Benutzer", "tap Hinzufügen");

            german.Shows("dialog: Kein Benutzer gewählt.");
            german.Shows("  row 6: Einstellungen\n");
            german.Shows("== Info\nSo wird gemessen\n");
            german.Shows("== Benutzer\nName\n");
            german.Shows("[Speichern]");
        }

        [Fact]
        public void RemindersAreScheduledAtTheNextMorningAndEveningTimes()
        {
            DateTime soon = DateTime.Now.AddMinutes(30), past = DateTime.Now.AddMinutes(-30);
            // Leaving the settings page schedules both reminders again.
            phone.Run("menu Settings", "time tpMorning " + soon.ToString("HH:mm"), "time tpEvening " + past.ToString("HH:mm"), "menu Measurement");

            var morning = Notifier.Scheduled[1];
            var evening = Notifier.Scheduled[2];
            // Gives today's occurrence of the time of day if it is still ahead, otherwise
            // tomorrow's. So past, set 30 minutes back, moves to tomorrow unless it wraps back
            // across midnight.
            Func<DateTime, DateTime> next = t => DateTime.Today.Add(new TimeSpan(t.Hour, t.Minute, 0)) > DateTime.Now ? DateTime.Today.Add(new TimeSpan(t.Hour, t.Minute, 0)) : DateTime.Today.AddDays(1).Add(new TimeSpan(t.Hour, t.Minute, 0));
            Assert.Equal(next(soon), morning.Item1);
            Assert.Equal(next(past), evening.Item1);
            Assert.True(evening.Item1 > DateTime.Now);
            Assert.Equal(("Time to measure", "Take your daily blood-pressure measurement."), (morning.Item2, morning.Item3));
        }
    }
}
