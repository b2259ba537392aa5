/*
 * Stores one setting per SQLite row. Key is unique, so a second row with the same key is rejected,
 * and StrValue starts empty rather than null.
 */
using SQLite;
using Newtonsoft.Json;

namespace WelsaLin.Com.QUAVITO.Models
{
    public class DbSettingItem
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Unique]
        public string Key { get; set; }

        public long LongValue { set; get; }

        public int Count { set; get; }

        public bool Flag { set; get; }

        public string StrValue { set; get; } = string.Empty;
    }
}
