using System;
using Xamarin.Forms;

namespace WelsaLin.Com.Q2A.Converters
{
    /// <summary>
    /// Turns a bool into a label chosen by the parameter; a null value gives an empty string.
    /// </summary>
    public class BoolToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            switch (parameter?.ToString())
            {
                // The user interface switch: on is the Oromo interface, off the English one.
                case "UILang":
                    return (bool)value ? "Afaan Oromo" : "English";
                default:
                    return (bool)value ? "ON" : "OFF";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
