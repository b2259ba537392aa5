// Stand-in for Xamarin.Essentials.Preferences: the running app's shared preferences, kept as a
// JSON file in its folder on the stand-in device.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object sync = new object();

        /// <summary>
        /// All keys share one JSON file that every call reads again and each Set rewrites whole,
        /// unlike Android's shared preferences, which are cached in memory.
        /// </summary>
        static string FilePath => Path.Combine(Device.AppFolder, "shared_prefs.json");

        static Dictionary<string, string> Load() =>
            File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();

        static T Get<T>(string key, T defaultValue, Func<string, T> parse)
        {
            lock (sync)
                return Load().TryGetValue(key, out var value) && value != null ? parse(value) : defaultValue;
        }

        static void Write(string key, string value)
        {
            lock (sync)
            {
                var all = Load();
                if (value == null)
                    all.Remove(key);
                else
                    all[key] = value;
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(all, Formatting.Indented));
            }
        }

        public static bool ContainsKey(string key)
        {
            lock (sync)
                return Load().ContainsKey(key);
        }

        public static string Get(string key, string defaultValue) => Get(key, defaultValue, v => v);

        public static bool Get(string key, bool defaultValue) => Get(key, defaultValue, bool.Parse);

        public static int Get(string key, int defaultValue) => Get(key, defaultValue, int.Parse);

        public static long Get(string key, long defaultValue) => Get(key, defaultValue, long.Parse);

        public static double Get(string key, double defaultValue) => Get(key, defaultValue, v => double.Parse(v, System.Globalization.CultureInfo.InvariantCulture));

        public static DateTime Get(string key, DateTime defaultValue) => Get(key, defaultValue, v => DateTime.FromBinary(long.Parse(v)));

        public static void Set(string key, string value) => Write(key, value);

        public static void Set(string key, bool value) => Write(key, value.ToString());

        public static void Set(string key, int value) => Write(key, value.ToString());

        public static void Set(string key, long value) => Write(key, value.ToString());

        public static void Set(string key, double value) => Write(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture));

        public static void Set(string key, DateTime value) => Write(key, value.ToBinary().ToString());
    }
}
