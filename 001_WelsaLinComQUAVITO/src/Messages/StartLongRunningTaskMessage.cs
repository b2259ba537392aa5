/*
 * Empty marker message; its type alone is the start signal.
 */
namespace WelsaLin.Com.QUAVITO.Messages
{
    public class StartLongRunningTaskMessage
    {
    }
}
