/*
 * Reports the Android soft keyboard showing and hiding by listening to every global layout pass of
 * the main activity's window, and raises an event only when the measured state changes. The
 * constructor fetches the input method manager and registers the listener, so
 * MainActivity.LocalContext must already be set. Each layout pass fetches the manager again if it
 * is missing or its Java handle is gone, then compares the wasShown flag with the current check.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Java.Lang;
using WelsaLin.Com.Q2A.Contract;

namespace WelsaLin.Com.Q2A.Droid
{
    public class KeyboardVisibility : Java.Lang.Object, IKeyboardVisibility, ViewTreeObserver.IOnGlobalLayoutListener
    {
        InputMethodManager inputMethodManager;

        /// <summary>
        /// Last reported state; it starts false, so a keyboard that is already open at construction
        /// is reported on the first layout pass.
        /// </summary>
        bool wasShown;

        public event EventHandler OnKeyboardIsShown;
        public event EventHandler OnKeyboardIsHidden;

        public KeyboardVisibility()
        {
            GetInputMethodManager();
            SubscribeEvents();
        }

        public void OnGlobalLayout()
        {
            GetInputMethodManager();

            if (!wasShown && IsCurrentlyShown())
            {
                OnKeyboardIsShown?.Invoke(this, EventArgs.Empty);
                wasShown = true;
                
            }
            else if (wasShown && !IsCurrentlyShown())
            {
                OnKeyboardIsHidden?.Invoke(this, EventArgs.Empty);
                wasShown = false;
            }
        }

        bool IsCurrentlyShown()
        {
            if (inputMethodManager == null)
                return false;
            
            // Accepting text stays true when the user hides the keyboard and the field keeps the
            // focus, so the keyboard counts as shown only while it also covers the bottom of the
            // window, by more than a navigation bar would.
            var decorView = MainActivity.LocalContext.Window.DecorView;
            var visibleFrame = new Rect();
            decorView.GetWindowVisibleDisplayFrame(visibleFrame);

            // Example: a window height of 2000 with a visible frame bottom of 1200 leaves 800
            // covered, which is above 300, so the keyboard counts as shown; a frame bottom of 1900
            // leaves 100, so it does not.
            return inputMethodManager.IsAcceptingText && decorView.Height - visibleFrame.Bottom > decorView.Height * 0.15;
        }

        void GetInputMethodManager()
        {

            if (inputMethodManager == null || inputMethodManager.Handle == IntPtr.Zero)
            {
                var context = MainActivity.LocalContext;
                inputMethodManager = (InputMethodManager)context.GetSystemService(Context.InputMethodService);
            }
        }

        void SubscribeEvents()
        {
            MainActivity.LocalContext.Window.DecorView.ViewTreeObserver.AddOnGlobalLayoutListener(this);
        }
    }
}
