/*
 * Message pairing a download Url with a FilePath; both are settable strings.
 */
namespace WelsaLin.Com.QUAVITO.Messages
{
    public class DownloadFinishedMessage
    {
        // Public Properties
        public string Url { get; set; }

        public string FilePath { get; set; }
    }
}
