using Newtonsoft.Json;
using WelsaLin.Com.Popup;
using WelsaLin.Com.QUAVITO.TemplateSelectors;
using WelsaLin.Com.QUAVITO.ViewModels;
using Plugin.Share;
using Plugin.Share.Abstractions;
using Plugin.LatestVersion;
using Plugin.SimpleAudioPlayer;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace WelsaLin.Com.QUAVITO.Views
{
    public partial class MainPage
    {
    }
}
