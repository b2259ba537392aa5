/*
 * Backs a settings page that keeps a user-interface flag, the editor font-size choice and an
 * unlock code in AppSettings. The interface flag is copied into a snapshot at construction and
 * into before/after fields on appearing. The toggle then updates it, and the two fields are
 * compared when the page disappears. There the user either confirms a restart of home navigation
 * or the old value is written back. Font size and the code are stored by their own handlers, and
 * the panel's orientation follows the grid width.
 */
using WelsaLin.Com.Q2A.Extensions;
using WelsaLin.Com.Q2A.Settings;
using WelsaLin.Com.Q2A.Utilities;
using System;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelsaLin.Com.Q2A.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        /// <summary>
        /// True until the picker's first real selection change, which is replaced by the stored
        /// index instead of being saved.
        /// </summary>
        private bool isStartupSetting = true;
        private bool userInterfaceBefore;
        private bool userInterfaceAfter;
        public SettingsPage()
        {
            InitializeComponent();
            Title = Strings.AppStrings.Settings;

            // The toggle writes AppSettings at once, so this copy, taken before any toggle, is the
            // value the page falls back to.
            App.IsOromoUiBeforeSetting = AppSettings.IsOromoUserInterface;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Both fields start equal, so leaving without toggling shows no prompt.
            userInterfaceAfter = userInterfaceBefore = App.IsOromoUiBeforeSetting;
            this.FontSizePicker.SelectedIndex = AppSettings.EditorFontSizeIndex;
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();

            // Toggling on and then off leaves the fields equal again, so no prompt appears.
            if (userInterfaceBefore != userInterfaceAfter)
            {
                var yes = await DisplayAlert(App.Name, Strings.AppStrings.SwitchingUserInterface, Strings.AppStrings.OK, Strings.AppStrings.Cancel);
                if (yes)
                {
                    AppSettings.IsOromoUserInterface = userInterfaceAfter;

                    App.Instance.RestartHomeNavigation(true);
                }
                else
                {
                    // Cancelling writes the snapshot back, undoing the value the toggle already
                    // stored.
                    AppSettings.IsOromoUserInterface = userInterfaceBefore;
                    ViewModel.IsOromoUserInterface = userInterfaceBefore;
                }
            }
        }


        private async void UserInterface_Toggled(object sender, ToggledEventArgs e)
        {
            userInterfaceAfter = e.Value;
            AppSettings.IsOromoUserInterface = userInterfaceAfter;
        }

        private void GradientDirectionPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = sender as Picker;
            var selected = picker.SelectedIndex;
        }

        private void BorderWidthSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
        }

        private async void ToolbarHome_Clicked(object sender, EventArgs e)
        {
           await this.Navigation.PopAsync();
        }

        private void FontSizePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = sender as Picker;
            var selected = picker.SelectedIndex;
            // An index of -1 means no item is selected, and that case is ignored.
            if (selected == -1) return;

            if (isStartupSetting)
            {
                // Setting SelectedIndex helps to avoid setting auto UI change.
                this.FontSizePicker.SelectedIndex = AppSettings.EditorFontSizeIndex;
                isStartupSetting = false;
            }
            else
            {
                AppSettings.EditorFontSizeIndex = selected;
            }
        }

        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = ValidationCode.Text?.Trim()?.ToLower();

            // A null text gives a null length, and the lifted comparison is then false. The button
            // shows only from six trimmed characters up, so "abcde" hides it and "abcdef" shows
            // it.
            SettingSaveButton.IsVisible = (entry?.Length > 5);
        }
        private async void SettingSaveButton_Clicked(object sender, EventArgs e)
        {
            // Saving is blocked when App.Name is Q2S or when the coupon is already enabled.
            if (App.Name == "Q2S" || AppSettings.IsEngUiCouponEnabled)
            {
                await DisplayAlert(App.Name, Strings.AppStrings.NeedOnlyForEngUi, Strings.AppStrings.OK);
                return;
            }
            // The trimmed text is stored whether or not it matches below.
            AppSettings.ValidationCode = ValidationCode.Text?.Trim();
            // This is an exact, case-sensitive match against four fixed phrases, after trimming
            // only.
            if (AppSettings.ValidationCode == "Qarree fi Qeerroo" || AppSettings.ValidationCode == "Qarree & Qeerroo" || AppSettings.ValidationCode == "Haadhaa Siiqqee fi Abbaa Gadaa" || AppSettings.ValidationCode == "Haadhaa Siiqqee & Abbaa Gadaa")
            {
                AppSettings.IsEngUiCouponEnabled = true;

                await DisplayAlert(App.Name, Strings.AppStrings.EngUiEnabled, Strings.AppStrings.OK);
                await Application.Current.MainPage.Navigation.PopAsync();
            }
            else
            {
                await DisplayAlert(App.Name, Strings.AppStrings.PassCodeIncorrect, Strings.AppStrings.OK);
            }
        }

        private async void EasterEggButton()
        {
            var entry = ValidationCode.Text?.Trim()?.ToLower() ?? string.Empty;
            var chiggerinoHexCode = BitConverter.ToString(System.Text.Encoding.Default.GetBytes(entry)).Replace("-", "");
            // The counter must be exactly 8 on the call whose lowercased, trimmed text has this
            // hex form. Every other call, matching or not, adds one. The counter resets on any
            // platform, but the page is pushed only on UWP.
            if (sec_count == 8 && chiggerinoHexCode == "6E6167616C636869")
            {
                if (Device.RuntimePlatform == Device.UWP)
                    await this.Navigation.PushAsync(new LoginMSmailPage(this.BindingContext));
                sec_count = 0;
            }
            else
            {
                sec_count++;
            }
        }

        private int sec_count = 0;
        private void Grid_SizeChanged(object sender, EventArgs e)
        {
            // The layout change is queued to the main thread, and a sender that is not a Grid is
            // ignored. A width of 600 gives a horizontal panel, while 500 or less gives a vertical
            // one.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (!(sender is Grid grid)) { return; }

                if (grid.Width > 500)
                    this.UserInterfacePanel.Orientation = StackOrientation.Horizontal;
                else
                    this.UserInterfacePanel.Orientation = StackOrientation.Vertical;
            });
        }
    }
}
