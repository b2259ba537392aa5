using System;
using Xamarin.Forms;

namespace WelsaLin.Com.QUAVITO.CustomControls
{
    /// <summary>
    /// A Label that raises LabelClicked, with itself as sender, when it is tapped.
    /// </summary>
    public class ClickableLabel : Label
    {
        public event EventHandler LabelClicked;

        public ClickableLabel()
        {
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => LabelClicked?.Invoke(this, EventArgs.Empty))
            });
        }
    }
}
