/*
 * Runs a counter in the background for as long as the started service lives, and tells shared
 * Xamarin.Forms code through MessagingCenter when the run ends by cancellation. OnStartCommand
 * starts the work with a token from the service's single cancellation source. OnDestroy cancels
 * that source, which makes the finally block post CancelledMessage on the main thread.
 */
using Android.App;
using Android.Content;

using Android.OS;
using WelsaLin.Com.QUAVITO.Messages;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Threading;

namespace WelsaLin.Com.QUAVITO.Droid
{
    [Service]
    public class LongRunningTaskService : Service
    {
        CancellationTokenSource _cts;

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // Every start shares one source, so OnDestroy cancels each counter the service runs.
            _cts = _cts ?? new CancellationTokenSource();

            // Because Task.Run also gets the token, a start that arrives after cancellation never
            // runs its counter.
            Task.Run(() =>
            {
                try
                {
                    new TaskCounter().RunCounter(_cts.Token).Wait();
                }
                catch (OperationCanceledException)
                {
                }
                finally
                {
                    // This check sits in finally, so the message goes out whether the counter
                    // threw or returned after seeing the token.
                    if (_cts.IsCancellationRequested)
                    {
                        var message = new CancelledMessage();
                        Device.BeginInvokeOnMainThread(async () => {
                            MessagingCenter.Send(message, "CancelledMessage");
                            await Task.Delay(100);
                        });
                    }
                }
            }, _cts.Token);

            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {
            // When we stop the service, also cancel our background task.
            if (_cts != null)
            {
                _cts.Token.ThrowIfCancellationRequested();

                _cts.Cancel();
            }

            base.OnDestroy();
        }
    }
}
