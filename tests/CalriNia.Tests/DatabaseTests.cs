using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CalriNia;
using Xunit;

namespace CalriNia.Tests
{
    public class DatabaseTests
    {
        private readonly Database database = new Database(Path.Combine(Path.GetTempPath(), "calrinia-" + Guid.NewGuid() + ".db3"));

        [Fact]
        public async Task SavesUpdatesAndDeletesAUserWithTheirMeasurements()
        {
            var anna = new User { Username = "Anna" };
            var bob = new User { Username = "Bob" };
            await database.SaveUserAsync(anna);
            await database.SaveUserAsync(bob);
            Assert.NotEqual(0, anna.ID);

            anna.Age = 41;
            await database.SaveUserAsync(anna);
            Assert.Equal(41, (await database.GetUserAsync(anna.ID)).Age);
            Assert.Equal(2, (await database.GetUsersAsync()).Count);

            await database.SaveMeasurementAsync(new Measurement { UserID = anna.ID, SBP = 120 });
            await database.SaveMeasurementAsync(new Measurement { UserID = bob.ID, SBP = 130 });
            await database.DeleteUserAsync(anna);

            Assert.Null(await database.GetUserAsync(anna.ID));
            Assert.Equal(new[] { bob.ID }, (await database.GetMeasurementsAsync()).Select(m => m.UserID));
        }

        [Fact]
        public async Task ReturnsAUsersMeasurementsOldestFirst()
        {
            var now = DateTime.Now;
            await database.SaveMeasurementAsync(new Measurement { UserID = 1, SBP = 2, Datetime = now });
            await database.SaveMeasurementAsync(new Measurement { UserID = 1, SBP = 1, Datetime = now.AddHours(-1) });
            await database.SaveMeasurementAsync(new Measurement { UserID = 2, SBP = 9, Datetime = now.AddHours(-2) });

            Assert.Equal(new[] { 1, 2 }, (await database.GetMeasurementsAsync(1)).Select(m => m.SBP));
            Assert.Null(await database.GetUISettingsAsync(0));
        }
    }
}
