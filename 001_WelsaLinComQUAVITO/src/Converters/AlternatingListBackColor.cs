/*
 * Xamarin.Forms converter that colors a list row by its position: the bound item is looked up in
 * the ListView passed as the converter parameter, and even indexes get a light blue hex color
 * while odd indexes get Honeydew.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace WelsaLin.Com.QUAVITO.Converters
{
    public class AlternatingListBackColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Exception guard
            if (value == null || parameter == null)
            {
                return Color.Transparent;
            }

            ListView listView = (ListView)parameter;
            List<object> items = listView.ItemsSource.Cast<object>().ToList();
            // IndexOf gives the first match, so duplicate items share one color; an item missing
            // from the source gives -1, and -1 % 2 is -1, so it gets Honeydew.
            int index = items.IndexOf(value);

            // Return alternating colors
            return (index % 2 == 0) ? (Xamarin.Forms.Color.FromHex("#9cdaf1")) : Color.Honeydew;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
