/*
 * Groups small extension helpers. The tuple splitters screen their input with IsBlank and a
 * Contains test, split through Splits on the trimmed delimiter, and trim every part. MD5Hash
 * yields the 32-character uppercase hex form that Notification checks with its [A-F0-9]{32}
 * pattern and compares between devices. Clone and ToMegaByte stand alone.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;
using System.Resources;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using WelsaLin.Com.QUAVITO.Contract;
using WelsaLin.Com.QUAVITO.Models;

namespace WelsaLin.Com.QUAVITO.Extensions
{
    public static class QuavitoExtensions
    {
        /// <summary>
        /// Copies by serializing to JSON and back, so only what Json.NET serializes survives.
        /// Members marked JsonIgnore, such as DbId on Member and EventLog, come back with their
        /// default value, and a null reference yields null.
        /// </summary>
        public static T Clone<T>(this T instance)
        {
            var serialized = JsonConvert.SerializeObject(instance);
            return JsonConvert.DeserializeObject<T>(serialized);
        }

        /// <summary>
        /// Encodes the text as ASCII, so each non-ASCII character hashes as '?'. Each of the 16
        /// digest bytes becomes two uppercase hex digits, giving 32 characters. Notification
        /// lowercases text before hashing, so letter case does not change the result.
        /// </summary>
        public static string MD5Hash(this string input)
        {
            using (var md5 = MD5.Create())
            {
                byte[] inputBytes = Encoding.ASCII.GetBytes(input);
                byte[] hash = md5.ComputeHash(inputBytes);

                var sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("X2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// True for null, empty and whitespace-only text, so "  " is blank and " a " is not.
        /// </summary>
        public static bool IsBlank(this string value)
        {
            if (value == null)
            {
                return true;
            }

            return Regex.IsMatch(value, @"^\s*$");
        }

        /// <summary>
        /// Splits around the delimiter and returns the first two trimmed parts. Unlike the 3- and
        /// 4-part versions, it answers bad input with a pair of empty strings instead of null.
        /// </summary>
        public static Tuple<string, string> To2TupleValues(this string stringSource, string splitChar)
        {
            if (IsBlank(stringSource))
            {
                return Tuple.Create<string, string>(string.Empty, string.Empty);
            }

            if (string.IsNullOrEmpty(splitChar))
            {
                return Tuple.Create<string, string>(string.Empty, string.Empty);
            }

            if (!stringSource.Contains(splitChar))
            {
                return Tuple.Create<string, string>(string.Empty, string.Empty);
            }

            if (IsBlank(splitChar))
            {
                return Tuple.Create<string, string>(string.Empty, string.Empty);
            }

            // The Contains check above guarantees at least two parts, so index 1 exists, and parts
            // after the second are dropped. Example: " k = v = w " with "=" gives ("k", "v"), and
            // a delimiter of " = " works the same because it is trimmed to "=".
            var retValues = stringSource.Trim().Splits(splitChar.Trim());

            return Tuple.Create<string, string>(retValues[0].Trim(), retValues[1].Trim());
        }

        /// <summary>
        /// Returns null, not an empty tuple, for a blank source or delimiter and when the delimiter
        /// is absent.
        /// </summary>
        public static Tuple<string, string, string> To3TupleValues(this string stringSource, string splitChar)
        {
            if (IsBlank(stringSource))
            {
                return null;
            }

            if (string.IsNullOrEmpty(splitChar))
            {
                return null;
            }

            if (!stringSource.Contains(splitChar))
            {
                return null;
            }

            if (IsBlank(splitChar))
            {
                return null;
            }

            var retValues = stringSource.Trim().Splits(splitChar.Trim());
            // A two-part source fills the third slot with an empty string, and a fourth part and
            // beyond are dropped, so "a|b|c|d" with "|" gives ("a", "b", "c").
            if (retValues.Length >= 3)
            {
                return Tuple.Create<string, string, string>(retValues[0].Trim(), retValues[1].Trim(), retValues[2].Trim());
            }

            return Tuple.Create<string, string, string>(retValues[0].Trim(), retValues[1].Trim(), string.Empty);
        }

        /// <summary>
        /// Uses the same screening and null results as To3TupleValues and pads missing third and
        /// fourth parts with empty strings: "a|b" with "|" gives ("a", "b", "", "").
        /// </summary>
        public static Tuple<string, string, string, string> To4TupleValues(this string stringSource, string splitChar)
        {
            if (IsBlank(stringSource))
            {
                return null;
            }

            if (string.IsNullOrEmpty(splitChar))
            {
                return null;
            }

            if (!stringSource.Contains(splitChar))
            {
                return null;
            }

            if (IsBlank(splitChar))
            {
                return null;
            }

            string[] retValues = stringSource.Trim().Splits(splitChar.Trim());

            if (retValues.Length >= 4)
            {
                return Tuple.Create<string, string, string, string>(
                    retValues[0].Trim(),
                    retValues[1].Trim(),
                    retValues[2].Trim(),
                    retValues[3].Trim());
            }

            if (retValues.Length == 3)
            {
                return Tuple.Create<string, string, string, string>(
                    retValues[0].Trim(),
                    retValues[1].Trim(),
                    retValues[2].Trim(),
                    string.Empty);
            }

            return Tuple.Create<string, string, string, string>(
                retValues[0].Trim(),
                retValues[1].Trim(),
                string.Empty,
                string.Empty);
        }

        /// <summary>
        /// Splits on the whole delimiter string and keeps empty entries, so "a;;b" with ";" gives
        /// three parts with an empty middle. A null source yields a one-element array holding null
        /// instead of throwing.
        /// </summary>
        public static string[] Splits(this string stringSource, string splitString)
        {
            if (stringSource == null)
            {
                return new string[1];
            }

            return stringSource?.Split(new string[] { splitString }, StringSplitOptions.None);
        }

        /// <summary>
        /// Divides by 1,048,576 and formats with one decimal: 1,572,864 bytes gives "1.5 MB", or
        /// "1.5" when AppendUnit is false. The decimal separator follows the current culture.
        /// </summary>
        public static string ToMegaByte(this long bytes, bool AppendUnit = true)
        {
            var mbSize = bytes / (1024.0 * 1024);
            if (AppendUnit == false)
            {
                return mbSize.ToString("#0.0");
            }
            return mbSize.ToString("#0.0") + " MB";
        }
    }
}
