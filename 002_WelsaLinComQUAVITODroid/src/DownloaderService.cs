using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;

using WelsaLin.Com.QUAVITO.Messages;

using Xamarin.Forms;

namespace WelsaLin.Com.QUAVITO.Droid
{
    [Service]
    public class DownloaderService : Service
    {
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            string url = intent.GetStringExtra("url");

            Task.Run(() =>
            {
                // Sent from the continuation, after the download completes, carrying the saved
                // path.
                new ImageHelper().DownloadImageAsync(url).ContinueWith(filePath =>
                {
                    MessagingCenter.Send(new DownloadFinishedMessage() { FilePath = filePath.Result }, "DownloadFinishedMessage");
                });
            });

            // Sticky asks Android to recreate the service if its process is killed.
            return StartCommandResult.Sticky;
        }
    }
}
