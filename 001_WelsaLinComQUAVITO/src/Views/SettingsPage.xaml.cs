/*
 * Settings screen that loads stored app settings into its switches, picker and name entries, and
 * writes each switch back to settings as soon as it changes. Saving names runs through a chain of
 * cases. A name that was blank can be filled in once, but a stored name is not replaced. A
 * nickname already registered in the cloud must first be claimed through TryConsolidate, which
 * checks an email the user types. The field sec_count is shared: text edits reset it and the
 * hidden button counts its taps.
 */
using WelsaLin.Com.QUAVITO.CloudData;
using WelsaLin.Com.QUAVITO.Data;
using WelsaLin.Com.QUAVITO.Extensions;
using WelsaLin.Com.QUAVITO.Models;
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelsaLin.Com.QUAVITO.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        /// <summary>
        /// True from construction until the first non -1 SelectedIndexChanged, so the programmatic
        /// initial selection neither stores a value nor shows the theme alert.
        /// </summary>
        private bool isStartupSetting;
        /// <summary>
        /// Set only from the constructor argument; when true, a nickname-only save skips its
        /// confirmation dialog.
        /// </summary>
        private bool hasShownWarning;

        public SettingsPage(bool shownWarning = false)
        {
            InitializeComponent();

            // A stored index of -1 leaves the picker as it is, so no event would clear the flag.
            isStartupSetting = Settings.AppSettings.AppColorSchemeIndex != -1;
            hasShownWarning = shownWarning;
            // Runs after the flag is set because this assignment can raise SelectedIndexChanged,
            // which reads the flag.
            AppColorThemePicker.SelectedIndex = Settings.AppSettings.AppColorSchemeIndex;
        }

        /// <summary>
        /// Reloads every control from settings each time the page is shown. Setting IsToggled can
        /// raise the Toggled handlers, which then write back the value just read.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            NickName.Text = Settings.AppSettings.NickName;
            FullName.Text = Settings.AppSettings.FullName;
            App.CurrentPageName = nameof(SettingsPage);

            IsFUllNameEnabledToggle.IsToggled = Settings.AppSettings.UseFullNameInsteadOfNickname;

            IsNotificationEnabledToggle.IsToggled = Settings.AppSettings.IsPushNotificationEnabled;
            IsNetworkEnabledToggle.IsToggled = Settings.AppSettings.IsNetworkEnabledSetting;
            IsStartupStatusCheckEnabledToggle.IsToggled = Settings.AppSettings.IsStartupStatusCheckEnabled;
            IsCheckUpdateEnabledToggle.IsToggled = Settings.AppSettings.IsCheckUpdateEnabled;
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private void IsStartupStatusCheckEnabled_Toggled(object sender, ToggledEventArgs e)
        {
            Settings.AppSettings.IsStartupStatusCheckEnabled = e.Value;
        }

        /// <summary>
        /// Turning notifications on also subscribes through the platform service; turning them off
        /// only stores the flag.
        /// </summary>
        private async void IsNotificationEnabledSetting_Toggled(object sender, ToggledEventArgs e)
        {
            Settings.AppSettings.IsPushNotificationEnabled = e.Value;

            if (e.Value)
            {
                await DependencyService.Get<Contract.ILocalNotification>().SubscribeNotifications();
            }
        }

        private void IsNetworkEnabledSetting_Toggled(object sender, ToggledEventArgs e)
        {
            Settings.AppSettings.IsNetworkEnabledSetting = e.Value;
        }

        /// <summary>
        /// Index -1 is ignored and leaves the flag untouched. The first real selection after
        /// construction only reassigns the same index. Later selections store the index and show a
        /// notice. The flag is cleared on every path except -1.
        /// </summary>
        private async void AppColorSchemeIndex_SelectedIndexChanged(object sender, EventArgs e)
        {
            var selectedIndex = ((Picker)sender).SelectedIndex;

            if (selectedIndex == -1)
            {
                return;
            }

            if (isStartupSetting)
            {
                AppColorThemePicker.SelectedIndex = selectedIndex;
            }
            else
            {
                Settings.AppSettings.AppColorSchemeIndex = selectedIndex;
                await DisplayAlert(App.Name, "Our design team is working on appropriate themes and this feature will be available with updates in near the future.", Strings.AppStrings.OK);
            }
            
            isStartupSetting = false;
        }

        private bool IsNickNameExists(string nickName)
        {
            PropItemDatabase.Instance.IsNickNameExistsAsync(nickName);
            return true;
        }

        /// <summary>
        /// Save is shown when either name differs from the stored one after trimming and ignoring
        /// case, or when the validation code is longer than 32 characters. Example: stored "Alex"
        /// and typed " alex " count as equal, so Save stays hidden. Any edit also resets the
        /// hidden-button tap count.
        /// </summary>
        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            var nick_name = NickName.Text?.Trim()?.ToLower();
            var full_name = FullName.Text?.Trim()?.ToLower();
            var valcode = ValidationCode.Text?.Trim()?.ToLower();

            bool enableSave = (Settings.AppSettings.NickName?.ToLower() != nick_name || Settings.AppSettings.FullName?.ToLower() != full_name) || valcode?.Length > 32;
            SaveButton.IsVisible = enableSave;
            sec_count = 0;
        }

        /// <summary>
        /// Branches are tried in order. Unchanged names with a long code store only the code.
        /// Unchanged names alone hide Save. If both names are blank in settings and both are
        /// entered, both are set. Otherwise a blank nickname alone is set, then a blank full name
        /// alone. Anything else is refused. These checks compare the raw entry text exactly,
        /// without trimming or case folding.
        /// </summary>
        private async void SaveButton_Clicked(object sender, EventArgs e)
        {
            var nickName = NickName.Text?.Trim();
            var fullName = FullName.Text?.Trim();
            var valCode = ValidationCode.Text?.Trim()?.ToLower();
            var valCodeExists = valCode?.Length > 32;

            // A letter followed by 4 to 11 letters or digits, so 5 to 12 characters in total:
            // "a1234" matches, "1abcd" and "abcd" do not.
            string pattern = @"^[a-zA-Z][a-zA-Z0-9]{4,11}$";

            if (NickName.Text == Settings.AppSettings.NickName && FullName.Text == Settings.AppSettings.FullName && valCodeExists)
            {
                Settings.AppSettings.ValidationCode = valCode;
            }
            else if (NickName.Text == Settings.AppSettings.NickName && FullName.Text == Settings.AppSettings.FullName)
            {
                SaveButton.IsVisible = false;
                return;
            }
            else if (!nickName.IsBlank() && Settings.AppSettings.NickName.IsBlank() && !fullName.IsBlank() && Settings.AppSettings.FullName.IsBlank())
            {
                (string emailHash, int dataFlags) = await CloudLexiconManager.DefaultManager.IsNickNameExistsAsync(nickName);

                // A non-empty hash means the nickname is already registered. Saving continues only
                // if TryConsolidate confirms the user owns it.
                if (!string.IsNullOrEmpty(emailHash))
                {
                    if (!await TryConsolidate(nickName, emailHash, dataFlags))
                    {
                        return;
                    }
                }

                // The pattern is checked after the ownership check, so a registered name goes to
                // the email prompt before its format is tested.
                Regex regex = new Regex(pattern);

                if (!regex.IsMatch(nickName))
                {
                    await DisplayAlert(App.Name, Strings.AppStrings.PatterMatchFail, Strings.AppStrings.OK);
                    return;
                }

                if (!await DisplayAlert(App.Name, Strings.AppStrings.SettingNickNameFullNameWarning, Strings.AppStrings.OK, Strings.AppStrings.Cancel))
                {
                    return;
                }

                // Both names are written only after the user confirms the warning. A long
                // validation code is stored with them.
                Settings.AppSettings.NickName = nickName;
                Settings.AppSettings.FullName = fullName;

                if (valCodeExists)
                {
                    Settings.AppSettings.ValidationCode = valCode;
                }
            }
            else if (!nickName.IsBlank() && Settings.AppSettings.NickName.IsBlank())
            {
                (string emailHash, int dataFlags) = await CloudLexiconManager.DefaultManager.IsNickNameExistsAsync(nickName);

                if (!string.IsNullOrEmpty(emailHash))
                {
                    if (!await TryConsolidate(nickName, emailHash, dataFlags))
                    {
                        return;
                    }
                }

                Regex regex = new Regex(pattern);

                if (!regex.IsMatch(nickName))
                {
                    await DisplayAlert(App.Name, Strings.AppStrings.PatterMatchFail, Strings.AppStrings.OK);
                    return;
                }

                // The confirmation is skipped when the page was opened with shownWarning set.
                if (!hasShownWarning)
                {
                    if (!await DisplayAlert(App.Name, Strings.AppStrings.SettingNickNameWarning, Strings.AppStrings.OK, Strings.AppStrings.Cancel))
                    {
                        return;
                    }
                }

                // Uses the stored email, which TryConsolidate may just have replaced. If the
                // member already has a nickname, that one overrides the typed name and the user is
                // told. If there is no member, the name is only saved locally.
                var member = await CloudLexiconManager.DefaultManager.GetMemberByEmailAsync(Settings.AppSettings.UserIdEmail);

                if (member != null)
                {
                    if (string.IsNullOrEmpty(member.NickName))
                    {
                        member.NickName = nickName;
                        await CloudLexiconManager.DefaultManager.SaveMemberAsync(member);
                    }
                    else
                    {
                        nickName = member.NickName;
                        await DisplayAlert(App.Name, string.Format(Strings.AppStrings.NickNameChangedToPrevious, member.NickName), Strings.AppStrings.OK);
                    }
                }

                Settings.AppSettings.NickName = nickName;
            }
            else if (!fullName.IsBlank() && Settings.AppSettings.FullName.IsBlank())
            {
                if (!await DisplayAlert(App.Name, Strings.AppStrings.SettingFullNameWarning, Strings.AppStrings.OK, Strings.AppStrings.Cancel))
                {
                    return;
                }

                Settings.AppSettings.FullName = fullName;
            }
            else
            {
                // Names already stored are not changed; the entries are reset to the stored
                // values.
                await DisplayAlert(App.Name, Strings.AppStrings.SettingMayNotChange, Strings.AppStrings.OK);
                NickName.Text = Settings.AppSettings.NickName;
                FullName.Text = Settings.AppSettings.FullName;
                SaveButton.IsVisible = false;
                return;
            }

            SaveButton.IsVisible = false;

            // Answering "go back" pops the main page's navigation stack; "stay here" leaves the
            // page open.
            if (await Application.Current.MainPage.DisplayAlert(App.Name, Strings.AppStrings.SettingInfoSaved, Strings.AppStrings.GoBack, Strings.AppStrings.StayHere))
            {
                await Application.Current.MainPage.Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Returns true only when the hash of the typed email equals emailHash. It proceeds to the
        /// prompt only on UWP with bit value 4 clear, or on other platforms with it set. Otherwise
        /// the name is reported as taken. Example: dataFlags 5 has the bit set, so Android proceeds
        /// and UWP stops.
        /// </summary>
        private async Task<bool> TryConsolidate(string nickName, string emailHash, int dataFlags)
        {
            bool hasPlatformFlag = (dataFlags & 4) != 0;

            if ((Device.RuntimePlatform == Device.UWP && hasPlatformFlag) || (Device.RuntimePlatform != Device.UWP && !hasPlatformFlag))
            {
                await DisplayAlert(App.Name, string.Format(Strings.AppStrings.NickNameTaken, nickName), Strings.AppStrings.OK);
                return false;
            }

            // DateTime.MinValue means no failure is recorded. If more than two days have passed
            // since the last failure, the count and timestamp start over.
            if (Settings.AppSettings.LastNickNameConsolidateAttemped > DateTime.MinValue && DateTime.UtcNow - Settings.AppSettings.LastNickNameConsolidateAttemped > TimeSpan.FromDays(2))
            {
                Settings.AppSettings.NickNameConsolidateAttemptCount = 0;
                Settings.AppSettings.LastNickNameConsolidateAttemped = DateTime.MinValue;
            }

            // Three recorded failures inside that window block further attempts until it expires.
            if (Settings.AppSettings.NickNameConsolidateAttemptCount >= 3)
            {
                await DisplayAlert(App.Name, Strings.AppStrings.NickNameEmailMatchFailed, Strings.AppStrings.OK);
                return false;
            }

            await TextInput.GetAsync(string.Format(Strings.AppStrings.NickNameTypeAssociatedEmail, nickName), false, false, false, 
                string.Format(Strings.AppStrings.NickNameTaken, nickName) + "\n\n" + string.Format(Strings.AppStrings.NickNameTakenBut, nickName));

            // The prompt's answer is read from App.Instance.PopUpInputText after GetAsync
            // completes.
            var emailFromUser = App.Instance.PopUpInputText?.ToLower()?.Trim();

            // An empty answer (for example a cancel) returns false without counting as a failed
            // attempt.
            if (string.IsNullOrEmpty(emailFromUser))
            {
                return false;
            }

            // The trimmed, lower-cased email is hashed with the MD5Hash extension and compared
            // exactly. A match clears the failure counters and adopts the email as the user's id
            // email.
            if (emailFromUser.Trim().ToLower().MD5Hash() == emailHash)
            {
                Settings.AppSettings.NickNameConsolidateAttemptCount = 0;
                Settings.AppSettings.LastNickNameConsolidateAttemped = DateTime.MinValue;
                Settings.AppSettings.UserIdEmail = emailFromUser;
                
                await DisplayAlert(App.Name, string.Format(Strings.AppStrings.NickNameEmailMatched, nickName), Strings.AppStrings.OK);
                return true;
            }

            // A mismatch adds one failure and stamps the time, which starts the two-day window.
            Settings.AppSettings.NickNameConsolidateAttemptCount++;
            Settings.AppSettings.LastNickNameConsolidateAttemped = DateTime.UtcNow;

            await DisplayAlert(App.Name, Strings.AppStrings.NickNameEmailMatchFailed, Strings.AppStrings.OK);

            return false;
        }

        /// <summary>
        /// Counts hidden-button taps since the last text edit or successful action.
        /// </summary>
        int sec_count = 0;
        /// <summary>
        /// Converts the validation code's bytes (Encoding.Default) to hex and compares them with
        /// fixed values. The tap count is checked before it is incremented, so "== 8" matches on
        /// the ninth tap and "== 2" on the third. The first value enables admin mode, the second
        /// opens a login page chosen by platform, and the third disables admin mode at any count.
        /// </summary>
        private async void EasterEggButton_Clicked(object sender, EventArgs e)
        {
            bool alrt = false;
            string val_code = ValidationCode.Text?.Trim()?.ToLower();
            val_code = val_code ?? string.Empty;

            if ((sec_count == 8) && BitConverter.ToString(Encoding.Default.GetBytes(val_code)).Replace("-", "") == "6E6167616C636869")
            {
                alrt = true;
                QUAVITO.Settings.AppSettings.IsAdminModeEnabled = true;
            }
            else if ((sec_count == 2) && (BitConverter.ToString(Encoding.Default.GetBytes(val_code)).Replace("-", "") == "6C6F67696E"))
            {
                alrt = true;

                if (Device.RuntimePlatform == Device.UWP)
                {
                    await Navigation.PushAsync(new LoginMSmailPage());
                }
                else
                {
                    await Navigation.PushAsync(new LoginGmailPage());
                }

                // The login path resets the count and returns before the shared confirmation
                // below.
                sec_count = 0;
                return;
            }
            else if (BitConverter.ToString(Encoding.Default.GetBytes(val_code)).Replace("-", "") == "7265736574")
            {
                QUAVITO.Settings.AppSettings.IsAdminModeEnabled = false;
                alrt = true;
            }

            // Incremented on every tap; a successful action resets it to zero just after.
            sec_count++;

            if (alrt)
            {
                // Clears the code so the next taps cannot repeat the action without retyping it.
                ValidationCode.Text = string.Empty;
                sec_count = 0;

                alrt = await Application.Current.MainPage.DisplayAlert(App.Name, Strings.AppStrings.DoneIt, Strings.AppStrings.GoBack, Strings.AppStrings.StayHere);

                if (alrt)
                {
                    await Application.Current.MainPage.Navigation.PopAsync();
                }
            }
        }

        private void IsFullNameUseEnabled_Toggled(object sender, ToggledEventArgs e)
        {
            Settings.AppSettings.UseFullNameInsteadOfNickname = e.Value;
        }

        private void ToolbarHome_Clicked(object sender, EventArgs e)
        {
            App.Instance.GoHomeWithClearedNavigation("");
        }

        private void IsCheckUpdateEnabled_Toggled(object sender, ToggledEventArgs e)
        {
            Settings.AppSettings.IsCheckUpdateEnabled = e.Value;
        }

        private void Grid_SizeChanged(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (!(sender is Grid grid))
                {
                    return;
                }

                var gridWidth = grid.Width;
            });
        }

        /// <summary>
        /// Double-tapping the notification label shows the push registration id. The nickname label
        /// is copied to the clipboard and the user email is shown. Any other label is copied and
        /// the debug text is cleared.
        /// </summary>
        private async void PushNotifInfo_DoubleTapped(object sender, EventArgs e)
        {
            if (!(sender is Label lbl))
            {
                return;
            }

            // FindByName returns the named element from the page's XAML, and the comparison is by
            // reference.
            if (lbl == FindByName("NotifEnableLabel"))
            {
                DebugInfoLabel.Text = Settings.AppSettings.PushNotificationRegId;
            }
            else if (lbl == FindByName("NickNameLabel"))
            {
                await Xamarin.Essentials.Clipboard.SetTextAsync(lbl.Text);
                DebugInfoLabel.Text = Settings.AppSettings.UserIdEmail;
            }
            else
            {
                await Xamarin.Essentials.Clipboard.SetTextAsync(lbl.Text);
                DebugInfoLabel.Text = string.Empty;
            }
        }
    }
}
