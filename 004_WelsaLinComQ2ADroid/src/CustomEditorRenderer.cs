using System.ComponentModel;
using Android.Content;
using WelsaLin.Com.Q2A.CustomControls;
using WelsaLin.Com.Q2A.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomEditor), typeof(CustomEditorRenderer))]
namespace WelsaLin.Com.Q2A.Droid
{
    /// <summary>
    /// Moves the native caret to CustomEditor.CursorPosition whenever shared code sets it.
    /// </summary>
    public class CustomEditorRenderer : EditorRenderer
    {
        public CustomEditorRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // The native text is already updated: a Text change is reported before the TextChanged
            // handler that sets the position runs.
            if (Control != null && e.PropertyName == CustomEditor.CursorPositionProperty.PropertyName)
                Control.SetSelection(((CustomEditor)Element).CursorPosition);
        }
    }
}
