/*
 * Backs the settings page with two interface flags and a command that brings hidden tip messages
 * back.
 */
using System;
using System.Windows.Input;
using WelsaLin.Com.QUAVITO.Mvvm;
using WelsaLin.Com.Q2A.Settings;
using WelsaLin.Com.Q2A.Strings;
using Xamarin.Forms;

namespace WelsaLin.Com.Q2A.ViewModels
{
    public class SettingsPageViewModel : BindableBase
    {
        /// <summary>
        /// Both flags are read from settings once, when the view model is created.
        /// </summary>
        private bool _isOromoUserInterface = AppSettings.IsOromoUserInterface;
        /// <summary>
        /// The interface switch is enabled when the app name is Q2S or when the coupon flag is
        /// already set.
        /// </summary>
        private bool _isUserInterfaceEnabled = (App.Name == "Q2S") || AppSettings.IsEngUiCouponEnabled;

        public SettingsPageViewModel()
        {
        }

        public bool IsOromoUserInterface
        {
            get => _isOromoUserInterface;
            set => Set(ref _isOromoUserInterface, value);
        }

        public bool IsUserInterfaceEnabled
        {
            get => _isUserInterfaceEnabled;
            set => Set(ref _isUserInterfaceEnabled, value);
        }

        /// <summary>
        /// Clears all three tip-shown flags so the tips can appear again. It waits for the alert to
        /// close, then restarts home navigation.
        /// </summary>
        public ICommand RestoreHiddenTipMessages => new Command<string>(async arg =>
        {
            AppSettings.IsAddNewDocTipMessageShown = false;
            AppSettings.IsDefaultDocTipMessageShown = false;
            AppSettings.IsRenameDocTipMessageShown = false;

            await Application.Current.MainPage.DisplayAlert(App.Name, AppStrings.DoneIt, AppStrings.OK);
            App.Instance.RestartHomeNavigation(false);
        });
    }
}
