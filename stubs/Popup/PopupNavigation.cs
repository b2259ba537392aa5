// Stand-in for the popup library's PopupNavigation: popups are pushed and popped as modal pages
// of the current application's main page.
using System.Linq;
using System.Threading.Tasks;
using WelsaLin.Com.Popup.Pages;
using Xamarin.Forms;

namespace WelsaLin.Com.Popup.Services
{
    public class PopupNavigation
    {
        public static PopupNavigation Instance { get; } = new PopupNavigation();

        static INavigation Navigation => Application.Current.MainPage.Navigation;

        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            page.OnAppearingAnimationBegin();
            await Navigation.PushModalAsync(page, animate);
            await page.OnAppearingAnimationEndAsync();
        }

        /// <summary>Closes every popup on top of the modal stack.</summary>
        public async Task PopAllAsync(bool animate = true)
        {
            while (Navigation.ModalStack.LastOrDefault() is PopupPage)
                await Navigation.PopModalAsync(animate);
        }
    }
}
