using System;
using WelsaLin.Com.QUAVITO.Extensions;
using WelsaLin.Com.Q2A.Strings;

namespace WelsaLin.Com.Q2A.Utilities
{
    /// <summary>
    /// The English user interface coupon: a number made from the user's e-mail and the week.
    /// </summary>
    public static class AppCoupon
    {
        /// <summary>
        /// True when the code is this week's number for the e-mail; the message says why not.
        /// </summary>
        public static (bool isValid, string message) IsValid(string code, string email)
        {
            if (code.IsBlank() || email.IsBlank())
            {
                return (false, AppStrings.PassCodeIncorrect);
            }

            var isValid = code.Trim() == GetMagicNumber(email, DateTime.Now).ToString();

            return (isValid, isValid ? AppStrings.EngUiEnabled : AppStrings.PassCodeIncorrect);
        }

        private static UInt32 GetMagicNumber(string email, DateTime date)
        {
            var decodeMail = email.MD5Hash();
            var weekNumber = WeekNumber.Get(date.AddDays(8));
            string numberPart = string.Empty;

            foreach (var digit in decodeMail.ToCharArray())
            {
                if (Char.IsDigit(digit))
                {
                    numberPart += digit.ToString();
                }
            }
            // Padding guarantees at least three characters for Substring(0, 3). With no digits at
            // all, the part becomes "000".
            if (numberPart.Length < 3)
            {
                numberPart += ("0000");
            }
            // The number is the week number, then the year mod 2000, then "11", then three hash
            // digits. For example, week 5 with a year remainder of 24 and digits "123" gives
            // 52411123.
            return Convert.ToUInt32(string.Format("{0}{1}{2}{3}", weekNumber, date.Year % 2000, "11", numberPart.Substring(0, 3)));
        }
    }
}
