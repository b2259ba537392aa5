using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using WelsaLin.Com.QUAVITO.Constants;
using WelsaLin.Com.QUAVITO.Data;
using WelsaLin.Com.QUAVITO.Extensions;
using WelsaLin.Com.QUAVITO.Models;
using WelsaLin.Com.QUAVITO.Settings;
using WelsaLin.Com.QUAVITO.Utilities;
using WelsaLin.Com.QUAVITO.ViewModels;
using Plugin.LatestVersion;
using Plugin.SimpleAudioPlayer;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelsaLin.Com.QUAVITO.Views
{
    /// <summary> Main Page for both UWP and Xamarin.Forms. </summary>
    /// <seealso cref="TabbedPage"/>
    public partial class MainPage : TabbedPage
    {
        /// <summary>
        /// Runs the one-time database check and demo seeding, then the panel, admin tools, start-up
        /// sync, tips and any missed sync prompt, in that order.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Subscribed on each appearance; incoming notifications are routed to
            // OnMessageReceived.
            MessagingCenter.Subscribe<object, string>(this, CONSTANT.MessagingCenterNotificationKey, OnMessageReceived);

            App.CurrentPageName = "MainPage";
            Activity.Stack.Push(new ActivityInfo("MainPage", DateTime.UtcNow));

            // first run DB check
            if (App.Instance.IsStartUp)
            {
                // Cleared before the first await so that a second OnAppearing during the check
                // does not run the database check and migration again.
                App.Instance.IsStartUp = false;

                var checkStatus = await Data.Database.CheckDatabase(true).ConfigureAwait(true);

                try
                {
                    // The stored column count plus 10 must equal the number of public properties
                    // on PropItem; any other count deletes the table and clears the demo flag so
                    // sample entries are added again below.
                    if (checkStatus.Tables.ContainsKey("PropItem") && checkStatus.Tables["PropItem"].Count + 10 != typeof(PropItem).GetProperties()?.Length)
                    {
                        // database is from older version, kill it with fire!
                        await DatabaseSettings.Instance.DeleteTable("PropItem").ConfigureAwait(true);
                        AppSettings.IsDemoDataAdded = false;
                    }
                }
                catch { /* whatever, don't deal with it now */ }

                // The flag is only set once AddDemo reports at least 2 added entries, so a partial
                // insert is retried on the next start-up.
                if (!AppSettings.IsDemoDataAdded)
                {
                    // add demo data if needed
                    if (await MyItemDatabase.Instance.AddDemo().ConfigureAwait(true) >= 2)
                    {
                        AppSettings.IsDemoDataAdded = true;
                    }
                }
            }

            // Rebuilt on every appearance so the panel colour follows the current admin setting.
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

            if (AppSettings.IsAdminModeEnabled)
            {
                if (!isSimpleAudioPlayerLoaded)
                {
                    // The audio player is never created on UWP, so on that platform audioPlayer
                    // stays unset even though the loaded flag becomes true.
                    if (Device.RuntimePlatform != "UWP")
                    {
                        audioPlayer = CrossSimpleAudioPlayer.Current;
                        audioPlayer.Load("Audio/Ding.mp3");
                    }

                    isSimpleAudioPlayerLoaded = true;
                }

                // The admin item is inserted only when the first toolbar item is not already
                // "admin", so repeated appearances do not add duplicates. This reads
                // ToolbarItems[0], so at least one toolbar item must exist here.
                if (ToolbarItems[0].Text != "admin")
                {
                    adminToolBarItem = new ToolbarItem
                    {
                        Text = "admin",
                        Order = ToolbarItemOrder.Secondary
                    };
                    ToolbarItems.Insert(0, adminToolBarItem);
                }

                if (adminToolBarItem != null)
                {
                    // Subscribed on every appearance of an admin session while the item exists.
                    adminToolBarItem.Clicked += AdminToolBarItem_Clicked;
                }

                MenuMessageItem.PanelBackgroundColor = adminPanelBackgroundColor;
                // Reassigning the same item raises a collection Replace notification, which makes
                // the panel rebind and pick up the new background colour.
                this.CustomMenuMessageBinding[0] = MenuMessageItem;
                // Cleared here so that admin sessions skip the start-up sync below.
                isPageStartup = false;
                await this.RefreshItems(false, false).ConfigureAwait(true);
            }
            else
            {
                DemoteAdmin(true);
            }

            if (isPageStartup)
            {
                await ManageStartupSync().ConfigureAwait(true);
            }

            await DisplayTipMessages().ConfigureAwait(true);

            if (isToPromptSyncOnReturn)
            {
                await HandleMissedSyncPrompt().ConfigureAwait(true);
            }

            // 1800 seconds is 30 minutes; the sort tip shows only when the last sync is older than
            // that and the tip has not been marked as shown.
            if (DateTime.UtcNow.Subtract(App.Instance.LastSyncDateTime).TotalSeconds > 1800 && !AppSettings.IsTapHoldForSortingTipMessageShown)
            {
                StatusDisplay("TIP: Tap & Hold blank area for SORT menu ➤", Color.Teal);
            }
        }

        /// <summary> Builds the item template of the custom message menu panel. </summary>
        private DataTemplate CreateCustomMessageMenuTemplate()
        {
            // Each cell carries the full context-action list. Its panel and refresh button are
            // bound to the properties of CustomMenuMessageItem by name.
            return new DataTemplate(() =>
            {
                var cell = new ViewCell();
                cell.ContextActions.Add(this.CreateContextAction("demote", "demote"));
                cell.ContextActions.Add(this.CreateContextAction("sync", "sync"));
                // This separator action is a real menu item with parameter "___", so it still
                // raises ContextAction_Clicked when chosen.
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
        /// The parameter is what ContextAction_Clicked receives as CommandParameter; the text is
        /// only the label.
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
        /// Binding source for one message panel cell. It raises no change notifications, so changed
        /// values reach the view only when the item is replaced in the collection.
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
    }
}
