using System;
using System.Globalization;

namespace WelsaLin.Com.Q2A.Utilities
{
    public static class WeekNumber
    {
        /// <summary>
        /// ISO 8601 week of the year (1 to 53; weeks start on Monday).
        /// </summary>
        public static int Get(DateTime date)
        {
            return ISOWeek.GetWeekOfYear(date);
        }
    }
}
