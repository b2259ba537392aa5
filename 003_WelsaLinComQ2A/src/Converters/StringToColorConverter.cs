using System;
using Xamarin.Forms;

namespace WelsaLin.Com.Q2A.Converters
{
    /// <summary>
    /// Maps a document type to its row colour, so the default document stands out in the list.
    /// </summary>
    public class StringToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value?.ToString() == "default" ? Color.SeaGreen : Color.RoyalBlue;
        }

        /// <summary>
        /// The row colour is never written back to the document type.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
