/*
 * Runs the app's main tabbed page: a feed of lexicon items, a one-row status panel with a sync
 * button and long-press menu, tip messages and a Contributors tab. OnAppearing sequences startup:
 * first-run database check, admin toolbar setup, lexicon syncs throttled through
 * Activity.LastSyncDbRefresh (shared with a background watchdog loop), then ManageStartupSync or a
 * one-off refresh, then tips. Every list load passes through RefreshItems into DoBinding, which
 * captions rows, tallies AuthorContrib and moves comments and replies under their targets. Status
 * text reaches the screen only through StatusDisplay swapping the one CustomMenuMessageItem.
 * Code-built cells route menu clicks to PropList_Clicked or ContextAction_Clicked.
 */
using WelsaLin.Com.QUAVITO.Constants;
using WelsaLin.Com.QUAVITO.CloudData;
using WelsaLin.Com.QUAVITO.Models;
using WelsaLin.Com.QUAVITO.Settings;
using WelsaLin.Com.QUAVITO.Strings;
using Plugin.Share;
using Plugin.Share.Abstractions;
using Plugin.Connectivity;
using Plugin.LatestVersion;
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
using Newtonsoft.Json;
using WelsaLin.Com.Popup;
using WelsaLin.Com.QUAVITO.TemplateSelectors;
using WelsaLin.Com.QUAVITO.Data;
using static WelsaLin.Com.QUAVITO.Utilities.Misc;
using Xamarin.Forms.Internals;


namespace WelsaLin.Com.QUAVITO.Views
{
    /// <summary> Main Page for both UWP and Xamarin.Forms. </summary>
    /// <seealso cref="TabbedPage"/>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : TabbedPage
    {
        /// <summary>
        /// Admin entry that OnAppearing inserts at ToolbarItems[0]. DemoteAdmin and OnDisappearing
        /// recognize it by the text "admin" at that index. Its Clicked handler is attached on each
        /// admin appearance and detached on disappearance, so one subscription is live while the
        /// page shows.
        /// </summary>
        ToolbarItem adminToolBarItem;

        /// <summary>
        /// Source of CustomMessageMenuPanel. It holds only MenuMessageItem, and StatusDisplay
        /// clears and re-adds that item so the panel redraws, because CustomMenuMessageItem raises
        /// no change notifications.
        /// </summary>
        private ObservableCollection<CustomMenuMessageItem> CustomMenuMessageBinding { get; set; }
        private CustomMenuMessageItem MenuMessageItem { get; set; }

        /// <summary>
        /// Static delegate that PromptForExit invokes once the user confirms leaving; this page
        /// only calls it and never assigns it.
        /// </summary>
        public static Action EmulateBackPressed;

        /// <summary>
        /// True from construction until a first list load settles. While it is true, OnAppearing
        /// runs ManageStartupSync. The admin branch of OnAppearing clears it, so admin sessions
        /// load the list through a plain refresh instead.
        /// </summary>
        private bool isPageStartup;
        /// <summary>
        /// Set once the user confirms exit; from then on OnBackButtonPressed returns false without
        /// prompting again.
        /// </summary>
        private bool AcceptBack = false;
        private readonly int standardToolbarMenuCount = 8;
        /// <summary>
        /// Static, so it outlives this page instance. SyncData sets it when its timer fires while
        /// another page is current, and OnAppearing then calls HandleMissedSyncPrompt, which clears
        /// it. While it is set, the Android auto-sync in OnAppearing is skipped.
        /// </summary>
        static bool isToPromptSyncOnReturn;
        /// <summary>
        /// Static pair loaded once per process, and only off UWP. On UWP audioPlayer stays null,
        /// and the null-conditional Play in DoBinding then does nothing.
        /// </summary>
        static bool isSimpleAudioPlayerLoaded;
        static ISimpleAudioPlayer audioPlayer;

        /// <summary>
        /// Admin and normal panel colors. StatusDisplay falls back to one of these, chosen by the
        /// current mode, whenever no panel color is passed.
        /// </summary>
        private readonly Color adminPanelBackgroundColor = Color.Magenta;
        private readonly Color panelBackgroundColor = Color.DeepSkyBlue;

        /// <summary>
        /// Item counts per NickName. DoBinding fills it only during full listings, and
        /// TabbedPage_Appearing reads it to build the Contributors tab.
        /// </summary>
        private Dictionary<string, int> AuthorContrib { get; set; } = new Dictionary<string, int>();

        /// <summary>
        /// Stops a second one-shot sync timer from being queued. ManageStartupSync sets it and
        /// SyncData clears it when the timer fires.
        /// </summary>
        bool timedSyncIsQueued = false;

        /// <summary>
        /// Builds every code-made template before any data arrives, so the first binding already
        /// has cells for each row kind. Passing "activity" opens on the second tab; any other value
        /// leaves the default tab.
        /// </summary>
        public MainPage(string tab = "home")
        {
            InitializeComponent();

            // The panel holds CustomMenuMessageItem rows, which the code-built template binds.
            CustomMessageMenuPanel.ItemTemplate = CreateCustomMessageMenuTemplate();
            // Feed rows are the code-built cells with their menus: entries get the full menu,
            // questions the one with Reply, comments and replies the one headed by their kind.
            var rowTemplates = (ListItemsTemplateSelector)Resources["listItemsTemplateSelector"];
            rowTemplates.DefaultTemplate = new DataTemplate(new EntryTemplateLoader(this).LoadDataTemplate);
            rowTemplates.QuestionTemplate = CreateListItemDataTemplate();
            rowTemplates.ReplyTemplate = CreatePropListItemTemplate();
            // Contributors tab rows; TabbedPage_Appearing supplies their AuthorInfo items.
            PropList3.ItemTemplate = new DataTemplate(CreateAuthorCell);

            isPageStartup = true;

            // SyncData compares CurrentPageName with "MainPage" to decide whether a fired timer
            // can prompt here or must defer its prompt.
            App.CurrentPageName = "MainPage";
            if( tab == "activity")
            {
                CurrentPage = Children[1];
            }
        }

        /// <summary>
        /// Runs on every appearance, not just the first. The startup-only parts are gated by
        /// App.Instance.IsStartUp and by isPageStartup, and each await below completes before the
        /// next step starts.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Subscribed here and unsubscribed in OnDisappearing, so notifications reach
            // OnMessageReceived only while this page is showing.
            MessagingCenter.Subscribe<object, string>(this, CONSTANT.MessagingCenterNotificationKey, OnMessageReceived);

            App.CurrentPageName = "MainPage";
            Activity.Stack.Push(new ActivityInfo("MainPage", DateTime.UtcNow));

            // first run DB check
            if (App.Instance.IsStartUp)
            {
                // Cleared before the first await, so an appearance that overlaps this check does
                // not run it a second time.
                App.Instance.IsStartUp = false;

                var checkStatus = await Data.Database.CheckDatabase(true).ConfigureAwait(true);

                try
                {
                    // Drops the PropItem table when the count reported for it, plus 10, differs
                    // from the number of public properties on PropItem. For example, a reported 20
                    // against 30 properties keeps the table, while 21 against 30 drops it.
                    // Resetting IsDemoDataAdded makes the next step reinsert demo rows, and any
                    // exception from the check is swallowed with the table kept.
                    if (checkStatus.Tables.ContainsKey("PropItem") && checkStatus.Tables["PropItem"].Count + 10 != typeof(PropItem).GetProperties()?.Length)
                    {
                        // database is from older version, kill it with fire!
                        await DatabaseSettings.Instance.DeleteTable("PropItem").ConfigureAwait(true);
                        AppSettings.IsDemoDataAdded = false;
                    }
                }
                catch { /* whatever, don't deal with it now */ }

                if (!AppSettings.IsDemoDataAdded)
                {
                    // add demo data if needed
                    if (await MyItemDatabase.Instance.AddDemo().ConfigureAwait(true) >= 2)
                    {
                        AppSettings.IsDemoDataAdded = true;
                    }
                }
            }

            // A fresh status item is made on each appearance, colored by the current mode. The
            // admin check further down may repaint it.
            MenuMessageItem = new CustomMenuMessageItem
            {
                ButtonBackgroundColor = Color.Transparent,
                PanelBackgroundColor = AppSettings.IsAdminModeEnabled ? adminPanelBackgroundColor : panelBackgroundColor
            };

            CustomMenuMessageBinding = new ObservableCollection<CustomMenuMessageItem>
            {
                MenuMessageItem
            };

            this.CustomMessageMenuPanel.ItemsSource = CustomMenuMessageBinding;

            await Task.Delay(50);

            App.IsPaused = false;
            App.Instance.WhereAt = $"MainPage; {AppStrings.PageTabTitleActivity}";

            // Throttle shared with the watchdog loop below: a sync runs only when more than 10
            // seconds have passed since Activity.LastSyncDbRefresh. The stamp is updated before
            // the await, so an overlapping caller skips. Appearing 4 seconds after a sync skips
            // this one.
            if (DateTime.UtcNow.Subtract(Activity.LastSyncDbRefresh).TotalSeconds > 10)
            {
                Activity.LastSyncDbRefresh = DateTime.UtcNow;
                await CloudLexiconManager.DefaultManager.SynchronizeLexiconAsync();
            }

            // On UWP a missing nickname prompts on each appearance, with the system user name
            // formatted into the message.
            if ( Device.RuntimePlatform == "UWP" && string.IsNullOrEmpty(AppSettings.NickName))
            {
                await this.DisplayAlert(App.Name, String.Format( AppStrings.PromptNewUserName, Environment.UserName), AppStrings.OK);
            }

            // When online and admin mode is not already on, admin mode is switched on for accounts
            // flagged as admin. The admin-mode block below then adds the admin toolbar item and
            // paints the panel in the admin color.
            if (Network.Current.IsInternetAvailable && !AppSettings.IsAdminModeEnabled)
            {
                AppSettings.IsAdminModeEnabled = AppSettings.IsAdmin;
            }

            // ViewModel is the page's BindingContext cast to MainPageViewModel. The tip code and
            // later steps write LandingPageMessage and IsStartupGreetingVisible through it.
            ViewModel = (MainPageViewModel)BindingContext;

            // Each toolbar icon is chosen per platform. UWP names image files with their extension
            // and the other platforms use resource names, with iOS getting its own images for
            // refresh, settings and share. The null checks let the page run when a toolbar item is
            // absent.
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

            if (AppSettings.IsAdminModeEnabled)
            {
                if (!isSimpleAudioPlayerLoaded)
                {
                    if (Device.RuntimePlatform != "UWP")
                    {
                        audioPlayer = CrossSimpleAudioPlayer.Current;
                        audioPlayer.Load("Audio/Ding.mp3");
                    }

                    isSimpleAudioPlayerLoaded = true;
                }

                // The admin item is inserted only when index 0 is not already it, so repeated
                // appearances do not stack copies.
                if (ToolbarItems[0].Text != "admin")
                {
                    adminToolBarItem = new ToolbarItem
                    {
                        Icon = Device.RuntimePlatform == Device.Android ? "Admin" : "Admin.png",
                        Text = "admin",
                        Priority = 0,
                        Order = ToolbarItemOrder.Secondary
                    };
                    ToolbarItems.Insert(0, adminToolBarItem);
                }

                if (adminToolBarItem != null)
                {
                    adminToolBarItem.Clicked += AdminToolBarItem_Clicked;
                }

                MenuMessageItem.PanelBackgroundColor = adminPanelBackgroundColor;
                this.CustomMenuMessageBinding[0] = MenuMessageItem;
                // Clearing isPageStartup here means admin sessions skip ManageStartupSync below.
                // They load the list through this local, non-syncing refresh instead.
                isPageStartup = false;
                await this.RefreshItems(false, false).ConfigureAwait(true);
            }
            else
            {
                // Non-admin appearances strip any admin toolbar item and clear the stored
                // ValidationCode every time.
                DemoteAdmin(true);
            }

            if (Device.RuntimePlatform == "UWP")
            {
                // UWP preloads the dictionary words here, keeping only rows whose ProposalType is
                // "lexicon". The other platforms load them when the Dictionary toolbar item is
                // tapped.
                DictPageViewModel.DictionaryWords = (await CloudLexiconManager.DefaultManager.GetLocalSyncLexiconAsync()).Where(x => x.ProposalType == "lexicon").ToList();
            }

            // This sync ignores the 10-second throttle above and does not update its stamp. UWP
            // always syncs here. Android syncs only when AutoSyncFrequency is 0 and no missed-sync
            // prompt is waiting, since that prompt asks the user to sync instead. Other platforms
            // skip this step.
            if (Device.RuntimePlatform == "UWP" || (Device.RuntimePlatform == "Android" && AppSettings.AutoSyncFrequency == 0 && !isToPromptSyncOnReturn))
            {
                await CloudLexiconManager.DefaultManager.SynchronizeLexiconAsync();
            }

            // Clearing DataRefreshed starts the watchdog below; its loop ends only once
            // App.DataRefreshed turns true.
            App.DataRefreshed = false;

            App.TipMessageIndex = 0;
            App.TipMessage = string.Empty;
            ViewModel.LandingPageMessage = string.Empty;

            // Not awaited, so the loop runs on the thread pool alongside the rest of this method.
            // It wakes every 4 seconds and syncs when the shared stamp is over 10 seconds old.
            // Starting from a fresh sync, the checks at 0, 4 and 8 seconds skip and the one at 12
            // syncs, so a sync fires about every 12 seconds plus the time each sync takes.
            Task watchDog = Task.Run(async () => 
            { 

                while (!App.DataRefreshed)
                {
                    if (DateTime.UtcNow.Subtract(Activity.LastSyncDbRefresh).TotalSeconds > 10)
                    {
                        Activity.LastSyncDbRefresh = DateTime.UtcNow;
                        await CloudLexiconManager.DefaultManager.SynchronizeLexiconAsync();
                    }

                    await Task.Delay(4000);
                } 
            });

            // isPageStartup is true on a new page's first non-admin appearance. It stays true
            // after a startup that found no items, so ManageStartupSync repeats on later
            // appearances until a load succeeds.
            if (isPageStartup)
            {
                await ManageStartupSync().ConfigureAwait(true);
            }
            else if (App.Instance.IsToTrySyncRefresh)
            {
                // Set by the App's timer after a server pull or 30 minutes of inactivity; cleared
                // first so the refresh runs once.
                App.Instance.IsToTrySyncRefresh = false;
                await TrySyncRefresh().ConfigureAwait(true);
            }

            // Tips are redrawn on every appearance; when none are left, DisplayTipMessages
            // switches to the second tab.
            await DisplayTipMessages().ConfigureAwait(true);

            if (isToPromptSyncOnReturn)
            {
                await HandleMissedSyncPrompt().ConfigureAwait(true);
            }

            // Shows the sort hint when the last sync is more than 30 minutes (1800 s) old and the
            // hint has not been marked shown; SortListBy marks it. A message starting with TIP is
            // left-aligned by StatusDisplay and ignored by SyncButton_Clicked.
            if (DateTime.UtcNow.Subtract(App.Instance.LastSyncDateTime).TotalSeconds > 1800 && !AppSettings.IsTapHoldForSortingTipMessageShown)
            {
                StatusDisplay("TIP: Tap & Hold blank area for SORT menu ➤", Color.Teal);
            }
        }

