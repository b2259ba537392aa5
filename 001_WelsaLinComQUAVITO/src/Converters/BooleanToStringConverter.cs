/*
 * Turns a bool setting into an ON/OFF label, with the converter parameter choosing which setting's
 * wording is shown; ConvertBack throws, so bindings must be one-way.
 */
using System;
using Xamarin.Forms;

namespace WelsaLin.Com.QUAVITO.Converters
{
    public class BooleanToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value returns an empty label before any bool cast is attempted.
            if (value == null)
            {
                return string.Empty;
            }

            // A null parameter skips the switch and falls through to the network wording below.
            string param = parameter?.ToString();

            if (param != null)
            {
                switch (param)
                {
                    case "network":
                        // Each case casts value to bool, so a non-bool value throws
                        // InvalidCastException.
                        if (!(bool)value)
                        {
                            return "Use available network always: OFF";
                        }
                        // True for "network" leaves the switch instead of returning, so it reaches
                        // the ON text at the end; both paths give the network wording.
                        break;
                    case "fullname":
                        if (!(bool)value)
                        {
                            return "Use full name with postings: OFF";
                        }
                        return "Use full name with postings: ON";
                    case "update":
                        if (!(bool)value)
                        {
                            return "Check for new version update: OFF";
                        }
                        return "Check for new version update: ON";
                    case "status":
                        if (!(bool)value)
                        {
                            return "Update activities on startup: OFF";
                        }
                        return "Update activities on startup: ON";
                    // Any unrecognized parameter, like a null one, gets the network wording below.
                    default:
                        break;
                }
            }

            // Default output
            if (!(bool)value)
            {
                return "Use available network always: OFF";
            }

            return "Use available network always: ON";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
