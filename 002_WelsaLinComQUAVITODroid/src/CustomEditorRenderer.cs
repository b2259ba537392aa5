/*
 * Registers an Android renderer for the shared CustomEditor control whose only change is making
 * the soft keyboard's action key show Done.
 */
using Xamarin.Forms.Platform.Android;
using WelsaLin.Com.QUAVITO.Droid;
using Android.Content;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(WelsaLin.Com.QUAVITO.CustomControls.CustomEditor), typeof(CustomEditorRenderer))]
namespace WelsaLin.Com.QUAVITO.Droid
{
    public class CustomEditorRenderer : EditorRenderer
    {
        public CustomEditorRenderer(Context context) : base(context)
        {

        }
        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

            // The IME option is set only once the native view exists.
            if (Control != null)
            {
                Control.ImeOptions = Android.Views.InputMethods.ImeAction.Done;
            }
        }
    }
}
