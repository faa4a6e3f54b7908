using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Authenticator.Models;
using SQLite;

namespace Authenticator
{
    /// <summary>
    /// The local SQLite store of profiles and settings. The file lives in the app's data folder, or
    /// in the folder that the environment variable AUTHENTICATOR_DATA_DIR names.
    /// </summary>
    public class Database
    {
        public const string FileName = "authenticator.db3";

        readonly SQLiteAsyncConnection _connection;

        public Database()
        {
            var folder = Environment.GetEnvironmentVariable("AUTHENTICATOR_DATA_DIR");
            if (string.IsNullOrEmpty(folder))
                folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            Directory.CreateDirectory(folder);

            _connection = new SQLiteAsyncConnection(Path.Combine(folder, FileName));
            _connection.CreateTablesAsync<Profile, Settings>().GetAwaiter().GetResult();
        }

        public Task<List<Profile>> GetProfilesAsync()
        {
            return _connection.Table<Profile>().OrderBy(p => p.Id).ToListAsync();
        }

        /// <summary>
        /// The stored profile of that name, or null.
        /// </summary>
        public Profile GetCurrentProfile(string name)
        {
            return _connection.Table<Profile>().Where(p => p.Name == name).FirstOrDefaultAsync().GetAwaiter().GetResult();
        }

        public Task<int> InsertProfileAsync(Profile profile)
        {
            return _connection.InsertAsync(profile);
        }

        /// <summary>
        /// A profile that was never stored (the first-start profile) is inserted.
        /// </summary>
        public Task<int> UpdateProfileAsync(Profile profile)
        {
            return profile.Id == 0 ? InsertProfileAsync(profile) : _connection.UpdateAsync(profile);
        }

        public Task<int> DeleteProfileAsync(Profile profile)
        {
            return _connection.DeleteAsync(profile);
        }

        /// <summary>
        /// The stored settings, or the first-start defaults while none are stored.
        /// </summary>
        public Settings GetSettings()
        {
            return _connection.FindAsync<Settings>(Settings.SettingsId).GetAwaiter().GetResult() ?? new Settings();
        }

        public Task<int> UpdateSettingsAsync(Settings settings)
        {
            return _connection.InsertOrReplaceAsync(settings);
        }
    }
}
