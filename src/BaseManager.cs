/*
 * Opens an asynchronous SQLite connection to a database file in the user's personal folder and
 * hands it to subclasses through the protected db field; CreateTables sets up the schema the
 * derived managers use.
 */
using System;
using System.Threading.Tasks;

using SQLite.Net;
using SQLite.Net.Async;
using SQLite.Net.Platform.XamarinAndroid;
using SQLiteNetExtensions;
using SQLiteNetExtensions.Extensions;

namespace Zalvitra
{
    public class BaseManager
    {
        protected SQLiteAsyncConnection db;

        public BaseManager()
        {
            // Each manager instance builds its own connection to this same file, so all managers
            // share one database.
            var dbPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "congress-590.db");
            var platform = new SQLitePlatformAndroid();
            // The false flag stops DateTime values from being stored as ticks.
            var connection = new SQLiteConnectionString(dbPath, false);
            var connectionFactory = new Func<SQLiteConnectionWithLock>(
                () => new SQLiteConnectionWithLock(platform, connection));

            db = new SQLiteAsyncConnection(connectionFactory);
        }

        /// <summary>
        /// Creates every table the managers use; tables that exist already are kept.
        /// </summary>
        public async Task CreateTables()
        {
            // Call this before any query, because the other managers expect these tables to exist.
            await db.CreateTablesAsync(typeof(Block), typeof(Panel), typeof(Speaker), typeof(SpeakerPanel), typeof(ModeratorPanel),
                typeof(SpeakerSocialMedia), typeof(News), typeof(SponsorGroup), typeof(Sponsor));
        }
    }
}
