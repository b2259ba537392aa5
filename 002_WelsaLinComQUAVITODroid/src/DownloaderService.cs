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
            // A sticky service recreated after its process was killed gets no intent: the url is
            // gone, so there is nothing left to download.
            if (intent == null)
            {
                StopSelf();
                return StartCommandResult.NotSticky;
            }

            string url = intent.GetStringExtra("url");

            Task.Run(() =>
            {
                // Sent from the continuation, after the download completes, carrying the saved
                // path; the work is done then, so the service stops.
                new ImageHelper().DownloadImageAsync(url).ContinueWith(download =>
                {
                    StopSelf();
                    MessagingCenter.Send(new DownloadFinishedMessage() { FilePath = download.Result }, "DownloadFinishedMessage");
                });
            });

            // Sticky asks Android to recreate the service if its process is killed.
            return StartCommandResult.Sticky;
        }
    }
}
