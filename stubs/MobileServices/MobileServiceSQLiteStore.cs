// Stand-in for Microsoft.WindowsAzure.MobileServices.SQLiteStore.MobileServiceSQLiteStore (the Azure
// Mobile Apps offline store): a SQLite file (through sqlite-net) in the app's folder on the stand-in
// device, with one table per defined type (a column per JSON property) and the sync tables
// __operations and __config. Not a port of the store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Azure.Mobile.Client;
using Microsoft.WindowsAzure.MobileServices.Query;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using SQLite;

namespace Microsoft.WindowsAzure.MobileServices.SQLiteStore
{
    public class MobileServiceSQLiteStore : IMobileServiceLocalStore
    {
        internal const string OperationsTable = "__operations";
        internal const string ConfigTable = "__config";

        readonly object gate = new object();
        readonly string path;
        readonly Dictionary<string, Dictionary<string, JTokenType>> tables = new Dictionary<string, Dictionary<string, JTokenType>>();
        SQLiteConnection connection;

        /// <summary>A relative path is resolved in the app's files folder on the device.</summary>
        public MobileServiceSQLiteStore(string fileName)
        {
            path = Path.IsPathRooted(fileName) ? fileName : Path.Combine(Xamarin.Essentials.Device.AppFolder, "files", fileName);
            tables[OperationsTable] = new Dictionary<string, JTokenType>
            {
                ["id"] = JTokenType.String, ["kind"] = JTokenType.Integer, ["state"] = JTokenType.Integer, ["tableName"] = JTokenType.String,
                ["itemId"] = JTokenType.String, ["item"] = JTokenType.String, ["sequence"] = JTokenType.Integer,
            };
            tables[ConfigTable] = new Dictionary<string, JTokenType> { ["id"] = JTokenType.String, ["value"] = JTokenType.String };
        }

        /// <summary>A table named after the type, with a column for each property its JSON carries.</summary>
        public void DefineTable<T>()
        {
            // Nothing stops a call after Initialize, and the table then has no SQL table until
            // Initialize runs again; the real store throws InvalidOperationException once it is
            // initialized.
            var contract = (JsonObjectContract)JsonSerializer.CreateDefault().ContractResolver.ResolveContract(typeof(T));
            tables[typeof(T).Name] = contract.Properties.Where(p => !p.Ignored && p.Readable)
                .ToDictionary(p => p.PropertyName, p => ColumnType(Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType));
        }

        static JTokenType ColumnType(Type type)
        {
            if (type == typeof(bool))
                return JTokenType.Boolean;
            if (type == typeof(DateTime) || type == typeof(DateTimeOffset))
                return JTokenType.Date;
            if (type.IsEnum || type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(byte))
                return JTokenType.Integer;
            if (type == typeof(double) || type == typeof(float) || type == typeof(decimal))
                return JTokenType.Float;
            return JTokenType.String;
        }

        static string SqlType(JTokenType type) =>
            type == JTokenType.Integer || type == JTokenType.Boolean ? "INTEGER" : type == JTokenType.Float ? "REAL" : "TEXT";

        internal void Initialize()
        {
            lock (gate)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                connection = new SQLiteConnection(path);
                foreach (var table in tables)
                {
                    var key = KeyColumn(table.Key);
                    connection.Execute($"CREATE TABLE IF NOT EXISTS [{table.Key}] ([{key}] TEXT PRIMARY KEY)");
                    var existing = connection.GetTableInfo(table.Key).Select(c => c.Name).ToList();
                    foreach (var column in table.Value.Where(c => !existing.Contains(c.Key, StringComparer.OrdinalIgnoreCase)))
                        connection.Execute($"ALTER TABLE [{table.Key}] ADD COLUMN [{column.Key}] {SqlType(column.Value)}");
                }
            }
        }

        string KeyColumn(string table) => tables[table].Keys.FirstOrDefault(c => c.Equals("id", StringComparison.OrdinalIgnoreCase)) ?? "id";

        Dictionary<string, JTokenType> Columns(string table) =>
            tables.TryGetValue(table, out var columns) ? columns : throw new InvalidOperationException($"Table with name '{table}' is not defined.");

        /// <summary>Every row of the table, as the JSON objects that were stored.</summary>
        public Task<JToken> ReadAsync(MobileServiceTableQueryDescription query) => Task.FromResult<JToken>(new JArray(Read(query.TableName)));

        internal List<JObject> Read(string table)
        {
            var columns = Columns(table);
            var select = string.Join(", ", columns.Keys.Select(c => $"'{c}', [{c}]"));
            lock (gate)
            {
                return connection.QueryScalars<string>($"SELECT json_object({select}) FROM [{table}]")
                    .Select(json => FromRow((JObject)MobileServiceBackend.Parse(json), columns)).ToList();
            }
        }

        internal JObject Lookup(string table, string id) =>
            Read(table).FirstOrDefault(r => string.Equals((string)r[KeyColumn(table)], id, StringComparison.Ordinal));

        internal void Upsert(string table, JObject item)
        {
            var columns = Columns(table);
            var names = columns.Keys.ToList();
            var values = names.Select(c => ToColumn(item.Properties().FirstOrDefault(p => p.Name.Equals(c, StringComparison.OrdinalIgnoreCase))?.Value, columns[c])).ToArray();
            lock (gate)
            {
                connection.Execute($"INSERT OR REPLACE INTO [{table}] ({string.Join(", ", names.Select(c => $"[{c}]"))}) VALUES ({string.Join(", ", names.Select(_ => "?"))})", values);
            }
        }

        internal void Delete(string table, string id)
        {
            lock (gate)
            {
                connection.Execute($"DELETE FROM [{table}] WHERE [{KeyColumn(table)}] = ?", id);
            }
        }

        static object ToColumn(JToken value, JTokenType type)
        {
            if (value == null || value.Type == JTokenType.Null)
                return null;
            switch (type)
            {
                case JTokenType.Boolean: return (bool)value ? 1 : 0;
                case JTokenType.Integer: return (long)value;
                case JTokenType.Float: return (double)value;
                case JTokenType.Date: return ((DateTimeOffset)value).ToString("o");
                default: return value.Type == JTokenType.Object || value.Type == JTokenType.Array ? value.ToString(Formatting.None) : (string)value;
            }
        }

        static JObject FromRow(JObject row, Dictionary<string, JTokenType> columns)
        {
            foreach (var column in columns)
            {
                var value = row[column.Key];
                if (value == null || value.Type == JTokenType.Null)
                    continue;
                if (column.Value == JTokenType.Boolean)
                    row[column.Key] = (long)value != 0;
                else if (column.Value == JTokenType.Date)
                    row[column.Key] = (DateTimeOffset)value;
            }
            return row;
        }
    }
}
