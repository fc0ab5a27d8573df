using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;

namespace CalriNia
{
    /// <summary>
    /// Local storage of users, their measurements and the UI settings in one SQLite file.
    /// </summary>
    public class Database
    {
        private readonly SQLiteAsyncConnection database;
        private readonly Task initialized;

        public Database(string dbPath)
        {
            database = new SQLiteAsyncConnection(dbPath);
            initialized = database.CreateTablesAsync<User, Measurement, UISettings>();
        }

        #region Users
        public async Task<User> GetUserAsync(int id)
        {
            await initialized;
            return await database.Table<User>().Where(u => u.ID == id).FirstOrDefaultAsync();
        }

        public async Task<List<User>> GetUsersAsync()
        {
            await initialized;
            return await database.Table<User>().ToListAsync();
        }

        /// <summary>
        /// Inserts a new user (ID 0, which then gets its generated ID) or updates a stored one.
        /// </summary>
        public async Task<int> SaveUserAsync(User user)
        {
            await initialized;
            if (user.ID != 0)
                return await database.UpdateAsync(user);
            return await database.InsertAsync(user);
        }

        /// <summary>
        /// Deletes the user with all of their measurements.
        /// </summary>
        public async Task<int> DeleteUserAsync(User user)
        {
            await initialized;
            int id = user.ID;
            await database.Table<Measurement>().DeleteAsync(m => m.UserID == id);
            return await database.DeleteAsync(user);
        }
        #endregion

        #region Measurements
        /// <summary>
        /// The user's measurements, oldest first.
        /// </summary>
        public async Task<List<Measurement>> GetMeasurementsAsync(int userId)
        {
            await initialized;
            return await database.Table<Measurement>().Where(m => m.UserID == userId).OrderBy(m => m.Datetime).ToListAsync();
        }

        public async Task<List<Measurement>> GetMeasurementsAsync()
        {
            await initialized;
            return await database.Table<Measurement>().ToListAsync();
        }

        public async Task<int> SaveMeasurementAsync(Measurement measurement)
        {
            await initialized;
            return await database.InsertAsync(measurement);
        }
        #endregion

        public async Task<UISettings> GetUISettingsAsync(int id)
        {
            await initialized;
            return await database.FindAsync<UISettings>(id);
        }

        /// <summary>
        /// Stores the UI settings in the row of their ID.
        /// </summary>
        public async Task<int> SaveUISettingsAsync(UISettings settings)
        {
            await initialized;
            return await database.InsertOrReplaceAsync(settings);
        }
    }
}
