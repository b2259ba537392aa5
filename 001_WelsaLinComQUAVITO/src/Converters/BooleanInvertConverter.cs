using System;
using Xamarin.Forms;

namespace WelsaLin.Com.QUAVITO.Converters
{
    /// <summary>
    /// Turns true into false and false into true, both ways; a value that is not a bool gives
    /// false.
    /// </summary>
    public class BooleanInvertConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is bool b && !b;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is bool b && !b;
        }
    }
}
