// Stand-in for the popup library's ScaleAnimation: it holds the settings a page's XAML gives;
// the stand-in shows popups without moving or scaling them.
using Xamarin.Forms;

namespace WelsaLin.Com.Popup.Animations
{
    public enum MoveAnimationOptions
    {
        Center,
        Left,
        Right,
        Top,
        Bottom
    }

    public class ScaleAnimation
    {
        public uint DurationIn { get; set; }
        public Easing EasingIn { get; set; }
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; }
        public double ScaleOut { get; set; }
    }
}
