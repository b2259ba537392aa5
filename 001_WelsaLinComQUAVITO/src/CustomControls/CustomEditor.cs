using Xamarin.Forms;

namespace WelsaLin.Com.QUAVITO.CustomControls
{
    /// <summary>
    /// An Editor that the platform renderer gives a "Done" action; Global names the part of the
    /// app the editor belongs to (e.g. "ContribMgr").
    /// </summary>
    public class CustomEditor : Editor
    {
        public static readonly BindableProperty GlobalProperty =
            BindableProperty.Create(nameof(Global), typeof(string), typeof(CustomEditor), default(string));

        public string Global
        {
            get => (string)GetValue(GlobalProperty);
            set => SetValue(GlobalProperty, value);
        }
    }
}
