using System;

namespace WelsaLin.Com.QUAVITO.Utilities
{
    /// <summary>
    /// One entry of Activity.Stack: the page that was used and when, in UTC.
    /// </summary>
    public class ActivityInfo
    {
        public string PageName { get; }
        public DateTime DateTimeUtc { get; }

        public ActivityInfo(string pageName, DateTime dateTimeUtc)
        {
            PageName = pageName;
            DateTimeUtc = dateTimeUtc;
        }
    }
}
