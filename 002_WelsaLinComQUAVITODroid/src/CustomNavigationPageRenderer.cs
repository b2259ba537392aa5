/*
 * Replaces the NavigationPage renderer so that the title in the AppCompat toolbar is drawn at size
 * 16 in bold. It watches the views added to the renderer, keeps the toolbar when one appears, and
 * then listens for that toolbar's children until the first text view arrives.
 */
using Android.Content;
using Android.Views;
using Xamarin.Forms.Platform.Android.AppCompat;
using WelsaLin.Com.QUAVITO.Droid;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.NavigationPage), typeof(CustomNavigationPageRenderer))]
namespace WelsaLin.Com.QUAVITO.Droid
{
    public class CustomNavigationPageRenderer : NavigationPageRenderer
    {
        private Android.Support.V7.Widget.Toolbar _toolbar;

        public CustomNavigationPageRenderer(Context context) : base(context)
        {

        }

        public override void OnViewAdded(View child)
        {
            base.OnViewAdded(child);

            var toolbar = child as Android.Support.V7.Widget.Toolbar;

            if (toolbar != null)
            {
                _toolbar = toolbar;
                // Styling happens later, in the handler, when a text view child is added to the
                // toolbar.
                _toolbar.ChildViewAdded += Toolbar_ChildViewAdded;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // This unsubscribes in case no text view ever arrived and the handler is still
            // attached.
            if (disposing && _toolbar != null)
            {
                _toolbar.ChildViewAdded -= Toolbar_ChildViewAdded;
            }
        }

        private void Toolbar_ChildViewAdded(object sender, ViewGroup.ChildViewAddedEventArgs e)
        {
            var tv = e.Child as Android.Support.V7.Widget.AppCompatTextView;

            if (tv != null)
            {
                tv.TextSize = 16;
                tv.SetTypeface(null, Android.Graphics.TypefaceStyle.Bold);

                // Detaching after the first text view means only that view is restyled, and later
                // text children keep their default look.
                _toolbar.ChildViewAdded -= Toolbar_ChildViewAdded;
            }
        }
    }
}
