/*
 * Message holding only the Url string of a download request.
 */
namespace WelsaLin.Com.QUAVITO.Messages
{
    public class DownloadMessage
    {
        // Public Properties
        public string Url { get; set; }
    }
}
