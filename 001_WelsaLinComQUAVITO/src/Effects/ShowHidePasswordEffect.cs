/*
 * Declares a Xamarin.Forms routing effect, resolved by its effect ID, that carries an EntryText
 * string value for the platform side.
 */
using Xamarin.Forms;

namespace WelsaLin.Com.QUAVITO.Effects
{
    public class ShowHidePasswordEffect : RoutingEffect
    {
        public ShowHidePasswordEffect() : base($"WelsaLin.Com.QUAVITO.ShowHidePasswordEffect")
        {
        }

        public string EntryText
        {
            set;
            get;
        }
    }
}
