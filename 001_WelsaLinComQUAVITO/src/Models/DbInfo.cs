/*
 * Carries flags about the app's SQLite database and a list of SQLite column info per string key.
 * ToString ignores all of them and returns the app name plus ".db".
 */
using System.Collections.Generic;

using SQLite;
using Xamarin.Essentials;

namespace WelsaLin.Com.QUAVITO.Models
{
    public class DbInfo
    {
        public bool IsNewDb { set; get; }

        public bool IsDbEncrypted { set; get; }

        public bool IsPasswordValid { set; get; }

        public bool IsDbValid { set; get; }

        public bool IsDbReadable { set; get; }

        public Dictionary<string, List<SQLiteConnection.ColumnInfo>> Tables { set; get; }

        public override string ToString()
        {
            return $"{AppInfo.Name}.db";
        }
    }
}
