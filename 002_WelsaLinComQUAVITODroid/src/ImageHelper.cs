using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace WelsaLin.Com.QUAVITO.Droid
{
    public class ImageHelper
    {
        static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Downloads the image into the app's files folder, under the name the url ends with, and
        /// gives the saved file's path.
        /// </summary>
        public async Task<string> DownloadImageAsync(string url)
        {
            var bytes = await client.GetByteArrayAsync(url);

            var name = Path.GetFileName(new Uri(url).LocalPath);
            var filePath = Path.Combine(FileSystem.AppDataDirectory, string.IsNullOrEmpty(name) ? "image" : name);
            File.WriteAllBytes(filePath, bytes);

            return filePath;
        }
    }
}
