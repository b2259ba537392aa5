using System;

namespace WelsaLin.Com.Q2A.Contract
{
    /// <summary>
    /// Each platform reports when the soft keyboard is shown and hidden.
    /// </summary>
    public interface IKeyboardVisibility
    {
        event EventHandler OnKeyboardIsShown;
        event EventHandler OnKeyboardIsHidden;
    }
}
