using WelsaLin.Com.QUAVITO.Constants;
using WelsaLin.Com.QUAVITO.CloudData;
using WelsaLin.Com.QUAVITO.Models;
using WelsaLin.Com.QUAVITO.Settings;
using WelsaLin.Com.QUAVITO.Strings;
using Plugin.Share;
using Plugin.Share.Abstractions;
using Plugin.Connectivity;
using Plugin.LatestVersion;
using Plugin.LatestVersion.Abstractions;
using Plugin.SimpleAudioPlayer;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using WelsaLin.Com.QUAVITO.Extensions;
using WelsaLin.Com.QUAVITO.Utilities;
using WelsaLin.Com.QUAVITO.ViewModels;
using WelsaLin.Com.QUAVITO.Contract;


namespace WelsaLin.Com.QUAVITO.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : TabbedPage
    {
        ToolbarItem adminToolBarItem;

        private ObservableCollection<CustomMenuMessageItem> CustomMenuMessageBinding { get; set; }
        private CustomMenuMessageItem MenuMessageItem { get; set; }

        public static Action EmulateBackPressed;

        private bool isPageStartup;
        private bool AcceptBack = false;
        private readonly int standardToolbarMenuCount = 8;
        static bool isToPromptSyncOnReturn;
        static bool isSimpleAudioPlayerLoaded;
        ISimpleAudioPlayer audioPlayer;

        private readonly Color adminPanelBackgroundColor = Color.Magenta;
        private readonly Color panelBackgroundColor = Color.DeepSkyBlue;

        private Dictionary<string, int> AuthorContrib { get; set; } = new Dictionary<string, int>();

        bool timedSyncIsQueued = false;

        public MainPage(string tab = "home")
        {
            InitializeComponent();

            isPageStartup = true;

            App.CurrentPageName = "MainPage";
            // "activity" opens the page on the second tab; any other value keeps the first tab.
            if( tab == "activity")
            {
                CurrentPage = Children[1];
            }
        }

        protected async override void OnAppearing()
        {
            await Task.Delay(50);

            App.IsPaused = false;
            App.CurrentPageName = "MainPage";
            App.Instance.WhereAt = $"MainPage; {AppStrings.PageTabTitleActivity}";

            // This refresh is throttled to once per 10 seconds. The watchdog loop below uses the
            // same shared timestamp, so the two never both refresh inside one 10-second window.
            if (DateTime.UtcNow.Subtract(Activity.LastSyncDbRefresh).TotalSeconds > 10)
            {
                Activity.LastSyncDbRefresh = DateTime.UtcNow;
                await CloudLexiconManager.DefaultManager.RefreshLocalSyncLexiconAsync();
            }

            if ( Device.RuntimePlatform == "UWP" && string.IsNullOrEmpty(AppSettings.NickName))
            {
                await this.DisplayDialogBox(String.Format( AppStrings.PromptNewUserName, Environment.UserName));
            }

            // The admin toolbar item is added only when online and admin mode is not already on.
            // Admin mode is then switched on for accounts flagged as admin, and their panel is
            // painted in the admin color.
            if (App.IsOnline && !AppSettings.IsAdminModeEnabled)
            {
                ToolbarItem toolbarItem = new ToolbarItem
                {
                    Icon = Device.RuntimePlatform == Device.Android ? "Admin" : "Admin.png",
                    Text = "admin",
                    Priority = 0,
                    Order = ToolbarItemOrder.Secondary
                };
                toolbarItem.Clicked += new EventHandler(AdminToolBarItem_Clicked);
                ToolbarItems.Add(toolbarItem);
                adminToolBarItem = toolbarItem;

                AppSettings.IsAdminModeEnabled = AppSettings.IsAdmin;

                if (AppSettings.IsAdmin)
                {
                    MenuMessageItem.PanelBackgroundColor = adminPanelBackgroundColor;
                    CustomMenuMessageBinding[0] = MenuMessageItem;
                }
            }

            ViewModel = (MainPageViewModel)BindingContext;

            if (ToolbarTeamwork != null)
            {
                ToolbarTeamwork.Icon = Device.RuntimePlatform == Device.UWP ? "QUAVITOTeams.png" : "QUAVITOTeams";
            }

            if (ToolbarAbout != null)
            {
                ToolbarAbout.Icon = Device.RuntimePlatform == Device.UWP ? "about.png" : "ic_about_dark";
            }

            if (ToolbarDictionary != null)
            {
                ToolbarDictionary.Icon = Device.RuntimePlatform == Device.UWP ? "WordBook.png" : "icon_speech";
            }

            if (ToolbarMessages != null)
            {
                ToolbarMessages.Icon = Device.RuntimePlatform == Device.UWP ? "Message.png" : "ic_empty_folder";
            }

            if (ToolbarCheckUpdate != null)
            {
                ToolbarCheckUpdate.Icon = Device.RuntimePlatform == Device.UWP ? "Refresh.png" : Device.RuntimePlatform == Device.iOS ? "refresh_ios.png" : "refresh.png";
            }

            if (ToolbarSettings != null)
            {
                ToolbarSettings.Icon = Device.RuntimePlatform == Device.UWP ? "Settings.png" : Device.RuntimePlatform == Device.iOS ? "settings_iphone.png" : "settings.png";
            }

            if (ToolbarShare != null)
            {
                ToolbarShare.Icon = Device.RuntimePlatform == Device.UWP ? "ShareTab.png" : Device.RuntimePlatform == Device.iOS ? "share_ios.png" : "share.png";
            }

            if (ToolbarExit != null)
            {
                ToolbarExit.Icon = Device.RuntimePlatform == Device.UWP ? "ExitTab.png" : "exit";
            }

            if (Device.RuntimePlatform == "UWP")
            {
                DictPageViewModel.DictionaryWords = (await CloudLexiconManager.DefaultManager.GetLocalSyncLexiconAsync()).Where(x => x.ProposalType == "lexicon").ToList();
            }

            // On Android, this refresh happens only when automatic sync is set to 0 and no sync
            // prompt is pending for the return.
            if (Device.RuntimePlatform == "UWP" || (Device.RuntimePlatform == "Android" && AppSettings.AutoSyncFrequency == 0 && !isToPromptSyncOnReturn))
            {
                DceResult dceResult = await CloudLexiconManager.DefaultManager.RefreshLocalSyncLexiconAsync();
            }

            // Resets the refresh flag, which keeps the watchdog loop below alive until something
            // sets it again.
            App.DataRefreshed = false;

            App.TipMessageIndex = 0;
            App.TipMessage = string.Empty;
            ViewModel.LandingPageMessage = string.Empty;

            Activity.Stack.Push(new ActivityInfo("MainPage", DateTime.UtcNow));

            // The watchdog keeps polling every 4 seconds until App.DataRefreshed turns true; it
            // was set false just above. Each pass only refreshes when 10 seconds have passed since
            // the last refresh, so refreshes come roughly every 12 seconds at most.
            Task watchDog = Task.Run(async () => 
            { 

                while (!App.DataRefreshed)
                {
                    if (DateTime.UtcNow.Subtract(Activity.LastSyncDbRefresh).TotalSeconds > 10)
                    {
                        Activity.LastSyncDbRefresh = DateTime.UtcNow;
                        await CloudLexiconManager.DefaultManager.RefreshLocalSyncLexiconAsync();
                    }

                    await Task.Delay(4000);
                } 
            });

            // Rebuilds the per-author contribution counts that the Contributors tab reads. The
            // do-while always runs once, even when offline, then repeats every 600 * 60 = 36000 ms
            // (36 seconds) for as long as App.IsOnline stays true.
            Task contributorStat = Task.Run(async () =>
            { 
                do
                {
                    List<PropItem> propItemList = await CloudLexiconManager.DefaultManager.GetLocalSyncDbItems();

                    // The dictionary is cleared and refilled in place on a worker thread, while
                    // TabbedPage_Appearing reads the same instance from the UI thread.
                    AuthorContrib.Clear();

                    foreach (PropItem propItem in propItemList)
                    {
                        // Only proposals count. Entries whose serial type starts with "negative",
                        // "comment" or "_" are left out of every author's total.
                        if( propItem.SerialProposalType.StartsWith("negative") || propItem.SerialProposalType.StartsWith("comment") || propItem.SerialProposalType.StartsWith("_"))
                        {
                            continue;
                        }

                        string authorName = propItem.Reply2User;
                        // Empty author names and any name starting with "anon" are merged into one
                        // bucket under the default username.
                        if (string.IsNullOrEmpty(authorName) || authorName.StartsWith("anon"))
                        {
                            authorName = CONSTANT.DEFAULT_USERNAME;
                        }

                        // First sighting of a name stores 1; each later sighting adds 1. For
                        // example, three proposals by one author give a count of 3.
                        if (AuthorContrib.ContainsKey(authorName))
                        {
                            AuthorContrib[authorName] = AuthorContrib[authorName] + 1;
                        }
                        else
                        {
                            AuthorContrib[authorName] = 1;
                        }
                    }

                    await Task.Delay(600 * 60);
                } while (App.IsOnline);
            });

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // The handler is detached only when the first toolbar item carries the "admin" text
            // and the admin item was created on this page instance.
            if (((MenuItem)ToolbarItems[0]).Text == "admin" && adminToolBarItem != null)
            {
                adminToolBarItem.Clicked -= AdminToolBarItem_Clicked;

            }

            // Stops this page receiving notification-key messages once it is off screen.
            MessagingCenter.Unsubscribe<Object>(this, CONSTANT.MessagingCenterNotificationKey);
            
        }

        /// <summary>
        /// With isPageLoad true, the panel is recolored directly in the bound collection. Otherwise
        /// StatusDisplay rebuilds the panel, which picks the non-admin color because admin mode is
        /// already off by then.
        /// </summary>
        void DemoteAdmin( bool isPageLoad = false )
        {
            if (((MenuItem)ToolbarItems[0]).Text == "admin")
            {
                ToolbarItems.RemoveAt(0);
            }

            // Clearing the validation code means admin mode has to be validated again before it
            // can be used.
            AppSettings.ValidationCode = string.Empty;
            AppSettings.IsAdminModeEnabled = false;
            

            if (isPageLoad)
            {
                MenuMessageItem.PanelBackgroundColor = panelBackgroundColor;
                CustomMenuMessageBinding[0] = MenuMessageItem;
            }
            else
            {
                StatusDisplay();
            }
        }

        void CustomMessageMenuPanel_ItemSelected(Object sender, SelectedItemChangedEventArgs e)
        {
            ListView listView = sender as ListView;

            if (listView != null)
            {
                listView.SelectedItem = null;
            }
        }

        async Task DoCorrection()
        {
        }

        /// <summary>
        /// Rebuilds the tip panel from scratch. Each tip is shown only while its "shown" setting is
        /// false and is followed by a separator line. While the startup greeting is visible, the
        /// other tips are held back. If nothing is shown, the page switches to the second tab with
        /// a placeholder message.
        /// </summary>
        async Task DisplayTipMessages()
        {
            int tipMessageIndex = 0;

            ViewModel.LandingPageMessage = "";
            ViewModel.IsStartupGreetingVisible = !AppSettings.IsLandingPageGreetingShown;

            if (ViewModel.IsStartupGreetingVisible)
            {
                tipMessageIndex++;
            }
            else
            {
                // Cleared first so that a rebuild after dismissing a tip does not duplicate the
                // tips that remain.
                TipMessagePanel.Children.Clear();

                // The network tip appears only when network access is disabled in settings.
                if (!AppSettings.IsNetworkEnabledSetting && !AppSettings.IsEnableNetworkTipMessageShown )
                {
                    TipMessagePanel.Children.Add(TipMessage.Get("network", AppStrings.EnableNetworkAccess, AppStrings.MenuSettings, AppStrings.UpdateFeedForYou, HideThisTipMessage));

                    BoxView seperator = new BoxView
                    {
                        BackgroundColor = Color.Black,
                        HeightRequest = 1.2,
                        HorizontalOptions = LayoutOptions.Fill
                    };

                    TipMessagePanel.Children.Add(seperator);

                    TipMessagePanel.IsVisible = true;

                    tipMessageIndex++;
                }

                if (!AppSettings.IsVoteWithLikeTipMessageShown)
                {
                    Image image = new Image
                    {
                        HeightRequest = 72,
                        WidthRequest = 72,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        Margin = new Thickness(0, 12, 0, 0),
                        Source = Device.RuntimePlatform == "UWP" ? ImageSource.FromFile("Assets/Icons/like_large.png") : ImageSource.FromFile("like_large.png")
                    };

                    TipMessagePanel.Children.Add(image);

                    TipMessagePanel.Children.Add(TipMessage.Get("vote", AppStrings.VoteWithLike1, "", AppStrings.VoteWithLike2, HideThisTipMessage));

                    BoxView seperator = new BoxView
                    {
                        BackgroundColor = Color.Black,
                        HeightRequest = 1.2,
                        HorizontalOptions = LayoutOptions.Fill
                    };

                    TipMessagePanel.Children.Add(seperator);

                    TipMessagePanel.IsVisible = true;

                    tipMessageIndex++;
                }

                // The login tip is skipped when an account email is already stored.
                if (!AppSettings.IsAccountLoginTipMessageShown && string.IsNullOrEmpty(AppSettings.UserIdEmail))
                {
                    TipMessagePanel.Children.Add(TipMessage.Get("account", AppStrings.HelpAccountLogin1, AppStrings.HelpAccountLoginLink, AppStrings.HelpAccountLogin2, HideThisTipMessage));

                    BoxView seperator = new BoxView
                    {
                        BackgroundColor = Color.Black,
                        HeightRequest = 1.2,
                        HorizontalOptions = LayoutOptions.Fill
                    };

                    TipMessagePanel.Children.Add(seperator);

                    TipMessagePanel.IsVisible = true;

                    tipMessageIndex++;
                }

                if (!AppSettings.IsShareAppNewsTipMessageShown)
                {
                    TipMessagePanel.Children.Add(TipMessage.Get("share", AppStrings.HelpShareAppNews1, AppStrings.HelpShareAppNewsLink, AppStrings.HelpShareAppNews2, HideThisTipMessage));

                    BoxView seperator = new BoxView
                    {
                        BackgroundColor = Color.Black,
                        HeightRequest = 1.2,
                        HorizontalOptions = LayoutOptions.Fill
                    };

                    TipMessagePanel.Children.Add(seperator);

                    TipMessagePanel.IsVisible = true;

                    tipMessageIndex++;
                }
            }

            // Zero means neither the greeting nor any tip was added in this pass.
            if (tipMessageIndex == 0)
            {
                CurrentPage = Children[1];
                ViewModel.LandingPageMessage = "Nothing to show here at the moment.";
            }
        }

        /// <summary>
        /// Marks the tip named by arg as seen, then redraws the panel. The work is posted to the
        /// main thread because it changes views. An unknown arg changes no setting but still
        /// triggers the redraw.
        /// </summary>
        public void HideThisTipMessage(string arg)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                    switch (arg)
                    {
                        case "account":
                            AppSettings.IsAccountLoginTipMessageShown = true;
                            break;
                        case "network":
                            AppSettings.IsEnableNetworkTipMessageShown = true;
                            break;
                        case "vote":
                            AppSettings.IsVoteWithLikeTipMessageShown = true;
                            break;
                        // The startup greeting also hides its view right away. Without that, the
                        // redraw would count it as visible again.
                        case "startup":
                            AppSettings.IsLandingPageGreetingShown = true;
                            ViewModel.IsStartupGreetingVisible = false;
                            break;
                        case "share":
                            AppSettings.IsShareAppNewsTipMessageShown = true;
                            break;
                        default:
                            break;
                    }

                    await DisplayTipMessages();
            });

        }

        async void PropList_Clicked(Object sender, EventArgs e)
        {
            Activity.Stack.Push(new ActivityInfo("ReplyAndCommentPage", DateTime.UtcNow));

            App.Instance.WhereAt = $"MainPage; {AppStrings.PageTabTitleActivity}";

            MenuItem menu = (MenuItem)sender;
            PropItem item = menu.CommandParameter as PropItem;
            string command = menu.Text;

            // Menu texts starting with "__" act as inert entries and do nothing.
            if (command.StartsWith("__"))
            {
                return;
            }

            if ( command.StartsWith("Add to Favo"))
            {
                // The toast is shown whatever the settings store does with this single-entry
                // dictionary.
                AppSettings.FavoriteEntries = new Dictionary<string, string> { { item.Id, item.Id } };

                var settings = DependencyService.Get<ILocalNotification>();
                settings.ShowToast("Entry added to Favorites List.", "");

            }
            else if (command.StartsWith("Add to Tent"))
            {
                AppSettings.TentativeEntries = new Dictionary<string, string> { { item.Id, item.Id } };

                var settings = DependencyService.Get<ILocalNotification>();
                settings.ShowToast("Entry added to Tentatives List.", "");
            }
            else if (command == "Like")
            {
                // The vote is incremented on the local object, and then the whole item is saved.
                item.ProposalUpVote += 1;

                await CloudLexiconManager.DefaultManager.SaveLexiconItemAsync(item);

                await RefreshItems(false, true);
            }
            else if (command == "Comment")
            {
                await Navigation.PushAsync(new ReplyAndCommentPage(item));
            }
            else if (command == "Reply")
            {
                await Navigation.PushAsync(new ReplyAndCommentPage(item, true));
            }
            else if (command == "Clean")
            {
                await CloudLexiconManager.DefaultManager.Clean(item, "clean");

                await RefreshItems(false, true);
            }
            else if (command == "Demote")
            {
                DemoteAdmin();

                await RefreshItems(false, true);
            }
            else if (command == "Reset")
            {
                if (await this.DisplayAlert(App.Name, AppStrings.AreYouSureToDeleteDb, AppStrings.OK, AppStrings.Cancel))
                {
                    await CloudLexiconManager.DefaultManager.DropTable();
                }
            }
            else if (command == "Edit")
            {
                await QuavitoEntry.Edit(item);
            }
            else if (command == "Copy")
            {
                await QuavitoEntry.Copy(item);
            }
            else if (command == "Delete")
            {
                // Deleting from a personal listing only marks the id with "-" and rebinds that
                // listing. Cloud data is untouched.
                if (item.ListingType == "favorite" || item.ListingType == "tentative")
                {
                    if (item.ListingType == "favorite")
                    {
                        AppSettings.FavoriteEntries = new Dictionary<string, string> { { item.Id, "-" } };

                        await DoBinding(null, "favorite");
                    }
                    else
                    {
                        AppSettings.TentativeEntries = new Dictionary<string, string> { { item.Id, "-" } };

                        await DoBinding(null, "tentative");
                    }
                }
                else if (AppSettings.IsAdminModeEnabled)
                {
                    await CloudLexiconManager.DefaultManager.DeleteLexiconItemAsync(item);

                    await RefreshItems(false, false);
                }
                else
                {
                    await this.DisplayAlert(App.Name, AppStrings.CanOnlyUseWithPersonalListing, AppStrings.OK);
                    return;
                }
            }
            else if (command.StartsWith("List Fav"))
            {
                // An empty list gets a toast instead of an empty binding.
                if (AppSettings.FavoriteEntries.Keys.Count == 0)
                {
                    var settings = DependencyService.Get<ILocalNotification>();
                    settings.ShowToast("You have no saved Favorites items.", "");
                }
                else
                {
                    await DoBinding(null, "favorite");
                }
            }
            else if (command.StartsWith("List Ten"))
            {
                if (AppSettings.TentativeEntries.Keys.Count == 0)
                {
                    var settings = DependencyService.Get<ILocalNotification>();
                    settings.ShowToast("You have no saved Tentatives items.", "");
                }
                else
                {
                    await DoBinding(null, "tentative");
                }
            }
            else if (command.StartsWith("List All"))
            {
                await DoBinding(null);
            }

        }

        async void AdminToolBarItem_Clicked(Object sender, EventArgs e)
        {
            await Navigation.PushAsync(new AdminTabbedPage());
        }

        void IsStartupGreetingVisible_Tapped(Object sender, EventArgs e)
        {
            HideThisTipMessage("startup");
        }

        async void ToolbarHelpAbout_Clicked(Object sender, EventArgs e)
        {
            await Navigation.PushAsync(new HelpAboutTabbedPage());
        }

        async void ToolbarTeamwork_Clicked(Object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ContributionPage());
        }

        async void ToolbarDictionary_Clicked(Object sender, EventArgs e)
        {
            DictPageViewModel.DictionaryWords = (await CloudLexiconManager.DefaultManager.GetLocalSyncLexiconAsync()).Where(x => x.ProposalType == "lexicon").ToList();

            await Navigation.PushAsync(new DictionaryPage(false));
        }

        async void ToolbarMessages_Clicked(Object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MessageTabbedPage());
        }

        async void ToolbarSettings_Clicked(Object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SettingsPage());
        }

        async void ToolbarShare_Clicked(Object sender, EventArgs e)
        {
            await TipMessage.ShareAppNews();
        }

        void ToolbarExit_Clicked (Object sender, EventArgs e)
        {
            var myService = DependencyService.Get<IExitApplication>();
            myService?.ExitApp();
        }

        bool isWorking = false;

        /// <summary>
        /// Ignores taps while an update check is already running, so a single tap never runs
        /// overlapping checks.
        /// </summary>
        async void ToolbarCheckUpdate_Clicked(Object sender, EventArgs e)
        {
            if( isWorking)
            {
                return;
            }

            isWorking = true;

            await Check.ForUpdate(true);

            isWorking = false;
        }

       void PropList_ItemSelected(Object sender, SelectedItemChangedEventArgs e)
        {
            ListView listView = sender as ListView;

            if( listView != null )
            {
                listView.SelectedItem = null;
            }
        }

        public async void OnMessageReceived(object sender, string msg)
        {
            string pushedMessage = "Push Notification couldn't be registered on startup and this can happen due to network connection problems.\n\nIf you don't wish to miss out on Push Notifications, please restart your app to try registration again.";

            if ( Device.RuntimePlatform != Device.UWP)
            {
                pushedMessage += "\n\nRegistration is confirmed with a vibration on startup.";
            }

            await this.DisplayAlert(App.Name, pushedMessage, AppStrings.OK);
        }

        void TabbedPage_Appearing(object sender, EventArgs e)
        {
            if ((sender as ContentPage).Title == "Contributors")
            {
                List<AuthorInfo> keyList = new List<AuthorInfo>();

                // Authors are sorted by count, highest first, with ties ordered by name. For
                // example, {"b":1, "a":3} produces "A 3 items" followed by "B 1 item", and the
                // total row reads "4 items".
                keyList = AuthorContrib.OrderByDescending(x => x.Value).ThenBy(n => n.Key).Select(y => new AuthorInfo
                {
                    AuthorName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(y.Key),
                    ContribCount = y.Value == 1 ? string.Format("{0} item", y.Value) :string.Format("{0} items", y.Value)
                }).ToList();

                int totalCount = 0;

                foreach (string key in AuthorContrib.Keys )
                {
                    totalCount += AuthorContrib[key];
                }

                // The person count is taken before the TOTAL row is appended, so that row is not
                // counted as a contributor.
                int personCount = keyList.Count;

                keyList.Add( new AuthorInfo
                {
                    AuthorName = "TOTAL:",
                    ContribCount = string.Format("{0} items", totalCount),
                    EntryType = "count"
                });

                PropList3.ItemsSource = new ObservableCollection<AuthorInfo>(keyList);

                ContributorsLabel.Text = string.Format("Contributors Since 1st June 2019 [ {0} Persons ]", personCount);
            }
        }

        async void ContextAction_Clicked(object sender, EventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;

            // Parameters that occur as a substring of "header ___" are treated as non-actions and
            // ignored.
            if( menuItem == null || (string.Format("header ___").Contains(menuItem.CommandParameter.ToString()))) 
            {
                return;
            }

            var commandParam = menuItem.CommandParameter.ToString();

            // "sync" runs a refresh that shows progress; "demote" leaves admin mode. Every other
            // parameter falls through to the sorting notice.
            if ( commandParam.StartsWith("sync") )
            {
                await TrySyncRefresh(true);
                return;
            }

            if (commandParam.StartsWith("demote"))
            {
                DemoteAdmin();
                return;
            }

            StatusDisplay("Sorting will be operational soon ...", Color.Green);
            CustomMenuMessageBinding.Clear();
            CustomMenuMessageBinding.Add(MenuMessageItem);
            // The notice stays up for 7 seconds before the panel returns to its default state.
            await Task.Delay(7000);
            StatusDisplay();

            SortListBy(menuItem.CommandParameter.ToString());
        }

        private void SortListBy(string sortBy)
        {
            AppSettings.IsTapHoldForSortingTipMessageShown = true;
        }

        /// <summary>
        /// A default(Color) argument means "not supplied". The panel then falls back to the admin
        /// or normal color, and the button falls back to transparent.
        /// </summary>
        private void StatusDisplay( string refreshPanelMessage = "", Color panelBgColor = default(Color), Color buttonBackgroundColor = default(Color))
        {
            if (AppSettings.IsAdminModeEnabled)
            {
                MenuMessageItem.PanelBackgroundColor = panelBgColor == default(Color) ? adminPanelBackgroundColor : panelBgColor;
            }
            else
            {
                MenuMessageItem.PanelBackgroundColor = panelBgColor == default(Color) ? panelBackgroundColor : panelBgColor;
            }

            // The button shows only when there is a message. Calling with no arguments hides it.
            MenuMessageItem.IsRefreshButtonVisible = ! refreshPanelMessage.IsBlank();
            MenuMessageItem.RefreshPanelMessage = refreshPanelMessage;
            MenuMessageItem.ButtonBackgroundColor = buttonBackgroundColor == default(Color) ? Color.Transparent : buttonBackgroundColor;

            // Messages starting with "TIP" are left-aligned in a smaller font. SyncButton_Clicked
            // ignores taps on them.
            if (refreshPanelMessage.StartsWith("TIP"))
            {
                MenuMessageItem.HorizontalAlignment = LayoutOptions.StartAndExpand;
                MenuMessageItem.ButtonFontSize = 13;
            }
            else
            {
                MenuMessageItem.HorizontalAlignment = LayoutOptions.CenterAndExpand;
                MenuMessageItem.ButtonFontSize = 15;
            }

            // Clearing and re-adding the single item makes the bound list redraw the changed item.
            CustomMenuMessageBinding.Clear();
            CustomMenuMessageBinding.Add(MenuMessageItem);

        }

        private async void PropList_Refreshing(object sender, EventArgs e)
        {
            var lv = sender as ListView;

            if (lv == null)
            {
                return;
            }

            Exception error = null;

            try
            {
                int result = await RefreshItems(true);
            }
            catch (Exception ex)
            {
                error = ex;
            }
            finally
            {
                // EndRefresh sits in finally so the pull-to-refresh spinner stops even when the
                // refresh throws.
                lv.EndRefresh();
            }

            if (error != null)
            {
                await this.DisplayAlert("Refresh Error", "Couldn't refresh data", "OK");
            }
        }

        private async Task TrySyncRefresh(bool showProgress = false)
        {
            // A synced refresh comes first. If it yields 0, a plain refresh follows. The single
            // "&" means that second refresh runs even when showProgress is false. The alert
            // appears only when both attempts return 0 and progress was requested.
            if (await RefreshItems(true, showProgress) == 0)
            {
                if ((await RefreshItems() == 0) & showProgress)
                {
                    await this.DisplayAlert(App.Name, AppStrings.NoNetworkConnection, AppStrings.OK);
                }
            }
        }

        public async void SyncButton_Clicked(object sender, EventArgs e)
        {
            var btn = sender as Button;

            if (btn == null || btn.Text.StartsWith("TIP"))
            {
                return;
            }

            await TrySyncRefresh(true);
        }

    }
}
