/*
 * Holds the shared SQLite async connection and checks at startup that the local database file is
 * usable. CheckDatabase opens the connection when the file exists; otherwise it seeds a
 * schema-version row through DatabaseSettings. It then reads every table's columns and throws when
 * no tables were found or the seed failed. DatabaseSettings.Instance also assigns Conn when it is
 * null, so both classes work through this one static connection.
 */
using WelsaLin.Com.QUAVITO.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace WelsaLin.Com.QUAVITO.Data
{
    public static class Database
    {
        /// <summary>
        /// The file name is built from the app name, and DatabaseFolder supplies the directory.
        /// </summary>
        public static string DatabaseName { get; } = $"{Xamarin.Essentials.AppInfo.Name}.local.db";
        public static string DatabaseFolder { get; } = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        public static SQLiteAsyncConnection Conn { get; set; }

        public static async Task<DbInfo> CheckDatabase(bool onStartUp = false)
        {
            DbInfo dbInfo = new DbInfo();

            // Check DB exists
            string dbPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), DatabaseName);
            // dbPath resolves to the same folder and name that DatabaseFolder and DatabaseName
            // give.
            if (File.Exists(dbPath))
            {
                Conn = new SQLiteAsyncConnection(Path.Combine(Database.DatabaseFolder, Database.DatabaseName));
            }
            else
            {
                dbInfo.IsNewDb = true;
            }

            // An existing file gets rowId 1 so the check below passes without a write. A new file
            // takes the id returned by the seed insert, which is -1 or 0 when it fails.
            int rowId = dbInfo.IsNewDb ? 0 : 1;

            if (dbInfo.IsNewDb)
            {
                // Create settings table (it will create db as well)
                rowId = await CreateSettingsTable();
            }

            // A null result, which is returned on any exception, makes IsDbValid false.
            dbInfo.Tables = await GetDataBaseTablesInfoAsync();

            // Example: a new file whose seed insert returns id 1 and whose tables include
            // DbSettingItem is valid; a seed result of 0 fails even when tables exist.
            dbInfo.IsDbValid = (dbInfo.Tables != null && dbInfo.Tables.Count >= 1) && rowId > 0;

            if (!dbInfo.IsDbValid)
            {
                // Looks like DB is corrupted
                throw new Exception(Strings.AppStrings.DatabaseCheckFailed);
            }

            return dbInfo;
        }

        /// <summary>
        /// SaveItemAsync returns the new row id, -1 on a constraint violation or 0 on other
        /// failures; CheckDatabase uses that value as its validity row id.
        /// </summary>
        private static async Task<int> CreateSettingsTable()
        {
            // Create the schema version settings row
            var item = new DbSettingItem()
            {
                Key = "SchemaVersion",
                LongValue = 1810100,
                Count = 1
            };

            return await DatabaseSettings.Instance.SaveItemAsync(item);
        }

        public static async Task<Dictionary<string, List<SQLite.SQLiteConnection.ColumnInfo>>> GetDataBaseTablesInfoAsync()
        {
            Dictionary<string, List<SQLite.SQLiteConnection.ColumnInfo>> tablesInfo = new Dictionary<string, List<SQLite.SQLiteConnection.ColumnInfo>>();
            try
            {
                // Check do we have settings in DB
                var settingsCount = (await DatabaseSettings.Instance.GetAllItemsAsync()).Count;
                // An empty settings table gets the seed row added again; the returned id is not
                // checked here.
                if (settingsCount == 0)
                {
                    await CreateSettingsTable();
                }

                // Only the name column is selected, and it fills ColumnInfo.Name for each table
                // listed in sqlite_master.
                List<SQLiteConnection.ColumnInfo> result = await Conn.QueryAsync<SQLite.SQLiteConnection.ColumnInfo>("SELECT name FROM sqlite_master WHERE type='table'");
                foreach (var item in result)
                {
                    // sqlite_sequence is SQLite's internal AUTOINCREMENT bookkeeping table.
                    if (item.Name == null || item.Name == "sqlite_sequence")
                    {
                        continue;
                    }

                    tablesInfo[item.Name] = await Conn.GetTableInfoAsync(item.Name);
                }
            }
            catch (Exception)
            {
                return null;
            }

            return tablesInfo;
        }
    }
}
