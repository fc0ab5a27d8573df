/*
 * Checks the database layer against a new SQLite file in the temp folder. xUnit builds a new
 * instance for each test and the file name holds a new Guid, so no test sees another's rows.
 */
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
        public async Task ReturnsAUsersMeasurementsOldestFirst()
        {
            var now = DateTime.Now;
            await database.SaveMeasurementAsync(new Measurement { UserID = 1, SBP = 2, Datetime = now });
            await database.SaveMeasurementAsync(new Measurement { UserID = 1, SBP = 1, Datetime = now.AddHours(-1) });
            await database.SaveMeasurementAsync(new Measurement { UserID = 2, SBP = 9, Datetime = now.AddHours(-2) });

            // Only user 1's rows come back, ordered by time: SBP 1 is an hour older, so it comes
            // first.
            Assert.Equal(new[] { 1, 2 }, (await database.GetMeasurementsAsync(1)).Select(m => m.SBP));
            Assert.Null(await database.GetUISettingsAsync(0));

            // The settings row is updated by its key.
            await database.SaveUISettingsAsync(new UISettings());
            await database.SaveUISettingsAsync(new UISettings { LoginSuccess = true });
            Assert.True((await database.GetUISettingsAsync(0)).LoginSuccess);
        }
    }
}
