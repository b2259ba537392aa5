/*
 * Runs a background loop that every 250 ms posts a TickedMessage holding the running count to
 * MessagingCenter on the main thread, until the token is cancelled.
 */
using WelsaLin.Com.QUAVITO.Messages;
using System;
using System.Threading.Tasks;
using System.Threading;
using Xamarin.Forms;

namespace WelsaLin.Com.QUAVITO
{
    public class TaskCounter
    {
        public async Task RunCounter(CancellationToken token)
        {
            await Task.Run(async () =>
            {
                for (long count = 0; count < long.MaxValue; count++)
                {
                    // Checked once per tick; a cancel during the delay still lets that tick be
                    // sent before OperationCanceledException ends the loop.
                    token.ThrowIfCancellationRequested();

                    await Task.Delay(250);

                    var message = new TickedMessage { Message = count.ToString() };
                    Device.BeginInvokeOnMainThread(() => { MessagingCenter.Send(message, "TickedMessage"); });
                }
            }, token);
        }
    }
}
