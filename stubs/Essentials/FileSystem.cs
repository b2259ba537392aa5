// Stand-in for Xamarin.Essentials.FileSystem: the running application's files folder on the
// stand-in device.
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        /// <summary>The app's files folder: DATA/data/PACKAGE/files.</summary>
        public static string AppDataDirectory
        {
            get
            {
                var dir = Path.Combine(Device.AppFolder, "files");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }
}
