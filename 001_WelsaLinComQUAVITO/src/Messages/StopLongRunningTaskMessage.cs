/*
 * Empty marker message; its type alone is the stop signal.
 */
namespace WelsaLin.Com.QUAVITO.Messages
{
    public class StopLongRunningTaskMessage
    {
    }
}
