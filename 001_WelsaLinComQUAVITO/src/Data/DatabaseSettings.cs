/*
 * Singleton access to DbSettingItem rows on the shared Database.Conn. The private constructor runs
 * when Instance is initialized. It opens the connection if none exists and blocks until the
 * settings table exists, so later calls can rely on the table. Reads use the sqlite-net table API
 * or raw SQL. SaveItemAsync turns inserts and updates into a row id or status code and catches the
 * exceptions they raise.
 */
using WelsaLin.Com.QUAVITO.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace WelsaLin.Com.QUAVITO.Data
{
    public class DatabaseSettings : DatabaseQueryBase<DbSettingItem, long>
    {
        private DatabaseSettings()
        {
            // A connection already opened by Database.CheckDatabase is reused; otherwise this
            // opens the same file path itself.
            if (Database.Conn == null)
            {
                try
                {
                    Database.Conn = new SQLite.SQLiteAsyncConnection(Path.Combine(Database.DatabaseFolder, Database.DatabaseName));
                }
                catch (Exception)
                {
                    // Try this instance creation later
                }
            }

            // Wait blocks the constructor until CreateTableAsync has created the table if it was
            // absent.
            Task.Run(async () =>
            {
                return await Database.Conn.CreateTableAsync<DbSettingItem>();
            }).Wait();
        }

        /// <summary>
        /// Built once, on first use of the class, by this static initializer.
        /// </summary>
        public static DatabaseSettings Instance { get; private set; } = new DatabaseSettings();

        public override Task<List<DbSettingItem>> GetAllItemsAsync()
        {
            // Get all settings.
            return Database.Conn.Table<DbSettingItem>().ToListAsync();
        }

        public override Task<DbSettingItem> GetItemByIdAsync(int id)
        {
            // Get a specific setting.
            return Database.Conn.Table<DbSettingItem>().Where(i => i.Id == id).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Filters on Key with the same query as GetItemByTitleAsync; several rows can share a key,
        /// so a list is returned.
        /// </summary>
        public override Task<List<DbSettingItem>> GetItemByEmailAsync(string name)
        {
            // Get settings by key.
            return Database.Conn.Table<DbSettingItem>().Where(i => i.Key == name).ToListAsync();
        }

        public override Task<List<DbSettingItem>> GetItemByTitleAsync(string name)
        {
            // Get settings by key.
            return Database.Conn.Table<DbSettingItem>().Where(i => i.Key == name).ToListAsync();
        }

        /// <summary>
        /// Matches on StrValue rather than Key.
        /// </summary>
        public override Task<List<DbSettingItem>> GetItemByTypeAsync(string type)
        {
            // Get settings by string value.
            return Database.Conn.Table<DbSettingItem>().Where(i => i.StrValue == type).ToListAsync();
        }

        /// <summary>
        /// A nonzero Id updates and returns the count of rows changed, which is 0 if no row has
        /// that Id. Id 0 inserts and returns the new row id. Example: the first insert into an
        /// empty table returns 1.
        /// </summary>
        public override async Task<int> SaveItemAsync(DbSettingItem item)
        {
            try
            {
                if (item.Id != 0)
                {
                    return await Database.Conn.UpdateAsync(item);
                }
                else
                {
                    int inserted = await Database.Conn.InsertAsync(item);
                    if (inserted == 1)
                    {
                        // Return back inserted record id
                        return (int)await Database.Conn.ExecuteScalarAsync<long>("SELECT last_insert_rowid()");
                    }
                    else
                    {
                        return inserted;
                    }
                }
            }
            catch (SQLite.SQLiteException e)
            {
                // Other SQLiteException results, and any other exception, fall through and return
                // 0.
                if (e.Result == SQLite.SQLite3.Result.Constraint)
                {
                    // Primary key constraint violated
                    return -1;
                }
            }
            catch (Exception)
            {
                // ignored
            }

            return 0;
        }

        public override Task<int> UpdateItemAsync(DbSettingItem item)
        {
            return Database.Conn.UpdateAsync(item);
        }

        public override Task<int> DeleteItemAsync(DbSettingItem item)
        {
            return Database.Conn.DeleteAsync(item);
        }

        /// <summary>
        /// Runs a parameterized query and returns the first row for the key; when nothing matches
        /// or the query throws, it returns default instead.
        /// </summary>
        public async Task<DbSettingItem> GetItemByKeyAsync(string key)
        {
            try
            {

                var rows = await Database.Conn.QueryAsync<DbSettingItem>(
                    "SELECT * FROM [DbSettingItem] WHERE Key = ?", key);

                if (rows?.Count > 0)
                {
                    return rows[0];
                }
            }
            catch { }

            return default(DbSettingItem);
        }

        public async Task<int> DeleteTable(string tableName)
        {
            // The name is quoted as an identifier with embedded quotes doubled, for example a"b
            // becomes "a""b" and Notes becomes main."Notes".
            string sql = "DROP TABLE IF EXISTS main.\"" + tableName?.Replace("\"", "\"\"") + "\";";
            return await Database.Conn.ExecuteScalarAsync<int>(sql);
        }
    }
}
