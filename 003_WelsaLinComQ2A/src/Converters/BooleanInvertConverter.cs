/*
 * Returns false only for a boxed true; false, null and any non-bool value all give true, the same
 * way in Convert and ConvertBack.
 */
using System;
using Xamarin.Forms;

namespace WelsaLin.Com.Q2A.Converters
{
    /// <summary>
    /// Negates a bool in both directions.
    /// </summary>
    public class BooleanInvertConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
