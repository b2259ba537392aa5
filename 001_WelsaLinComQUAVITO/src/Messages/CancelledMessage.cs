/*
 * Carries no data; the type itself is the signal when sent as a message.
 */
namespace WelsaLin.Com.QUAVITO.Messages
{
    public class CancelledMessage
    {
    }
}
