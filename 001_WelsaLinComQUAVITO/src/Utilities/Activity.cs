using System;
using System.Collections.Generic;

namespace WelsaLin.Com.QUAVITO.Utilities
{
    /// <summary>
    /// Records the user's activity: each page pushes an ActivityInfo on the Stack, and App's timer
    /// clears it after every tick.
    /// </summary>
    public static class Activity
    {
        public static Stack<ActivityInfo> Stack { get; } = new Stack<ActivityInfo>();

        /// <summary>
        /// UTC time of the last refresh of the local sync database; MinValue until the first one.
        /// </summary>
        public static DateTime LastSyncDbRefresh { get; set; } = DateTime.MinValue;
    }
}
