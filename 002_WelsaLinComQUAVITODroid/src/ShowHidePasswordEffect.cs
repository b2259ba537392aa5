/*
 * Adds a show/hide password toggle to a text entry on Android. Shared code finds the effect by its
 * resolution group and class name. The effect puts an icon at the end of the field and installs a
 * touch listener that switches the text between masked and plain and swaps the icon to match.
 */
using Android.Widget;
using Android.Views;
using Xamarin.Forms.Platform.Android;
using WelsaLin.Com.QUAVITO.Droid;
using Android.Graphics.Drawables;
using Xamarin.Forms;

[assembly: ResolutionGroupName("WelsaLin.Com.QUAVITO")]
[assembly: ExportEffect(typeof(ShowHidePasswordEffect), nameof(ShowHidePasswordEffect))]

namespace WelsaLin.Com.QUAVITO.Droid
{
    public class ShowHidePasswordEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            ConfigureControl();
        }

        protected override void OnDetached()
        {
        }

        private void ConfigureControl()
        {
            EditText entry = (EditText)Control;

            entry.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, 0, Resource.Mipmap.hide, 0);
            entry.SetOnTouchListener(new OnDrawableTouchListener());
        }
    }
    

    public class OnDrawableTouchListener : Java.Lang.Object, Android.Views.View.IOnTouchListener
    {
        public bool OnTouch(Android.Views.View v, MotionEvent e)
        {
            var editText = v as EditText;

            if (editText != null)
            {
                // Index 2 of the compound drawables is the right-hand icon. A finger lifted within
                // that icon's width of the right edge counts as a tap on it: with a width of 600
                // and an icon of 48, any x of 552 or more toggles.
                if (e.Action == MotionEventActions.Up && e.GetX() >= (editText.Width - editText.GetCompoundDrawables()[2].Bounds.Width()))
                {
                    // A null transformation means the text is shown plainly, so the tap masks it.
                    if (editText.TransformationMethod == null)
                    {
                        editText.TransformationMethod = Android.Text.Method.PasswordTransformationMethod.Instance;
                        editText.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, 0, Resource.Mipmap.hide, 0);
                    }
                    else
                    {
                        editText.TransformationMethod = null;
                        editText.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, 0, Resource.Mipmap.show, 0);
                    }

                    return true;
                }
            }

            // Returning false for other touches lets the EditText handle them normally, for
            // example to move the cursor.
            return false;
        }
    }
}
