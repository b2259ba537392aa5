// Stand-in for the popup library's PopupPage: a ContentPage shown as a modal page of the current
// app by PopupNavigation, with the library's appearing-animation and background-tap hooks.
using System.Linq;
using System.Threading.Tasks;
using WelsaLin.Com.Popup.Animations;
using Xamarin.Forms;

namespace WelsaLin.Com.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public ScaleAnimation Animation { get; set; }

        public bool IsAnimationEnabled { get; set; } = true;

        /// <summary>Runs before the popup is shown.</summary>
        protected internal virtual void OnAppearingAnimationBegin()
        {
        }

        /// <summary>Runs once the popup is shown.</summary>
        protected internal virtual Task OnAppearingAnimationEndAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>True closes the popup when the area around it is tapped.</summary>
        protected virtual bool OnBackgroundClicked()
        {
            return true;
        }

        /// <summary>A tap on the area around the popup.</summary>
        public async void SendBackgroundClick()
        {
            var navigation = Application.Current.MainPage.Navigation;
            if (OnBackgroundClicked() && navigation.ModalStack.LastOrDefault() == this)
                await navigation.PopModalAsync(true);
        }
    }
}
