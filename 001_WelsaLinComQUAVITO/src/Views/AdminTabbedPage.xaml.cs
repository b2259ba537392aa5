/*
 * Provides an admin screen with a members tab, which lists, selects, deletes and refreshes the
 * cloud members, and an upload tab, which reads lexicon rows and submits them. Both tabs work
 * through CloudLexiconManager.DefaultManager. ShowMembers rebuilds memberList, the list that the
 * select-all checkbox and the Delete/Refresh buttons act on. The upload path stores rows in
 * uploadItems when Upload is clicked, and Submit later turns those same rows into PropItems. The
 * toolbar handlers only push other pages.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;

using WelsaLin.Com.QUAVITO.Contract;
using WelsaLin.Com.QUAVITO.CloudData;
using WelsaLin.Com.QUAVITO.Extensions;
using WelsaLin.Com.QUAVITO.Models;
using WelsaLin.Com.QUAVITO.Settings;
using WelsaLin.Com.QUAVITO.Utilities;
using WelsaLin.Com.QUAVITO.ViewModels;

using System.Collections.Generic;

using System.IO;
using WelsaLin.Com.QUAVITO.Strings;

namespace WelsaLin.Com.QUAVITO.Views
{
    public partial class AdminTabbedPage : TabbedPage
    {
        /// <summary>
        /// Static, so one select-all state is shared by every instance of this page and survives
        /// leaving and reopening it.
        /// </summary>
        private static CheckBoxSelection checkBoxSelection = new CheckBoxSelection();
        /// <summary>
        /// Reads the checkbox image once, when the page is created; CheckBox_Tapped later sets
        /// CheckBoxImage.Source directly rather than this property.
        /// </summary>
        public string CheckBoxImageSource { get; set; } = checkBoxSelection.ItemSelectionImage;

        private async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing SelectedItem removes the highlight, so tapping the same row again still
            // raises ItemTapped and toggles it again.
            if ((sender as ListView).SelectedItem == null) return;
            (sender as ListView).SelectedItem = null;

            MemberViewModel memberItem = e.Item as MemberViewModel;
            // Tapping a row toggles that row's selection instead of setting it, so a second tap
            // deselects it.
            memberItem.IsSelected = !memberItem.IsSelected;
        }

        private void CheckBox_Tapped(object sender, EventArgs e)
        {
            // Flips the shared flag and then forces every row in memberList to match it, so
            // individual row choices are overwritten each time.
            checkBoxSelection.IsSelected = !checkBoxSelection.IsSelected;
            CheckBoxImage.Source = checkBoxSelection.ItemSelectionImage;

            foreach (var item in memberList)
            {
                item.IsSelected = checkBoxSelection.IsSelected;
            }
        }

        /// <summary>
        /// "Delete" deletes the selected members; "Refresh" takes each selected member's nickname
        /// from its entries again. The list is reloaded afterwards.
        /// </summary>
        private async void MembersListButton_Clicked(object sender, EventArgs e)
        {
            // Selected members are gathered first, so the cloud calls below work on a fixed set.
            List<Member> members = new List<Member>();
            foreach (var item in memberList)
            {
                if (item.IsSelected) members.Add(item.MemberObject);
            }

            foreach (var member in members)
            {
                // Anything other than "Delete" as CommandParameter takes the refresh path.
                if ((string)((Button)sender).CommandParameter == "Delete")
                {
                    await CloudLexiconManager.DefaultManager.DeleteMemberAsync(member);
                }
                else
                {
                    var nickName = await CloudLexiconManager.DefaultManager.GetNickNameByEmailAsync(member.Email, false);
                    // Saves only when the lookup returns a non-empty nickname that differs from
                    // the stored one, so a failed or blank lookup never clears an existing
                    // nickname.
                    if (!string.IsNullOrEmpty(nickName) && nickName != member.NickName)
                    {
                        member.NickName = nickName;
                        await CloudLexiconManager.DefaultManager.SaveMemberAsync(member);
                    }
                }
            }

            // Reloading replaces memberList with new view models, so every row comes back
            // unselected.
            await ShowMembers(null, true);
        }

        public AdminTabbedPage()
        {
            this.InitializeComponent();
            // Row taps are wired here, after InitializeComponent has created MembersList.
            MembersList.ItemTapped += ListView_ItemTapped;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            App.CurrentPageName = "AdminTabbedPage";
        }

        private async void ToolbarTeamwork_Clicked(object sender, EventArgs e)
        {
            await this.Navigation.PushAsync(new ContributionPage(null));
        }

        private async void ToolbarHome_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MainPage("home"));
        }

        private async void ToolbarDictionary_Clicked(object sender, EventArgs e)
        {
            var sourceWords = await CloudLexiconManager.DefaultManager.GetLocalSyncLexiconAsync();
            // Only rows whose ProposalType is "lexicon" are stored in the static DictionaryWords,
            // and this happens before DictionaryPage is pushed.
            DictPageViewModel.DictionaryWords = sourceWords.Where(x => x.ProposalType == "lexicon").ToList();
            await Navigation.PushAsync(new DictionaryPage(false));
        }

        private async void ToolbarSettings_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SettingsPage(false));
        }

        private async void ToolbarHelpAbout_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new HelpAboutTabbedPage());

        }

        private async void TabbedPage_Appearing(object sender, EventArgs e)
        {
            var title = (sender as ContentPage).Title;
            // Child tabs are matched by their exact Title text; "Manage Members" reloads from the
            // cloud every time that tab appears, and "Manage Lexicon" does nothing.
            if ("Manage Lexicon" == title)
            {

            }
            else if ("Manage Members" == title)
            {
                await ShowMembers(null, true);
            }
        }

        private async void ContextMenu_Clicked(object sender, EventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem == null)
                return;

            // The menu item's CommandParameter must be the row's MemberViewModel; anything else
            // leaves member null and the click is ignored.
            var member = (menuItem.CommandParameter as MemberViewModel)?.MemberObject;
            if (member == null)
                return;

            var menuText = menuItem.Text;

            var messagePropItem = new PropItem()
            {
                ProposalTitle = "Message",
                ProposalEntry = "Message",
                ProposalType = "message",
                MemberId = member.Email.MD5Hash()
            };

            if (menuText == "message")
            {
                await this.Navigation.PushAsync(new ContributionPage(null)
                {
                    BindingContext = messagePropItem
                });
            }
            else if (menuText == "delete")
            {
                // "delete" goes through ShowMembers, which deletes this one member and then
                // reloads the list.
                await ShowMembers(member, true);
            }
        }

        List<MemberViewModel> memberList = new List<MemberViewModel>();

        async Task ShowMembers(Member member = null, bool showActivityIndicator = true)
        {
            // The list stays hidden until it has been rebuilt, and it also stays hidden when no
            // members come back.
            MembersList.IsVisible = false;

            // The scope wraps the whole load, so the busy indicator is released on every exit,
            // including the early return for an empty table.
            using (var s = new ActivityIndicatorScope(BusyIndicator, showActivityIndicator))
            {
                if (member != null)
                {
                    MembersLabel.Text = "Please wait while updating members list ...";
                    await CloudLexiconManager.DefaultManager.DeleteMemberAsync(member);
                }
                else
                {
                    if (showActivityIndicator) MembersLabel.Text = "Please wait while checking for members list ...";
                }

                var members = await CloudLexiconManager.DefaultManager.GetMembersTableAsync(false);

                // memberList is replaced before the empty check, so with no members the checkbox
                // and list buttons act on an empty list.
                memberList = new List<MemberViewModel>();

                await Task.Delay(1000);

                if (members.Count == 0)
                {
                    MembersLabel.Text = "There are no members list.";
                    return;
                }

                // Newest first by SortingDateTime.
                foreach (var m in members.OrderByDescending(x => x.SortingDateTime))
                {
                    // Members without a nickname are looked up one at a time and saved back only
                    // when a non-empty nickname is found, so a load can make one cloud call per
                    // such member.
                    if (string.IsNullOrEmpty(m.NickName))
                    {
                        var nickName = await CloudLexiconManager.DefaultManager.GetNickNameByEmailAsync(m.Email, false);
                        if (!string.IsNullOrEmpty(nickName))
                        {
                            m.NickName = nickName;
                            await CloudLexiconManager.DefaultManager.SaveMemberAsync(m);
                        }
                    }

                    memberList.Add(new MemberViewModel()
                    {
                        MemberObject = m,
                        SortingDateTime = m.SortingDateTime,
                        FirstName = m.FirstName,
                        LastName = m.LastName,
                        NickName = m.NickName,
                        Email = m.Email,
                        AppVersion = m.AppVersion,
                        DeviceInfo = m.DeviceInfo,
                    });
                }

                MembersLabel.Text = $"List of Members [{members.Count} persons]";

                MembersList.ItemsSource = memberList;
                MembersList.IsVisible = true;
            }
        }

        private async void UploadButton_Clicked(object sender, EventArgs e)
        {
            // Reading rows goes through the ILexiconUpload dependency service and is offered only
            // on UWP.
            if (DeviceInfo.Platform == DevicePlatform.UWP)
            {
                // select an Excel File to upload
                uploadItems = await DependencyService.Get<ILexiconUpload>().GetLexiconList();

                UploadList.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<LexiconItem>(uploadItems);
                if (uploadItems.Count == 0)
                {
                    UploadLabel.Text = "No entries were found.";
                }
                else if (uploadItems.Count == 1)
                {
                    UploadLabel.Text = "There is one entry.";
                }
                else
                {
                    UploadLabel.Text = $"There are {uploadItems.Count} entries.";
                }
            }
            else
            {
                UploadLabel.Text = "This feature is available only on UWP.";
            }

            // On other platforms uploadItems is never set, so the lifted comparison with null is
            // false and Submit stays hidden.
            SubmitButton.IsVisible = (uploadItems?.Count > 0);
        }

        List<LexiconItem> uploadItems;

        private async void SubmitButton_Clicked(object sender, EventArgs e)
        {
            await SubmitUploadedItems(uploadItems);
        }

        private async Task<int> SubmitUploadedItems(List<LexiconItem> uploadedItems)
        {
            // The list is hidden while submitting so its rows can't be changed mid-send.
            UploadList.IsVisible = false;

            int submittedCount = 0;
            var submitItems = new List<PropItem>();
            // A single timestamp is taken, so every item in the batch carries the same UpdatedAt.
            var submitTimestamp = DateTimeOffset.UtcNow;

            string emailHash = AppSettings.UserIdEmail.MD5Hash();

            for (int i = 0; i < uploadedItems.Count; i++)
            {
                // For example, EnglishWord "water" with LexiconInfo "noun" gives "water (noun)",
                // and blank info gives "water".
                string entryText = uploadedItems[i].LexiconInfo.IsBlank() ? uploadedItems[i].EnglishWord : uploadedItems[i].EnglishWord + " (" + uploadedItems[i].LexiconInfo + ")";
                var prop = new PropItem()
                {
                    EntryGuid = Guid.NewGuid().ToString(),
                    ProposalType = "lexicon",
                    ProposalTitle = uploadedItems[i].EnglishWord,
                    ProposalEntry = entryText,
                    ProposedSolution = uploadedItems[i].OromoWord,
                    MemberId = uploadedItems[i].Category,
                    ProposalRemarks = uploadedItems[i].Remarks,
                    Email = emailHash,
                    UpdatedAt = submitTimestamp,
                    DataFlags = 0,
                };
                submitItems.Add(prop);
            }

            using (var s = new ActivityIndicatorScope(UploadBusyIndicator, true))
            {

                // Returns how many items were submitted, and that number drives the alert and the
                // Submit button below.
                submittedCount = await CloudLexiconManager.DefaultManager.SubmitLexiconItemsAsync(submitItems, false, true, "ReviewerOne");

                // Exactly one submitted item gets the singular message; zero or more than one use
                // the formatted plural message.
                if(submittedCount == 1)
                {
                    await Application.Current.MainPage.DisplayAlert(App.Name, AppStrings.Submited1Item, AppStrings.OK);
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(App.Name, string.Format(AppStrings.SubmitedNItems, submittedCount), AppStrings.OK);
                }
            }

            // The upload list is shown again whatever the count, including zero. Submit stays
            // only when nothing was sent, so rows already sent are not sent twice.
            UploadList.IsVisible = true;
            SubmitButton.IsVisible = submittedCount == 0;
            return submittedCount;


        }
    }
}
