using System.Windows.Input;
using WelsaLin.Com.QUAVITO.Mvvm;
using WelsaLin.Com.QUAVITO.Strings;
using Xamarin.Forms;

namespace WelsaLin.Com.QUAVITO.ViewModels
{
    public class SettingsPageViewModel : BindableBase
    {
        /// <summary>
        /// Clearing the shown flags makes each tip appear again; home is rebuilt so its tips are
        /// drawn anew.
        /// </summary>
        public ICommand RestoreHiddenTipMessages => new Command<string>(async arg =>
        {
            TipMessage.Restore();

            await Application.Current.MainPage.DisplayAlert(App.Name, AppStrings.DoneIt, AppStrings.OK);
            App.Instance.GoHomeWithClearedNavigation();
        });
    }
}
