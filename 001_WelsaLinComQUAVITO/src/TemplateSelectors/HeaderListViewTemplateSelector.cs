/*
 * Picks a row template from a global admin-mode setting rather than from the bound item, which the
 * selection ignores.
 */
using WelsaLin.Com.QUAVITO.Settings;
using Xamarin.Forms;

namespace WelsaLin.Com.QUAVITO.TemplateSelectors
{
    public class HeaderListViewTemplateSelector : DataTemplateSelector
    {
        public DataTemplate AdminTemplate { get; set; } // Admin users

        public DataTemplate DefaultTemplate { get; set; } // Others

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The setting is read on each selection, so rows created after it changes get the
            // other template.
            if (AppSettings.IsAdminModeEnabled)
                return AdminTemplate;
            else
                return DefaultTemplate;
        }
    }
}
