/*
 * Maps a category name, taken from the bound value's string form, to a fixed color. Null gives
 * RoyalBlue, the same as "lexicon", and any name not listed gives DarkOrange.
 */
using System;
using Xamarin.Forms;

namespace WelsaLin.Com.QUAVITO.Converters
{
    public class StringToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Exception guard
            if (value == null)
            {
                return Color.RoyalBlue;
            }

            // Return brand color
            switch (value.ToString())
            {
                case "lexicon":
                    return Color.RoyalBlue;
                case "grammar":
                    return Color.SeaGreen;
                case "oronotes":
                    return Color.DarkMagenta;
                case "question":
                    return Color.Brown;
                case "message":
                    return Color.DeepPink;
                case "author":
                    return Color.PowderBlue;
                case "count":
                    return Color.Gold;
                default:
                    break;
            }

            return Color.DarkOrange;
        }

        /// <summary>
        /// Only one-way bindings are possible because conversion back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
