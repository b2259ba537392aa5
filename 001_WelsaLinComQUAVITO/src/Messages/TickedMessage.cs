/*
 * Message type carrying one settable string payload named Message.
 */
namespace WelsaLin.Com.QUAVITO.Messages
{
    public class TickedMessage 
    {
        // Public Properties
        public string Message { get; set; }
    }
}
