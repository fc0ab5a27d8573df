/*
 * UI tests for user management that act through the phone fixture and then check the same data
 * three ways. They read the database behind App.DataStorage, the app's current user and the data
 * held by connected module 1. Users are written straight to the database, then found on the Users
 * page by their list position. Choosing, editing or deleting a user there is expected to update
 * the stored user, the current user and the module's UserData. The last test checks that readings
 * coming from the module reach the database only while logging is on.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace CalriNia.Tests
{
    [Collection("Phone")]
    public class UserTests
    {
        private readonly PhoneFixture phone;

        public UserTests(PhoneFixture phone) { this.phone = phone; }

        private static Database Database { get { return App.DataStorage.Database; } }

        /// <summary>
        /// The user object is returned after saving so tests can use its ID.
        /// </summary>
        private static async Task<User> AddUser(string name, int age = 40)
        {
            var user = new User { Username = name, Age = age };
            await Database.SaveUserAsync(user);
            return user;
        }

        /// <summary>
        /// FindIndex gives a 0-based position, or -1 if the user is missing; adding 1 makes the
        /// 1-based row number that "row", "tap Edit" and "tap Delete" take. The third listed user
        /// gives 2 + 1 = 3; a missing one gives 0.
        /// </summary>
        private static async Task<int> RowOf(User user)
        {
            return (await Database.GetUsersAsync()).FindIndex(u => u.ID == user.ID) + 1;
        }

        [Fact]
        public async Task AddingRejectsBadEntriesThenSavesAndLists()
        {
            // Counted before input so the check below shows the rejected save left the table
            // unchanged.
            int users = (await Database.GetUsersAsync()).Count;
            // An empty name and age 5 must both fail; the dialog lists both faults at once.
            phone.Run("menu Users", "tap Add", "enter entUsername ", "enter entAge 5");
            string rejected = phone.Run("tap Save");
            rejected.Shows("dialog: Invalid entries: Please enter a name.");
            rejected.Shows("Age must lie in the range (18 - 127 years)");
            Assert.Equal(users, (await Database.GetUsersAsync()).Count);

            // "ok" closes the error dialog before valid values are typed into the same form.
            string saved = phone.Run("ok", "enter entUsername Dora", "enter entAge 33", "tap Save", "wait 0.3");
            saved.Shows("== Users");
            saved.Shows(": Dora\n");
            Assert.Equal(33, (await Database.GetUsersAsync()).Single(u => u.Username == "Dora").Age);
        }

        [Fact]
        public async Task ChoosingAUserStoresLoadsAndSendsIt()
        {
            var emil = await AddUser("Emil", 61);
            // Stored before the user is chosen, so seeing SBP 130 in the current user's
            // measurements shows that choosing loads stored readings.
            await Database.SaveMeasurementAsync(new Measurement { UserID = emil.ID, SBP = 130, Datetime = DateTime.Now });
            phone.Connect(1);
            phone.Run("menu Users", "wait 0.3", "row " + await RowOf(emil));

            phone.WaitFor(() => App.DataStorage.CurrentUser?.Measurements?.Any(m => m.SBP == 130) == true);
            // The choice is persisted in Settings as well as held in memory.
            Assert.Equal(emil.ID, Settings.LastUser);
            phone.Run("menu").Shows("== CalriNia (menu)\nEmil\n");
            phone.Run("back");
            // Index 1 of the module's UserData must match the user's age, here 61.
            phone.WaitFor(() => Phone.Module(1).UserData[1] == 61);
        }

        [Fact]
        public async Task EditingTheChosenUserSendsTheChangedData()
        {
            var fritz = await AddUser("Fritz", 50);
            phone.Connect(1);
            phone.Run("menu Users", "wait 0.3", "row " + await RowOf(fritz));
            // The row is looked up again before editing, since other tests may have added users.
            phone.Run("menu Users", "wait 0.3", "tap Edit " + await RowOf(fritz), "enter entAge 52", "tap Save", "wait 0.3").Shows("== Users");

            Assert.Equal(52, (await Database.GetUserAsync(fritz.ID)).Age);
            Assert.Equal(52, App.DataStorage.CurrentUser.Age);
            // The new age must reach the module without choosing the user again.
            phone.WaitFor(() => Phone.Module(1).UserData[1] == 52);
        }

        [Fact]
        public async Task DeletingTheChosenUserClearsItAndItsReadings()
        {
            var gina = await AddUser("Gina", 45);
            var ivo = await AddUser("Ivo", 39);
            await Database.SaveMeasurementAsync(new Measurement { UserID = gina.ID, SBP = 120 });
            await Database.SaveMeasurementAsync(new Measurement { UserID = ivo.ID, SBP = 125 });
            phone.Connect(1);
            phone.Run("menu Users", "wait 0.3", "row " + await RowOf(gina));
            phone.WaitFor(() => App.DataStorage.CurrentUser?.ID == gina.ID);

            // The first delete is refused with "no" to show that the confirmation is needed.
            phone.Run("menu Users", "wait 0.3", "tap Delete " + await RowOf(gina)).Shows("dialog: Delete: Gina: Do you really want to delete this user and all of their readings? [Yes / No]");
            phone.Run("no");
            Assert.NotNull((await Database.GetUserAsync(gina.ID)));
            // The row is looked up again because the first lookup came before the dialog.
            phone.Run("tap Delete " + await RowOf(gina), "yes", "wait 0.3");

            Assert.Null((await Database.GetUserAsync(gina.ID)));
            Assert.DoesNotContain((await Database.GetMeasurementsAsync()), m => m.UserID == gina.ID);
            // Only the deleted user's readings go; Ivo's stay.
            Assert.Contains((await Database.GetMeasurementsAsync()), m => m.UserID == ivo.ID);
            Assert.Null(phone.OnMain(() => App.DataStorage.CurrentUser));
            // With no user chosen, the module's age slot goes back to 0.
            phone.WaitFor(() => Phone.Module(1).UserData[1] == 0);
        }

        [Fact]
        public async Task LoggingStoresReadingsOnlyWhenSwitchedOn()
        {
            var hans = await AddUser("Hans", 70);
            phone.Connect(1);
            phone.Run("menu Users", "wait 0.3", "row " + await RowOf(hans));
            phone.WaitFor(() => App.DataStorage.CurrentUser?.ID == hans.ID && App.DataStorage.CurrentUser.Measurements != null);
            // Blocks on a pool thread to get the stored count, so it can be used as a plain
            // WaitFor condition.
            Func<int> stored = () => Task.Run(() => Database.GetMeasurementsAsync(hans.ID)).Result.Count;

            // Logging is a persisted setting that other tests may leave on, so it is switched off
            // first.
            if (Settings.Logging)
                phone.Run("menu Settings", "toggle swiLogging");
            int before = phone.OnMain(() => App.DataStorage.CurrentUser.Measurements.Count);
            // More than one new reading must reach the current user while logging is off, and none
            // of them may be stored.
            phone.WaitFor(() => App.DataStorage.CurrentUser.Measurements.Count > before + 1);
            Assert.Equal(0, stored());

            phone.Run("menu Settings", "toggle swiLogging");
            phone.WaitFor(() => stored() >= 2);
            // Switching logging back off leaves the setting as later tests expect, checked on the
            // next line.
            phone.Run("toggle swiLogging");
            Assert.False(Settings.Logging);
        }
    }
}
