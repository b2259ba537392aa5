/*
 * A NavigationPage subtype that adds nothing beyond passing its root page to the base.
 */
using Xamarin.Forms;

namespace WelsaLin.Com.QUAVITO.Navigation
{
    public class CustomNavigationPage : NavigationPage
    {
        public CustomNavigationPage(Page root) : base(root)
        {
        }
    }
}
