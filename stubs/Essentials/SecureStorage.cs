// Stand-in for Xamarin.Essentials.SecureStorage: kept beside the preferences in the running app's
// folder on the stand-in device.
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static readonly object sync = new object();

        static string FilePath => Path.Combine(Device.AppFolder, "secure_storage.json");

        static Dictionary<string, string> Load() =>
            File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();

        public static Task<string> GetAsync(string key)
        {
            lock (sync)
                return Task.FromResult(Load().TryGetValue(key, out var value) ? value : null);
        }

        public static Task SetAsync(string key, string value)
        {
            lock (sync)
            {
                var all = Load();
                // A null value is stored here, whereas Essentials SetAsync throws
                // ArgumentNullException for it.
                all[key] = value;
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(all));
            }
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            lock (sync)
            {
                var all = Load();
                var removed = all.Remove(key);
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(all));
                return removed;
            }
        }
    }
}
