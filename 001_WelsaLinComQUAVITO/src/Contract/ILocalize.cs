/*
 * Contract for reading the current CultureInfo and setting a new locale.
 */
using System.Globalization;

namespace WelsaLin.Com.QUAVITO.Contract
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
        void SetLocale(CultureInfo ci);
    }
}