        /// <summary>
        /// Undoes the per-appearance subscriptions made in OnAppearing. The admin handler is
        /// detached only while the admin item is still first in the toolbar.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (ToolbarItems[0].Text == "admin" && adminToolBarItem != null)
            {
                adminToolBarItem.Clicked -= AdminToolBarItem_Clicked;

            }

            MessagingCenter.Unsubscribe<object, string>(this, CONSTANT.MessagingCenterNotificationKey);
            
        }

        /// <summary>
        /// Leaves admin mode: it drops the admin toolbar item if it is first, clears ValidationCode
        /// and turns the mode off. During page load only the panel color is reset. Otherwise
        /// StatusDisplay() with no arguments clears the message, hides the button and, with admin
        /// now off, picks the normal color.
        /// </summary>
        void DemoteAdmin( bool isPageLoad = false )
        {
            if (ToolbarItems[0].Text == "admin")
            {
                ToolbarItems.RemoveAt(0);
            }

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

        /// <summary>
        /// Clears the selection at once, so the status row never stays highlighted and can be
        /// tapped again.
        /// </summary>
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
        /// Rebuilds the tip panel from the tip settings and counts what it shows in
        /// tipMessageIndex. While the startup greeting is visible it counts alone and the other
        /// tips are left untouched. Otherwise each unseen tip is added with a black separator and
        /// wired to HideThisTipMessage by its name. When the count stays 0, the page switches to
        /// its second tab and the view model gets a placeholder message.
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
                // Cleared first, so a redraw after HideThisTipMessage drops the dismissed tip
                // instead of appending duplicates.
                TipMessagePanel.Children.Clear();

                // The network tip appears only when network access is off in settings and the tip
                // has not been dismissed.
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

                // The account tip also requires that no UserIdEmail is stored; once an email is
                // set it stops showing even if it was never dismissed.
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

            // For example, with the greeting dismissed and all four tips seen the count is 0, so
            // Children[1] becomes the current tab.
            if (tipMessageIndex == 0)
            {
                CurrentPage = Children[1];
                ViewModel.LandingPageMessage = "Nothing to show here at the moment.";
            }
        }

        /// <summary>
        /// Marks the tip named by tipName as seen, then redraws the panel. The work is posted to the
        /// main thread because it changes views. An unknown tipName changes no setting but still
        /// triggers the redraw.
        /// </summary>
        public void HideThisTipMessage(string tipName)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                    switch (tipName)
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

        /// <summary>
        /// Shared handler for every row menu item. The menu text picks the action, and
        /// CommandParameter carries the row's PropItem because the templates bind it to ".". The
        /// refreshes after Like, Clean and Demote are local and show the busy indicator, while an
        /// admin Delete refreshes without it.
        /// </summary>
        async void PropList_Clicked(Object sender, EventArgs e)
        {
            Activity.Stack.Push(new ActivityInfo("ReplyAndCommentPage", DateTime.UtcNow));

            App.Instance.WhereAt = $"MainPage; {AppStrings.PageTabTitleActivity}";

            MenuItem menu = (MenuItem)sender;
            PropItem item = menu.CommandParameter as PropItem;
            string command = menu.Text;

            // Separator entries begin with underscores and do nothing.
            if (command.StartsWith("__"))
            {
                return;
            }

            // Prefix matching tells "Add to Favorites" and "Add to Tentatives" apart by their
            // first 11 characters. Each assigns a one-entry dictionary mapping the id to itself;
            // Delete below assigns the same id mapped to "-".
            if ( command.StartsWith("Add to Favo"))
            {
                AppSettings.FavoriteEntries = new Dictionary<string, string> { { item.Id, item.Id } };

                var notification = DependencyService.Get<ILocalNotification>();
                notification.ShowToast("Entry added to Favorites List.", "");

            }
            else if (command.StartsWith("Add to Tent"))
            {
                AppSettings.TentativeEntries = new Dictionary<string, string> { { item.Id, item.Id } };

                var notification = DependencyService.Get<ILocalNotification>();
                notification.ShowToast("Entry added to Tentatives List.", "");
            }
            else if (command == "Like")
            {
                // Like adds one to ProposalUpVote on the bound item and saves it through
                // CloudLexiconManager. It then reloads without sync so the count label updates.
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
                // DoBinding stamped ListingType on each row. Rows shown under List Favorites or
                // List Tentatives are removed from that personal list only, and the list is
                // rebound. Other rows are deleted from the store only in admin mode, and everyone
                // else gets an alert.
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
                // An empty personal list gets a toast instead of an empty feed, because DoBinding
                // keeps a favorite or tentative listing empty rather than falling back to the
                // whole table.
                if (AppSettings.FavoriteEntries.Keys.Count == 0)
                {
                    var notification = DependencyService.Get<ILocalNotification>();
                    notification.ShowToast("You have no saved Favorites items.", "");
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
                    var notification = DependencyService.Get<ILocalNotification>();
                    notification.ShowToast("You have no saved Tentatives items.", "");
                }
                else
                {
                    await DoBinding(null, "tentative");
                }
            }
            else if (command.StartsWith("List All"))
            {
                // List All passes no filter, so DoBinding loads the whole table and rebuilds the
                // Contributors counts.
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
            // Words are reloaded from the local sync table on each tap, filtered to "lexicon",
            // before the page opens.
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
            var exitService = DependencyService.Get<IExitApplication>();
            // The platform service may be absent; the null-conditional call then does nothing.
            exitService?.ExitApp();
        }

        bool isCheckingForUpdate = false;

        /// <summary>
        /// isCheckingForUpdate drops taps while a check is running, so only one update check runs
        /// at a time.
        /// </summary>
        async void ToolbarCheckUpdate_Clicked(Object sender, EventArgs e)
        {
            if( isCheckingForUpdate)
            {
                return;
            }

            isCheckingForUpdate = true;

            await Check.ForUpdate(true);

            isCheckingForUpdate = false;
        }

       void PropList_ItemSelected(Object sender, SelectedItemChangedEventArgs e)
        {
            ListView listView = sender as ListView;

            if( listView != null )
            {
                listView.SelectedItem = null;
            }
        }

        /// <summary>
        /// The message text is ignored: any notification on this key shows the same
        /// push-registration notice, with a line about vibration added off UWP.
        /// </summary>
        public async void OnMessageReceived(object sender, string msg)
        {
            string pushedMessage = "Push Notification couldn't be registered on startup and this can happen due to network connection problems.\n\nIf you don't wish to miss out on Push Notifications, please restart your app to try registration again.";

            if ( Device.RuntimePlatform != Device.UWP)
            {
                pushedMessage += "\n\nRegistration is confirmed with a vibration on startup.";
            }

            await this.DisplayAlert(App.Name, pushedMessage, AppStrings.OK);
        }

        /// <summary>
        /// Rebuilds the Contributors rows from AuthorContrib each time that tab appears. Rows are
        /// sorted by count descending, ties by name, with names title-cased and a closing TOTAL
        /// row. Example: {"ana": 3, "bo": 1} gives "Ana 3 items", "Bo 1 item", "TOTAL: 4 items" and
        /// a header of 2 persons, because personCount is taken before the total row is added.
        /// </summary>
        void TabbedPage_Appearing(object sender, EventArgs e)
        {
            if ((sender as ContentPage).Title == "Contributors")
            {
                List<AuthorInfo> authorRows = AuthorContrib.OrderByDescending(x => x.Value).ThenBy(n => n.Key).Select(y => new AuthorInfo
                {
                    AuthorName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(y.Key),
                    ContribCount = y.Value == 1 ? string.Format("{0} item", y.Value) :string.Format("{0} items", y.Value)
                }).ToList();

                int totalCount = 0;

                foreach (string key in AuthorContrib.Keys )
                {
                    totalCount += AuthorContrib[key];
                }

                int personCount = authorRows.Count;

                // EntryType "count" lets the cell's StringToColorConverter color the total row
                // apart from the "author" rows.
                authorRows.Add( new AuthorInfo
                {
                    AuthorName = "TOTAL:",
                    ContribCount = string.Format("{0} items", totalCount),
                    EntryType = "count"
                });

                PropList3.ItemsSource = new ObservableCollection<AuthorInfo>(authorRows);

                ContributorsLabel.Text = string.Format("Contributors Since 1st June 2019 [ {0} Persons ]", personCount);
            }
        }

        /// <summary>
        /// Handles the status row's long-press menu by CommandParameter. The first check ignores
        /// any parameter that is a substring of "header ___", which covers the header and separator
        /// entries.
        /// </summary>
        async void ContextAction_Clicked(object sender, EventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;

            if( menuItem == null || ("header ___".Contains(menuItem.CommandParameter.ToString()))) 
            {
                return;
            }

            var commandParam = menuItem.CommandParameter.ToString();

            // sync refreshes with the busy indicator and alerts when neither the synced nor the
            // local load returns items.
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

            // The remaining parameters (terms, grammar, authordate, authortype, all) show a green
            // notice for 7 seconds and then clear it. They end in SortListBy, which records that
            // the sort tip has been seen.
            StatusDisplay("Sorting will be operational soon ...", Color.Green);
            CustomMenuMessageBinding.Clear();
            CustomMenuMessageBinding.Add(MenuMessageItem);
            await Task.Delay(7000);
            StatusDisplay();

            SortListBy(menuItem.CommandParameter.ToString());
        }

        /// <summary>
        /// Marks the sort tip as seen, so OnAppearing stops showing it.
        /// </summary>
        private void SortListBy(string sortBy)
        {
            AppSettings.IsTapHoldForSortingTipMessageShown = true;
        }

        /// <summary>
        /// The only path that updates the status row. default(Color) is the "not given" marker: an
        /// omitted panel color falls back to the admin or normal color by mode, and an omitted
        /// button color falls back to Transparent. new Color(), as passed by RefreshItems, equals
        /// default(Color) and so also selects the mode color.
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

            // The button carries the text itself. It shows only when IsBlank reports a non-blank
            // message, so StatusDisplay() with no arguments hides it.
            MenuMessageItem.IsRefreshButtonVisible = ! refreshPanelMessage.IsBlank();
            MenuMessageItem.RefreshPanelMessage = refreshPanelMessage;
            MenuMessageItem.ButtonBackgroundColor = buttonBackgroundColor == default(Color) ? Color.Transparent : buttonBackgroundColor;

            // TIP messages are left-aligned at font size 13; all others are centered at 15.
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

            // Clear and Add replace the row because CustomMenuMessageItem has no change
            // notification, so setting its properties alone would leave the bound cell unchanged.
            CustomMenuMessageBinding.Clear();
            CustomMenuMessageBinding.Add(MenuMessageItem);

        }

        /// <summary>
        /// Pull-to-refresh runs a synced load. EndRefresh sits in finally, so the list's spinner
        /// stops whether or not the load throws.
        /// </summary>
        private async void PropList_Refreshing(object sender, EventArgs e)
        {
            var listView = sender as ListView;

            if (listView == null)
            {
                return;
            }

            Exception error = null;

            try
            {
                await RefreshItems(true);
            }
            catch (Exception ex)
            {
                error = ex;
            }
            finally
            {
                listView.EndRefresh();
            }

            if (error != null)
            {
                await this.DisplayAlert("Refresh Error", "Couldn't refresh data", "OK");
            }
        }

        /// <summary>
        /// Tries a synced load first. On 0 it falls back to a local load, and only when that also
        /// returns 0 and progress was requested does it report no network. If the synced load
        /// returns 0 but the local table has rows, the second call shows them with no alert.
        /// </summary>
        private async Task TrySyncRefresh(bool showProgress = false)
        {
            if (await RefreshItems(true, showProgress) == 0)
            {
                if ((await RefreshItems() == 0) & showProgress)
                {
                    await this.DisplayAlert(App.Name, AppStrings.NoNetworkConnection, AppStrings.OK);
                }
            }
        }

        /// <summary>
        /// Text starting with TIP is ignored, so tapping the sort hint does nothing; any other
        /// button text triggers a synced refresh with progress.
        /// </summary>
        public async void SyncButton_Clicked(object sender, EventArgs e)
        {
            var btn = sender as Button;

            if (btn == null || btn.Text.StartsWith("TIP"))
            {
                return;
            }

            await TrySyncRefresh(true);
        }


        /// <summary>
        /// Builds a Contributors row with the name in a 200-wide column and the count in a 100-wide
        /// one. The row color comes from EntryType through StringToColorConverter, so the TOTAL row
        /// stands apart.
        /// </summary>
        private ViewCell CreateAuthorCell()
        {
            var grid = new Grid
            {
                Margin = new Thickness(0, 1),
                Padding = new Thickness(12),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0
            };
            grid.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("EntryType", BindingMode.OneWay, (IValueConverter)FindResource("StringToColorConverter")));
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(200) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });

            var nameLabel = new Label
            {
                LineBreakMode = LineBreakMode.NoWrap,
                Style = (Style)FindResource("SmallTextFontStyle"),
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(nameLabel, 0);
            nameLabel.SetBinding(Label.TextProperty, "AuthorName");
            grid.Children.Add(nameLabel);

            var countLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                LineBreakMode = LineBreakMode.NoWrap,
                Style = (Style)FindResource("SmallTextFontStyle"),
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(countLabel, 1);
            countLabel.SetBinding(Label.TextProperty, "ContribCount");
            grid.Children.Add(countLabel);

            var stack = new StackLayout
            {
                BackgroundColor = Color.FromHex("#EEEEEE")
            };
            stack.Children.Add(grid);

            return new ViewCell { View = stack };
        }

        /// <summary>
        /// Looks in the page's resources first, then the application's. The second lookup uses the
        /// indexer, so a key found in neither fails there.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Turns a submission time into a short "(N unit ago)" text using whole units, truncated.
        /// YEAR is 365.25 days (31,557,600 s) and MONTH a twelfth of that (2,629,800 s, about 30.4
        /// days). Examples: 59 s gives "(59s ago)", 90,000 s gives "(1d ago)" and 3,000,000 s gives
        /// "(1 month ago)". A null time gives an empty string.
        /// </summary>
        private string GetTimeSince(DateTimeOffset? dto) {
            if (!dto.HasValue) {
                return string.Empty;
            }

            TimeSpan lapsedTime = DateTimeOffset.UtcNow.Subtract(dto.Value);
            // A timestamp slightly ahead of the device clock counts as 0 seconds ago.
            long timeSince = Math.Max(0, (long)lapsedTime.TotalSeconds);
            const long SECOND = 1;
            const long MINUTE = 60 * SECOND;
            const long HOUR = 60 * MINUTE;
            const long DAY = 24 * HOUR;
            const long YEAR = 36525 * DAY / 100;
            const long MONTH = YEAR / 12;

            if (timeSince < MINUTE) {
                return string.Format("({0}s ago)", timeSince);
            } else if (timeSince < HOUR) {
                return string.Format("({0}m ago)", timeSince / MINUTE);
            } else if (timeSince < DAY) {
                return string.Format("({0}h ago)", timeSince / HOUR);
            } else if (timeSince < MONTH) {
                return string.Format("({0}d ago)", timeSince / DAY);
            } else if (timeSince < YEAR) {
                return string.Format("({0} month ago)", timeSince / MONTH);
            } else {
                return string.Format("({0} year ago)", timeSince / YEAR);
            }
        }

        /// <summary>
        /// Binds a list to PropList after reshaping it. A null list with a favorite or tentative
        /// type is filled from the table, filtered by the saved ids. Each item gets ListingType, a
        /// caption and like fields. Every type except comments and replies is indexed by EntryGuid,
        /// while comments and replies are pulled out and reinserted under their targets. When the
        /// caller's list is used it is changed in place, so RefreshItems counts what is left after
        /// orphans are dropped.
        /// </summary>
        private async Task DoBinding(List<PropItem> items, string listingType = "") {
            var isFavorites = listingType == "favorite";
            var isTentatives = listingType == "tentative";
            var isFavoritesOrTentatives = isFavorites | isTentatives;

            List<PropItem> replyList;
            List<PropItem> commentList;
            if (items == null && isFavorites) {
                var allPropItems = await CloudLexiconManager.DefaultManager.GetLexiconItemsTableAsync();
                items = allPropItems.Where(x => AppSettings.FavoriteEntries.ContainsKey(x.Id)).ToList();
            } else if (items == null && isTentatives) {
                var allPropItems = await CloudLexiconManager.DefaultManager.GetLexiconItemsTableAsync();
                items = allPropItems.Where(x => AppSettings.TentativeEntries.ContainsKey(x.Id)).ToList();
            }
            // An empty list falls back to the whole table; a favorite or tentative filter that
            // matches nothing stays empty.
            if (items == null || items.Count == 0 && !isFavoritesOrTentatives) {
                items = await CloudLexiconManager.DefaultManager.GetLexiconItemsTableAsync();
            }

            replyList = new List<PropItem>();
            commentList = new List<PropItem>();

            // lookup for reply's RelatedGuid
            var targetsByGuid = new Dictionary<string, PropItem>();

            // Favorite and tentative listings show only a subset, so the per-author counts that
            // the Contributors tab reads are kept from the last full listing.
            if (!isFavoritesOrTentatives) {
                AuthorContrib.Clear();
            }

            foreach (PropItem item in items) {
                item.ListingType = listingType;

                var verb = "";
                // In admin mode a blank NickName plays the ding (off UWP) and shows a toast for
                // each such item; the item is still bound.
                if (string.IsNullOrEmpty(item.NickName) && AppSettings.IsAdminModeEnabled) {
                    try {
                        audioPlayer?.Play();
                    } catch {
                        // ignore possible errors
                    }

                    DependencyService.Get<ILocalNotification>().ShowToast("Blank NickName detected.", "", false);

                }
                try {

                    // Only comments and replies stay out of targetsByGuid, so a reply whose
                    // RelatedGuid names a comment or another reply finds no target. Add throws on
                    // a duplicate or null EntryGuid. The empty catch then keeps the item in the
                    // list with its verb already set, and the first item with that guid remains
                    // the target.
                    switch (item.ProposalType) {
                        case "suggestion":
                            verb = "posted a suggestion";
                            targetsByGuid.Add(item.EntryGuid, item);
                            break;
                        case "lexicon":
                            verb = "posted a translation";
                            targetsByGuid.Add(item.EntryGuid, item);
                            break;
                        case "grammar":
                            verb = "posted a grammar recommendation";
                            targetsByGuid.Add(item.EntryGuid, item);
                            break;
                        case "oronotes":
                            verb = "posted OroNotes";
                            targetsByGuid.Add(item.EntryGuid, item);
                            break;
                        case "question":
                            verb = "posted a question";
                            targetsByGuid.Add(item.EntryGuid, item);
                            break;
                        case "comment":
                            verb = "posted a comment";
                            item.BindingH2Text = "Comment:  ";
                            commentList.Add(item);
                            break;
                        case "reply":
                            verb = "replied";
                            item.BindingH2Text = "Reply:  ";
                            replyList.Add(item);
                            break;
                        // Unknown types are captioned and indexed as suggestions.
                        default:
                            verb = "posted a suggestion";
                            targetsByGuid.Add(item.EntryGuid, item);
                            break;
                    }
                } catch (Exception) {
                }

                // Comments and replies count toward a contributor as well; only questions and
                // items with no NickName are left out.
                if (!isFavoritesOrTentatives && item.ProposalType != "question" && !string.IsNullOrEmpty(item.NickName)) {
                    // accumulate number of QnA entries per NickName
                    // report it as a contributionCount and
                    // have them show in the About Page, 'About the Authors' list
                    if (AuthorContrib.ContainsKey(item.NickName)) {
                        AuthorContrib[item.NickName]++;
                    } else {
                        AuthorContrib[item.NickName] = 1;
                    }
                }



                var timeSince = GetTimeSince(item.SubmittedAt);
                // Example: NickName "ana", type lexicon, submitted 300 s ago gives "ana posted a
                // translation (5m ago).". A null SubmittedAt leaves a space before the period.
                item.BindingH1Text = item.NickName + " " + verb + " " + timeSince + ".";

                // The icon and count appear only for a positive vote count. UWP takes a file path
                // and the other platforms take a resource name.
                if (item.ProposalUpVote > 0) {
                    item.BindingLikeCountLabel = item.ProposalUpVote.ToString();
                    if (Device.RuntimePlatform == "UWP") {
                        item.BindingLikeImageSource = "Assets/Icons/like.png";
                    } else {
                        item.BindingLikeImageSource = "like";
                    }
                } else {
                    item.BindingLikeCountLabel = string.Empty;
                    item.BindingLikeImageSource = string.Empty;
                }
            }

            // combine 'reply' and 'comment' lists with 'items'
            var relatedTableGuid = string.Empty;
            var insertAfter = 0;
            var offSet = 0;
            if (replyList.Count > 0) {
                if (replyList.Count > 1) {
                    // group replies together for each target
                    // order replies (oldest after)
                    replyList = replyList.OrderBy(x => x.RelatedGuid).ThenByDescending(y => y.SubmittedAt).ToList();
                }

                // remove from normal flow
                foreach (PropItem reply in replyList) {
                    // Taking replies out first means the positions that IndexOf finds below do not
                    // count replies still waiting to be placed.
                    items.Remove(reply);
                }

                // insert after related item
                foreach (PropItem reply in replyList) {
                    // handle 'orphaned' 'reply' items

                    // some replies are orphaned, no reason found yet
                    // just delete them if admin mode is enabled
                    if (relatedTableGuid?.Length > 20 && !targetsByGuid.ContainsKey(relatedTableGuid)) {
                        if (AppSettings.IsAdminModeEnabled && !isFavoritesOrTentatives) {
                            await CloudLexiconManager.DefaultManager.DeleteLexiconItemAsync(reply);
                        }
                        continue;
                    }

                    // A new group starts whenever the RelatedGuid changes: the target's current
                    // index is looked up and offSet restarts at 1. Replies in the same group go to
                    // the next slot. With a target at index 4 and replies sorted newest first,
                    // they land at 5, 6 and 7 in that order.
                    if (relatedTableGuid != reply.RelatedGuid && targetsByGuid.ContainsKey(reply.RelatedGuid)) {
                        relatedTableGuid = reply.RelatedGuid;
                        insertAfter = items.IndexOf(targetsByGuid[relatedTableGuid]);
                        offSet = 1;
                    } else {
                        // A reply without an indexed target is not shown and is dropped from the
                        // list. In admin mode on a full listing it is also deleted from the store.
                        // Favorite and tentative listings hold only a subset, so targets missing
                        // there never cause a delete.
                        if (!targetsByGuid.ContainsKey(reply.RelatedGuid)) {
                            // handle missing target
                            if (AppSettings.IsAdminModeEnabled && !isFavoritesOrTentatives) {
                                await CloudLexiconManager.DefaultManager.DeleteLexiconItemAsync(reply);
                            }
                            continue;
                        }
                    }
                    items.Insert(insertAfter + offSet, reply);
                    offSet++;
                }
            }

            if (commentList.Count > 0) {
                if (commentList.Count > 1) {
                    // group comments together for each target
                    // order comments (oldest after)
                    commentList = commentList.OrderBy(x => x.RelatedGuid).ThenByDescending(y => y.SubmittedAt).ToList();
                }

                // remove from normal flow
                foreach (PropItem comment in commentList) {
                    items.Remove(comment);
                }

                // insert after related item; the first comment looks up its target afresh, as
                // removing the comments above has shifted the positions the reply loop found
                relatedTableGuid = string.Empty;
                foreach (PropItem comment in commentList) {

                    if (relatedTableGuid?.Length > 20 && !targetsByGuid.ContainsKey(relatedTableGuid)) {
                        if (AppSettings.IsAdminModeEnabled && !isFavoritesOrTentatives) {
                            await CloudLexiconManager.DefaultManager.DeleteLexiconItemAsync(comment);
                        }
                        continue;
                    }

                    // Comments are placed the same way but start again at target index + 1. They
                    // therefore sit between the entry and its replies: target, newest comment,
                    // older comments, then the replies.
                    if (relatedTableGuid != comment.RelatedGuid && targetsByGuid.ContainsKey(comment.RelatedGuid)) {
                        relatedTableGuid = comment.RelatedGuid;
                        insertAfter = items.IndexOf(targetsByGuid[relatedTableGuid]);
                        offSet = 1;
                    } else {
                        if (!targetsByGuid.ContainsKey(comment.RelatedGuid)) {
                            // handle missing target
                            if (AppSettings.IsAdminModeEnabled && !isFavoritesOrTentatives) {
                                await CloudLexiconManager.DefaultManager.DeleteLexiconItemAsync(comment);
                            }
                            continue;
                        }
                    }
                    items.Insert(insertAfter + offSet, comment);
                    offSet++;
                }
            }

            // create an observable collection to enable dynamic updates
            PropList.ItemsSource = new ObservableCollection<PropItem>(items);

            return;
        }

        /// <summary>
        /// Retrieves the items nonblocking in background task
        /// </summary>
        /// <param name="isSyncingData">Is syncing data.</param>
        /// <returns></returns>
        private async Task<int> RefreshItems(bool isSyncingData = false, bool showActivityIndicator = false) {
            // Returns the number of rows left in the fetched list after DoBinding, or 0 on any
            // failure. An empty fetch still shows the whole local table, because DoBinding falls
            // back to it, yet returns 0, which ManageStartupSync reads as an uninitialized list.
            // Example: 10 fetched rows with one orphaned reply return 9.
            try {
                // track activity to help debug hierarchical async calls
                Activity.Stack.Push(new ActivityInfo("ReplyAndCommentPage", DateTime.UtcNow));
                // The scope shows BusyIndicator only when showActivityIndicator is set. It is
                // disposed on every exit from this block, including the exception path.
                using (new ActivityIndicatorScope(BusyIndicator, showActivityIndicator)) {
                    // With the indicator on, the list is hidden and a red please-wait status shows
                    // for 500 ms before the fetch and 2000 ms after binding.
                    if (showActivityIndicator) {
                        StatusDisplay(AppStrings.PleaseWaitWhileUpdating, Color.Red);
                        PropList.IsVisible = false;
                        await Task.Delay(500);
                    }
                    // isSyncingData goes straight to GetLexiconItemsTableAsync.
                    List<PropItem> items = await CloudLexiconManager.DefaultManager.GetLexiconItemsTableAsync(isSyncingData);
                    await DoBinding(items);
                    if (showActivityIndicator) {
                        await Task.Delay(2000);
                        PropList.IsVisible = true;
                    }
                    // new Color() equals default(Color), so StatusDisplay falls back to the mode's
                    // panel color and, with an empty message, hides the button.
                    StatusDisplay(string.Empty, new Color());
                    await Task.Delay(100);
                    return items.Count;
                }
            } catch (Exception) {
                // Any failure in fetching or binding reports zero items. ManageStartupSync treats
                // zero as an empty list and retries with a sync. The list hidden above shows again.
                PropList.IsVisible = true;
                return 0;
            }
        }

        /// <summary>
        /// Returning true consumes the press and opens PromptForExit. On UWP, and for any press
        /// after a confirmed exit, it returns false so default handling runs.
        /// </summary>
        protected override bool OnBackButtonPressed() {

            if (Device.RuntimePlatform == "UWP") {
                return false;
            }
            if (AcceptBack) {
                return false;
            }
            PromptForExit();
            return true;
        }

        /// <summary>
        /// Runs detached from OnBackButtonPressed, which has already returned true. On Yes,
        /// AcceptBack stays set for the rest of the page's life, and the EmulateBackPressed
        /// delegate is invoked.
        /// </summary>
        private async void PromptForExit() {
            // Handle the back button press
            if (await this.DisplayAlert(App.Name, AppStrings.AreYouSureToExit, AppStrings.Yes, AppStrings.No)) {
                AcceptBack = true;
                EmulateBackPressed.Invoke();
            }
        }

        /// <summary>
        /// Runs callBack once after afterTimeSecs: the timer lambda returns false, so
        /// Device.StartTimer stops after one tick. The callback's task is started but not awaited,
        /// and the continuation only returns true, so its outcome is not examined.
        /// </summary>
        private void OneShotTimer(Func<string, Task> callBack, string timerName, int afterTimeSecs) {

            Device.StartTimer(TimeSpan.FromSeconds(afterTimeSecs), () => {
                callBack(timerName).ContinueWith(t => { return true; });
                return false; // true = repeat again, false = stop the timer
            });
        }

        /// <summary>
        /// Manages the startup list load, followed by data sync; with "Sync data on startup" on,
        /// the first load syncs with the cloud.
        /// </summary>
        /// <returns>The startup sync.</returns>
        private async Task ManageStartupSync() {
            // The first load syncs only when IsStartupStatusCheckEnabled is on.
            var itemCount = await RefreshItems(AppSettings.IsStartupStatusCheckEnabled, false);
            if (itemCount == 0) {
                // list not initialized yet
                itemCount = await RefreshItems(true, true); //  forced true on missing local system database
                if (itemCount > 0) {
                    isPageStartup = false;
                } else {
                    // A retry is queued only while the network is reachable: a 600-second one-shot
                    // timer named "failed". isPageStartup stays true here, so the next appearance
                    // runs this method again, and timedSyncIsQueued blocks another timer until
                    // this one fires.
                    if (!(await Network.Current.IsReachable(null, -1))) {
                        await this.DisplayAlert(App.Name, AppStrings.YouAreNotConnected, AppStrings.OK);
                    } else {
                        if (isPageStartup && !timedSyncIsQueued) {
                            // give Azure some time to show up if item count is zero
                            OneShotTimer(SyncData, "failed", 600);
                            timedSyncIsQueued = true;
                        }
                    }
                }

            } else {

                // With rows loaded on first startup, a 60-second "startup" timer is queued and
                // startup is marked done.
                if (isPageStartup) {
                    // give some time for mobile network to connect properly
                    OneShotTimer(SyncData, "startup", 60);
                    timedSyncIsQueued = true;
                    isPageStartup = false;
                }
            }
        }

        /// <summary>
        /// Timer callback that decides whether to prompt for a sync. A "failed" timer always
        /// prompts. A "startup" timer prompts only when the last sync failed or LastSyncDateTime is
        /// not earlier than now. Off the main page the prompt is deferred through
        /// isToPromptSyncOnReturn; on it, the purple button is shown on the main thread over the
        /// normal panel color in either mode. timedSyncIsQueued is cleared either way.
        /// </summary>
        private async Task SyncData(string syncTimerName) {

            if (syncTimerName != "startup" || !App.Instance.IsLastSyncSuccess || !(App.Instance.LastSyncDateTime < DateTime.UtcNow)) {

                if (App.CurrentPageName != "MainPage") {
                    isToPromptSyncOnReturn = true;
                } else {
                    Device.BeginInvokeOnMainThread(() => {
                        StatusDisplay(AppStrings.TapHereToSyncData, panelBackgroundColor, Color.Purple);
                    });
                }
            }
            timedSyncIsQueued = false;
        }

        /// <summary>
        /// Called from OnAppearing when a timer fired while another page was showing. It shows the
        /// deferred prompt and clears the flag so the prompt appears once.
        /// </summary>
        private async Task HandleMissedSyncPrompt() {
            StatusDisplay(AppStrings.TapHereToSyncData, panelBackgroundColor, Color.Purple);
            isToPromptSyncOnReturn = false;
        }


        /// <summary> Builds the item template of the custom message menu panel. </summary>
        private DataTemplate CreateCustomMessageMenuTemplate()
        {
            // Each generated cell carries the status row's long-press menu. Every entry goes to
            // ContextAction_Clicked, where the "___" separator is ignored and the rest are routed
            // by parameter.
            return new DataTemplate(() =>
            {
                var cell = new ViewCell();
                cell.ContextActions.Add(this.CreateContextAction("demote", "demote"));
                cell.ContextActions.Add(this.CreateContextAction("sync", "sync"));
                cell.ContextActions.Add(this.CreateContextAction("___", "___________________________"));
                cell.ContextActions.Add(this.CreateContextAction("terms", "show terms only"));
                cell.ContextActions.Add(this.CreateContextAction("grammar", "show grammar only"));
                cell.ContextActions.Add(this.CreateContextAction("authordate", "sort with authors by date"));
                cell.ContextActions.Add(this.CreateContextAction("authortype", "sort with authors by type"));
                cell.ContextActions.Add(this.CreateContextAction("all", "show all"));

                var panel = new StackLayout
                {
                    Margin = new Thickness(0),
                    HeightRequest = 36,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };
                panel.SetBinding(VisualElement.BackgroundColorProperty, "PanelBackgroundColor");

                // The button carries the status text itself and binds to CustomMenuMessageItem
                // properties; its clicks go to SyncButton_Clicked.
                var refreshButton = new Button
                {
                    Margin = new Thickness(0, 3),
                    Padding = new Thickness(3, 0),
                    CornerRadius = 3,
                    HeightRequest = 28,
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.Center
                };
                AutomationProperties.SetHelpText(refreshButton, "Refresh");
                refreshButton.SetBinding(VisualElement.BackgroundColorProperty, "ButtonBackgroundColor");
                refreshButton.Clicked += SyncButton_Clicked;
                refreshButton.SetBinding(Button.FontSizeProperty, "ButtonFontSize");
                refreshButton.SetBinding(View.HorizontalOptionsProperty, "HorizontalAlignment");
                refreshButton.SetBinding(VisualElement.IsVisibleProperty, "IsRefreshButtonVisible");
                refreshButton.SetBinding(Button.TextProperty, "RefreshPanelMessage");

                panel.Children.Add(refreshButton);
                cell.View = panel;
                return cell;
            });
        }

        /// <summary>
        /// Builds one status-menu entry. The parameter, not the text, is what ContextAction_Clicked
        /// matches.
        /// </summary>
        private MenuItem CreateContextAction(string parameter, string text)
        {
            var menuItem = new MenuItem
            {
                CommandParameter = parameter,
                Text = text
            };
            menuItem.Clicked += ContextAction_Clicked;
            return menuItem;
        }

        /// <summary>
        /// Plain holder of the status row's visual state with no change notification, which is why
        /// StatusDisplay swaps the row instead of relying on bindings to update.
        /// </summary>
        public class CustomMenuMessageItem
        {
            public Color PanelBackgroundColor { get; set; }

            public Color ButtonBackgroundColor { get; set; }

            public string RefreshPanelMessage { get; set; }

            public bool IsRefreshButtonVisible { get; set; }

            public double ButtonFontSize { get; set; }

            public LayoutOptions HorizontalAlignment { get; set; }
        }

        /// <summary>
        /// A variant of the status-row template. Its menu opens with a "header" entry that
        /// ContextAction_Clicked ignores, lists the sort options and ends with a separator and
        /// "synchronize data", with no demote entry. The panel and button bind the same
        /// CustomMenuMessageItem properties.
        /// </summary>
        private DataTemplate CreateSortHeaderTemplate()
        {
            return new DataTemplate(() =>
            {
                var cell = new ViewCell();

                var headerItem = new MenuItem { CommandParameter = "header", Text = "            SORT ITEMS BY  ➤ " };
                headerItem.Clicked += ContextAction_Clicked;
                cell.ContextActions.Add(headerItem);

                var termsItem = new MenuItem { CommandParameter = "terms", Text = "show terms only" };
                termsItem.Clicked += ContextAction_Clicked;
                cell.ContextActions.Add(termsItem);

                var grammarItem = new MenuItem { CommandParameter = "grammar", Text = "show grammar only" };
                grammarItem.Clicked += ContextAction_Clicked;
                cell.ContextActions.Add(grammarItem);

                var authorDateItem = new MenuItem { CommandParameter = "authordate", Text = "sort with authors by date" };
                authorDateItem.Clicked += ContextAction_Clicked;
                cell.ContextActions.Add(authorDateItem);

                var authorTypeItem = new MenuItem { CommandParameter = "authortype", Text = "sort with authors by type" };
                authorTypeItem.Clicked += ContextAction_Clicked;
                cell.ContextActions.Add(authorTypeItem);

                var allItem = new MenuItem { CommandParameter = "all", Text = "show all" };
                allItem.Clicked += ContextAction_Clicked;
                cell.ContextActions.Add(allItem);

                var separatorItem = new MenuItem { CommandParameter = "___", Text = "___________________________" };
                separatorItem.Clicked += ContextAction_Clicked;
                cell.ContextActions.Add(separatorItem);

                var syncItem = new MenuItem { CommandParameter = "sync", Text = "synchronize data" };
                syncItem.Clicked += ContextAction_Clicked;
                cell.ContextActions.Add(syncItem);

                var panel = new StackLayout
                {
                    Margin = new Thickness(0),
                    HeightRequest = 36,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };
                panel.SetBinding(VisualElement.BackgroundColorProperty, new Binding("PanelBackgroundColor"));

                var refreshButton = new Button
                {
                    Margin = new Thickness(0, 3),
                    Padding = new Thickness(3, 0),
                    CornerRadius = 3,
                    HeightRequest = 28,
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.Center
                };
                AutomationProperties.SetHelpText(refreshButton, "Refresh");
                refreshButton.SetBinding(VisualElement.BackgroundColorProperty, new Binding("ButtonBackgroundColor"));
                refreshButton.Clicked += SyncButton_Clicked;
                refreshButton.SetBinding(Button.FontSizeProperty, new Binding("ButtonFontSize"));
                refreshButton.SetBinding(View.HorizontalOptionsProperty, new Binding("HorizontalAlignment"));
                refreshButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsRefreshButtonVisible"));
                refreshButton.SetBinding(Button.TextProperty, new Binding("RefreshPanelMessage"));

                panel.Children.Add(refreshButton);
                cell.View = panel;
                return cell;
            });
        }

        private sealed partial class EntryTemplateLoader
        {
            /// <summary>
            /// The owning page, which supplies the PropList_Clicked handler for the menu items and
            /// the resources searched first.
            /// </summary>
            private readonly MainPage root;

            internal EntryTemplateLoader(MainPage root)
            {
                this.root = root;
            }

            /// <summary>
            /// Menu entries come from the actions array in order. The two underscore entries are
            /// separators that PropList_Clicked ignores. Each item's CommandParameter binds to ".",
            /// so the handler receives the row's PropItem.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();

                string[] actions =
                {
                    "Add to Favorites",
                    "Add to Tentatives",
                    "___________",
                    "Comment",
                    "Copy",
                    "Delete",
                    "Edit",
                    "Like",
                    "___________",
                    "List All",
                    "List Favorites",
                    "List Tentatives"
                };
                foreach (var text in actions)
                {
                    var item = new MenuItem();
                    item.Clicked += root.PropList_Clicked;
                    item.SetBinding(MenuItem.CommandParameterProperty, ".");
                    item.Text = text;
                    cell.ContextActions.Add(item);
                }

                var grid = new Grid
                {
                    Margin = new Thickness(1, 12, 1, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // Four auto-height rows: the header, then the Entry, Proposed and Remarks lines.
                for (int i = 0; i < 4; i++)
                {
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                }

                var header = new Grid { Margin = new Thickness(0, 3) };
                Grid.SetRow(header, 0);
                // The header's color follows ProposalType through StringToColorConverter. Its
                // columns hold the caption, the like count (28 wide) and the like icon (16 wide).
                header.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("ProposalType", BindingMode.OneWay, (IValueConverter)FindResource("StringToColorConverter")));
                header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(28) });
                header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(16) });

                var titleLabel = new Label
                {
                    Margin = new Thickness(3, 2),
                    Style = (Style)FindResource("SmallTextFontStyle"),
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(titleLabel, 0);
                titleLabel.SetBinding(Label.TextProperty, "BindingH1Text");
                header.Children.Add(titleLabel);

                var likeCountLabel = new Label
                {
                    Margin = new Thickness(0, 3),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    LineBreakMode = LineBreakMode.NoWrap,
                    Style = (Style)FindResource("TinyTextFontStyle"),
                    TextColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(likeCountLabel, 1);
                likeCountLabel.SetBinding(Label.TextProperty, "BindingLikeCountLabel");
                header.Children.Add(likeCountLabel);

                var likeImage = new Image
                {
                    Margin = new Thickness(0, 3, 2, 0),
                    MinimumHeightRequest = 16d
                };
                Grid.SetColumn(likeImage, 2);
                likeImage.SetBinding(Image.SourceProperty, "BindingLikeImageSource");
                header.Children.Add(likeImage);

                grid.Children.Add(header);

                grid.Children.Add(CreateDetailLabel(1, "Entry:  ", "ProposalEntry"));
                grid.Children.Add(CreateDetailLabel(2, "Proposed:  ", "ProposedSolution"));
                grid.Children.Add(CreateDetailLabel(3, "Remarks:  ", "ProposalRemarks"));

                cell.View = grid;
                return cell;
            }

            /// <summary>
            /// Builds one detail line in the given grid row: a dark red caption span followed by a
            /// span bound to path.
            /// </summary>
            private Label CreateDetailLabel(int row, string caption, string path)
            {
                var label = new Label
                {
                    Margin = new Thickness(3, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    Style = (Style)FindResource("SmallTextFontStyle"),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetRow(label, row);

                var formattedText = new FormattedString();
                formattedText.Spans.Add(new Span { Text = caption, TextColor = Color.DarkRed });
                var valueSpan = new Span();
                valueSpan.SetBinding(Span.TextProperty, path);
                formattedText.Spans.Add(valueSpan);
                label.FormattedText = formattedText;

                return label;
            }

            /// <summary>
            /// Same lookup order as the page's FindResource, but searching root's resources first.
            /// </summary>
            private object FindResource(string key)
            {
                if (root.Resources != null && root.Resources.TryGetValue(key, out var value))
                    return value;
                return Application.Current.Resources[key];
            }
        }

        #region Data Template Selector

        #region One Type DT

        /// <summary>
        /// Template for question rows: a brown card with the caption row, then Title
        /// (ProposalEntry) and Question (ProposedSolution) bands across all three columns. Its menu
        /// offers Copy, Edit, Like and Reply, and Reply makes PropList_Clicked open
        /// ReplyAndCommentPage in reply mode.
        /// </summary>
        private DataTemplate CreateListItemDataTemplate()
        {
            #region List View
            
            // Create DT for List View
            DataTemplate listItemDataTemplate = new DataTemplate(() =>
            {
                var menuItemContextCopyValue = new MenuItem();
                menuItemContextCopyValue.Clicked += PropList_Clicked;
                menuItemContextCopyValue.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                menuItemContextCopyValue.Text = "Copy";

                var menuItemContextEditValue = new MenuItem();
                menuItemContextEditValue.Clicked += PropList_Clicked;
                menuItemContextEditValue.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                menuItemContextEditValue.Text = "Edit";

                var menuItemContextLikeValue = new MenuItem();
                menuItemContextLikeValue.Clicked += PropList_Clicked;
                menuItemContextLikeValue.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                menuItemContextLikeValue.Text = "Like";

                var menuItemContextResponseValue = new MenuItem();
                menuItemContextResponseValue.Clicked += PropList_Clicked;
                menuItemContextResponseValue.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                menuItemContextResponseValue.Text = "Reply";

                var grid = new Grid
                {
                    Margin = new Thickness(1, 12, 1, 0),
                    BackgroundColor = Color.Brown,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
                },
                    ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength (28, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength (16, GridUnitType.Absolute) }
                }
                };

                var labelHeader = new Label
                {
                    Style = FindStyle("SmallTextFontStyle"),
                    LineBreakMode = LineBreakMode.NoWrap,
                    Text = String.Empty, //This is title
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.Center
                };
                labelHeader.SetBinding(Label.TextProperty, "BindingH1Text");
                labelHeader.Margin = new Thickness(3d, 2d);
                grid.Children.Add(labelHeader, 0, 0);


                // Create & Add Count Label to grid
                var likeCountLabel = new Label
                {
                    Style = FindStyle("TinyTextFontStyle"),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    LineBreakMode = LineBreakMode.NoWrap,
                    Text = String.Empty, //This is like and response count string
                    TextColor = Color.White,
                    VerticalTextAlignment = TextAlignment.End
                };
                likeCountLabel.SetBinding(Label.TextProperty, "BindingLikeCountLabel");
                likeCountLabel.Margin = new Thickness(0, 3d);
                grid.Children.Add(likeCountLabel, 1, 0);


                // Create & Add Complementary image to grid
                var likeImage = new Image
                {
                    Margin = new Thickness(0, 6, 2, 0),
                    MinimumHeightRequest = 16
                };
                likeImage.SetBinding(Image.SourceProperty, "BindingLikeImageSource");
                grid.Children.Add(likeImage, 2, 0);


                // Create & Add Complementary StackLayout to grid
                var stackLayoutComplementContent_Question = new StackLayout
                {
                    Margin = new Thickness(0, -3),
                    BackgroundColor = Color.PowderBlue
                };
                // Add content label of this row
                var labelChangableComplementContentIndicator_Question = new Label
                {
                    Margin = new Thickness(3, 0),
                    Style = FindStyle("SmallTextFontStyle"),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.Start,

                    FormattedText = new FormattedString
                    {
                        Spans =
                        {
                            new Span{ Text = "Title:  ", TextColor = Color.DarkRed },
                            new Span{ }
                        }
                    }
                };

                Span spanLabelChangableComplementContentIndicator_Question = labelChangableComplementContentIndicator_Question.FormattedText.Spans[1];
                spanLabelChangableComplementContentIndicator_Question.SetBinding(Span.TextProperty, "ProposalEntry");
                stackLayoutComplementContent_Question.Children.Add(labelChangableComplementContentIndicator_Question);

                // The four-number Add takes left, right, top and bottom, with right and bottom
                // exclusive: columns 0 to 2, row 1 only.
                grid.Children.Add(stackLayoutComplementContent_Question, 0, 3, 1, 2);


                // Create & Add Complementary StackLayout to grid
                var stackLayoutComplementContent_Response = new StackLayout
                {
                    Margin = new Thickness(0, -3),
                    BackgroundColor = Color.Cornsilk
                };
                // Add content label of this row
                var labelChangableComplementContentIndicator_Response = new Label
                {
                    Margin = new Thickness(3),
                    Style = FindStyle("SmallTextFontStyle"),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.Start,

                    FormattedText = new FormattedString
                    {
                        Spans =
                        {
                            new Span{ Text = "Question:  ", TextColor = Color.DarkRed },
                            new Span{ }
                        }
                    }
                };

                Span spanLabelChangableComplementContentIndicator_Response = labelChangableComplementContentIndicator_Response.FormattedText.Spans[1];
                spanLabelChangableComplementContentIndicator_Response.SetBinding(Span.TextProperty, "ProposedSolution");
                stackLayoutComplementContent_Response.Children.Add(labelChangableComplementContentIndicator_Response);

                // Same column span, in row 2.
                grid.Children.Add(stackLayoutComplementContent_Response, 0, 3, 2, 3);


                return new ViewCell
                {
                    ContextActions = { menuItemContextCopyValue, menuItemContextEditValue, menuItemContextLikeValue, menuItemContextResponseValue },
                    View = grid
                };
            });

            #endregion

            return listItemDataTemplate;
        }

        #endregion

        #endregion

		/// <summary>
		/// Template for comment and reply rows; each cell is built by CreatePropListCell.
		/// </summary>
		private DataTemplate CreatePropListItemTemplate()
		{
			return new DataTemplate(CreatePropListCell);
		}

		/// <summary>
		/// Comment and reply cell. Column 0 is 16 wide and left empty, so the content starts 16
		/// units in under its entry. BindingH2Text, set by DoBinding to "Comment:  " or "Reply:  ",
		/// heads the ProposedSolution text. Its menu offers Copy, Delete, Edit and Like.
		/// </summary>
		private ViewCell CreatePropListCell()
		{
			var cell = new ViewCell();
			cell.ContextActions.Add(CreatePropListMenuItem("Copy"));
			cell.ContextActions.Add(CreatePropListMenuItem("Delete"));
			cell.ContextActions.Add(CreatePropListMenuItem("Edit"));
			cell.ContextActions.Add(CreatePropListMenuItem("Like"));

			var grid = new Grid
			{
				Margin = new Thickness(1, 0, 1, 0),
				BackgroundColor = Color.PowderBlue,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(16) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(28) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(16) });

			var titleLabel = new Label
			{
				Margin = new Thickness(0, 9, 3, 0),
				LineBreakMode = LineBreakMode.NoWrap,
				Style = FindStyle("SmallTextFontStyle"),
				TextColor = Color.Blue,
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetRow(titleLabel, 0);
			Grid.SetColumn(titleLabel, 1);
			titleLabel.SetBinding(Label.TextProperty, "BindingH1Text");
			grid.Children.Add(titleLabel);

			var likeCountLabel = new Label
			{
				Margin = new Thickness(0, 8, 0, 0),
				HorizontalOptions = LayoutOptions.EndAndExpand,
				LineBreakMode = LineBreakMode.NoWrap,
				Style = FindStyle("TinyTextFontStyle"),
				TextColor = Color.Black,
				VerticalTextAlignment = TextAlignment.Center
			};
			Grid.SetRow(likeCountLabel, 0);
			Grid.SetColumn(likeCountLabel, 2);
			likeCountLabel.SetBinding(Label.TextProperty, "BindingLikeCountLabel");
			grid.Children.Add(likeCountLabel);

			var likeImage = new Image
			{
				Margin = new Thickness(0, 12, 3, 0),
				MinimumHeightRequest = 16
			};
			Grid.SetRow(likeImage, 0);
			Grid.SetColumn(likeImage, 3);
			likeImage.SetBinding(Image.SourceProperty, "BindingLikeImageSource");
			grid.Children.Add(likeImage);

			var solutionLayout = new StackLayout
			{
				Margin = new Thickness(0, 0, 2, 2),
				BackgroundColor = Color.Cornsilk
			};
			Grid.SetRow(solutionLayout, 1);
			Grid.SetColumn(solutionLayout, 1);
			Grid.SetColumnSpan(solutionLayout, 3);

			var solutionLabel = new Label
			{
				Margin = new Thickness(3),
				HorizontalOptions = LayoutOptions.Start,
				Style = FindStyle("SmallTextFontStyle"),
				TextColor = Color.Black,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			var headingSpan = new Span { TextColor = Color.DarkRed };
			headingSpan.SetBinding(Span.TextProperty, "BindingH2Text");
			var solutionSpan = new Span();
			solutionSpan.SetBinding(Span.TextProperty, "ProposedSolution");
			var formattedText = new FormattedString();
			formattedText.Spans.Add(headingSpan);
			formattedText.Spans.Add(solutionSpan);
			solutionLabel.FormattedText = formattedText;
			solutionLayout.Children.Add(solutionLabel);
			grid.Children.Add(solutionLayout);

			cell.View = grid;
			return cell;
		}

		/// <summary>
		/// Menu entry for these cells. Like the other templates, it binds CommandParameter to the
		/// row item and sends clicks to PropList_Clicked.
		/// </summary>
		private MenuItem CreatePropListMenuItem(string text)
		{
			var item = new MenuItem();
			item.Clicked += PropList_Clicked;
			item.SetBinding(MenuItem.CommandParameterProperty, ".");
			item.Text = text;
			return item;
		}

		/// <summary>
		/// Same lookup order as FindResource, but the result is cast to Style, so a resource under
		/// the key that is not a Style throws InvalidCastException.
		/// </summary>
		private Style FindStyle(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return (Style)value;
			return (Style)Application.Current.Resources[key];
		}
    }

    /// <summary>
    /// One Contributors row. EntryType defaults to "author" and the TOTAL row uses "count";
    /// CreateAuthorCell colors rows from it. ToString gives "name =&gt; count".
    /// </summary>
    public class AuthorInfo
    {
        public string AuthorName { get; set; }
        public string ContribCount { get; set; } 
        public override string ToString()
        {
            return AuthorName + " => " + ContribCount;
        }

        public string EntryType { get; set; } = "author";
    }
}
