/*
 * Provides a Label that draws its text in a bundled solid icon font.
 */
using Xamarin.Forms;

namespace WelsaLin.Com.Q2A.UserControls
{
    public class FontAwesomeLabel : Label
    {
        public static readonly string FontAwesomeNameAndroid = "fa-solid-900.ttf";
        public static readonly string FontAwesomeName = "Assets/Fonts/fa-solid-900.ttf#Font Awesome 5 Free Solid";

        public FontAwesomeLabel()
        {
            // The font reference depends on the platform. Android takes the bare file name, and
            // other platforms take the asset path followed by # and the family name.
            this.FontFamily = Device.RuntimePlatform == "Android" ? FontAwesomeNameAndroid : FontAwesomeName;
            // for UWP sandboxed apps: Label.FontFamily="Assets/Fonts/fa-solid-900.ttf#Font Awesome 5 Free Solid"
        }

        public FontAwesomeLabel(string glyph = null)
        {
            // This makes the same platform choice as the parameterless constructor, then uses the
            // glyph as the label's Text.
            this.FontFamily = Device.RuntimePlatform == "Android" ? FontAwesomeNameAndroid : FontAwesomeName;

            // for UWP sandboxed apps: Label.FontFamily="Assets/Fonts/fa-solid-900.ttf#Font Awesome 5 Free Solid"

            this.Text = glyph;
        }
    }
}
