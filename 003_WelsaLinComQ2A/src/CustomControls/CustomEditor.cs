using Xamarin.Forms;

namespace WelsaLin.Com.Q2A.CustomControls
{
    /// <summary>
    /// Editor whose caret position can be read and set from shared code; the platform renderer
    /// moves the native caret when CursorPosition changes.
    /// </summary>
    public class CustomEditor : Editor
    {
        public static readonly BindableProperty CursorPositionProperty =
            BindableProperty.Create(nameof(CursorPosition), typeof(int), typeof(CustomEditor), 0);

        public int CursorPosition
        {
            get => (int)GetValue(CursorPositionProperty);
            set => SetValue(CursorPositionProperty, value);
        }
    }
}
