/*
 * Supplies localized text to XAML. The markup extension looks up its Text as a key in the
 * AppStrings resources and falls back to the key itself. On iOS and Android it uses the culture
 * reported by the platform ILocalize service.
 */
using System;
using System.Globalization;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using WelsaLin.Com.QUAVITO.Services;
using WelsaLin.Com.QUAVITO.Contract;
using System.Reflection;

namespace WelsaLin.Com.QUAVITO.Extensions
{
    [ContentProperty("Text")]
    public class StringExtension : IMarkupExtension
    {
        /// <summary>
        /// Left null on other platforms, where ResourceManager then uses the current UI culture.
        /// </summary>
        readonly CultureInfo ci;
        const string ResourceId = "WelsaLin.Com.QUAVITO.Strings.AppStrings";

        public string Text { get; set; }

        public StringExtension()
        {
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
            }
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
            {
                return string.Empty;
            }

            // A key with no resource entry comes back null, and the key text is shown as it is.
            var translation = ResMgr.Value.GetString(Text, ci);

            if (translation == null)
            {
                translation = Text;
            }

            return translation;
        }

        /// <summary>
        /// Built once on first lookup and shared by every instance.
        /// </summary>
        static readonly Lazy<ResourceManager> ResMgr = new Lazy<ResourceManager>(() =>
            new ResourceManager(ResourceId, typeof(StringExtension).GetTypeInfo().Assembly));
    }
}
