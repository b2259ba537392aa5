/*
 * Bridges culture between Android and .NET by reading the device locale as a .NET CultureInfo. It
 * can also make a given culture current for formatting and resource lookup.
 */
using WelsaLin.Com.QUAVITO.Contract;
using WelsaLin.Com.QUAVITO.Droid;
using Java.Util;

[assembly: Xamarin.Forms.Dependency (typeof (Localize))]
namespace WelsaLin.Com.QUAVITO.Droid
{
    public class Localize : ILocalize
    {
        public System.Globalization.CultureInfo GetCurrentCultureInfo()
        {
            var androidLocale = Locale.Default;
            var netLanguage = androidLocale.ToLanguageTag(); // turns pt_BR into pt-BR, zh_CN_#Hans into zh-Hans-CN
            return new System.Globalization.CultureInfo(netLanguage);
        }

        public void SetLocale(System.Globalization.CultureInfo ci)
        {
            // Only the calling thread changes, and other threads keep their own culture.
            System.Threading.Thread.CurrentThread.CurrentCulture = ci;
            System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
        }
    }
}
