using Xamarin.Forms;

namespace WelsaLin.Com.Q2A.CustomControls
{
    /// <summary>
    /// Entry drawn without a border where the platform renders one; otherwise a plain Entry.
    /// </summary>
    public class BorderlessEntry : Entry
    {
    }
}
