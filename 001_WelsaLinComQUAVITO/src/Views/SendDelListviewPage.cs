/*
 * A Xamarin.Forms page that lists the proposal items kept in the local item database and lets the
 * user select rows and then delete them or submit them to the cloud. The constructor builds the
 * whole layout in code. Each Appearing reloads the rows through UpdateListViewBinding and attaches
 * the toolbar handlers, and Disappearing detaches them. The delete and submit handlers read the
 * IsSelected flags on ListItems, act on the chosen items, then reload the list. Once the demo flag
 * is set, the list is filled with demo items instead, and delete and submit stop before changing
 * any data. The nested CustomCell draws each row and sends its Edit context action back to the
 * page's EditItem.
 */
using WelsaLin.Com.QUAVITO.CloudData;
using WelsaLin.Com.QUAVITO.Converters;
using WelsaLin.Com.QUAVITO.Controls;
using WelsaLin.Com.QUAVITO.Data;
using WelsaLin.Com.QUAVITO.Extensions;
using WelsaLin.Com.QUAVITO.Models;
using WelsaLin.Com.QUAVITO.Services;
using WelsaLin.Com.QUAVITO.Settings;
using WelsaLin.Com.QUAVITO.Strings;
using WelsaLin.Com.QUAVITO.Utilities;
using WelsaLin.Com.QUAVITO.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using RadioButton = WelsaLin.Com.QUAVITO.Controls.RadioButton;

namespace WelsaLin.Com.QUAVITO.Views
{
    public class SendDelListviewPage : ContentPage
    {
        /// <summary>
        /// Wraps headerMessagePanel. It is shown for the submit hint and the demo info, and hidden
        /// whenever the empty-list panel is shown.
        /// </summary>
        ScrollView messageScrollView;
        StackLayout headerMessagePanel;
        StackLayout radioButtonsGroupPanel;
        Label headerMessageLabel;  
        /// <summary>
        /// Holds the empty-list message with its two tappable links. It is made visible only when
        /// there are no rows.
        /// </summary>
        StackLayout noItemsMessagePanel;
        Label noItemsMessageLabel;
        /// <summary>
        /// Summary line in the blue header strip, for example "Total items: 3   To submit: 2".
        /// UpdateListViewBinding rewrites it on every reload.
        /// </summary>
        Label pageHeaderInfo;

        protected Xamarin.Forms.ListView SendDelListview { get; set; }

        /// <summary>
        /// Created at declaration so the constructor can bind it as ItemsSource. Reloads clear and
        /// refill this same instance rather than replacing it, so the ListView keeps observing it
        /// through its collection-change notifications.
        /// </summary>
        protected ObservableCollection<ListViewModel> ListItems { get; set; } = new ObservableCollection<ListViewModel>();

        ActivityIndicator BusyIndicator { get; set; }

        /// <summary>
        /// Filled only in admin mode, by CreateRadioButtonsGroup. Otherwise it stays empty and
        /// SetRadioButtons loops over nothing.
        /// </summary>
        List<RadioButton> radioButtons = new List<RadioButton>();
        Button selectButton;

        ToolbarItem homeToolBarItem, sendToolBarItem, delToolBarItem, demoToolBarItem;
        /// <summary>
        /// Set to true by RunDemo, and nothing in this class sets it back. While true, the list
        /// loads demo items, and the delete and submit paths show alerts instead of touching the
        /// database or the cloud.
        /// </summary>
        bool isDemoShow;
        /// <summary>
        /// True only when the page was constructed with mode "submit". The Appearing handler reads
        /// it to show the tap-to-submit hint.
        /// </summary>
        readonly bool IsSubmitShow;

        public SendDelListviewPage(string mode = null)
        {
            // Records a named, UTC-stamped entry on the activity stack. The delete and submit
            // handlers push the same entry each time they run.
            Activity.Stack.Push(new ActivityInfo("SendDelListviewPage", DateTime.UtcNow));

            // Loading is driven by these event handlers, not by the OnAppearing override, which
            // only calls the base method.
            Appearing += SendDelListviewPage_Appearing;
            Disappearing += SendDelListviewPage_Disappearing;

            // The default null mode, or any other string, leaves this false.
            IsSubmitShow = mode == "submit";

            // for accessibility
            AutomationProperties.SetIsInAccessibleTree(this, true);
            AutomationProperties.SetHelpText(this, "Back");

            // Assign page ToolbarItems

            homeToolBarItem = new ToolbarItem
            {
                Text = "home",
                IconImageSource = Device.RuntimePlatform == "UWP" ? "Assets/Icons/home.png" : "home",
                Priority = 1,
                Order = ToolbarItemOrder.Primary
            };
            this.ToolbarItems.Add(homeToolBarItem);

            // On UWP the icons are loaded by file path under Assets/Icons. Other platforms use the
            // bare resource name.
            sendToolBarItem = new ToolbarItem
            {
                Text = "submit",
                IconImageSource = (Device.RuntimePlatform == "UWP" ? "Assets/Icons/send.png" : "send"),
                Priority = 1,
                Order = ToolbarItemOrder.Primary
            };
            this.ToolbarItems.Add(sendToolBarItem);

            delToolBarItem = new ToolbarItem
            {
                Text = "delete",
                IconImageSource = Device.RuntimePlatform == "UWP" ? "Assets/Icons/delete.png" : "delete",
                Priority = 1,
                Order = ToolbarItemOrder.Primary
            };
            this.ToolbarItems.Add(delToolBarItem);

            // A secondary-order item has no icon and appears in the overflow menu, not beside the
            // three primary icons.
            demoToolBarItem = new ToolbarItem
            {
                Text = "demo",
                Order = ToolbarItemOrder.Secondary
            };
            this.ToolbarItems.Add(demoToolBarItem);

            Title = "Listing";

            // Text for the hint and demo-info area. Later code sets it, or clears it to an empty
            // string, before showing or hiding messageScrollView.
            headerMessageLabel = new Label
            {
                Margin = new Thickness(6),
                VerticalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Black,
                Style = (Style)Application.Current.Resources["SmallTextFontStyle"],
            };

            pageHeaderInfo = new Label
            {
                Margin = new Thickness(6),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Style = (Style)Application.Current.Resources["SmallTextFontStyle"]
            };

            noItemsMessageLabel = new Label
            {
                Margin = new Thickness(6),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Black,
                Style = (Style)Application.Current.Resources["SmallTextFontStyle"],
            };

            // Builds the empty-list message from mixed spans. Two spans carry their own tap
            // recognizers, so only the underlined text is tappable.
            FormattedString cFormattedString = new FormattedString();
            cFormattedString.Spans.Add(new Span
            {
                Text = AppStrings.NoItemsToShowHere,
                ForegroundColor = Color.Black
            });
            cFormattedString.Spans.Add(new Span
            {
                Text = AppStrings.UseItemsEditorPage,
                TextColor = Color.Blue,
                TextDecorations = TextDecorations.Underline,
                GestureRecognizers = { new TapGestureRecognizer
                {
                    // Opens the contribution page where new entries are created. The user can
                    // return to this page afterwards.
                    Command = new Xamarin.Forms.Command(async () =>
                    {
                        await Navigation.PushAsync(new ContributionPage());
                    }),
                } }
            });
            cFormattedString.Spans.Add(new Span
            {
                Text = AppStrings.ToAddSomeEntries
            });
            cFormattedString.Spans.Add(new Span
            {
                Text = "\n\nAlternatively, if you want to learn how the Listing on this page works, ",
                ForegroundColor = Color.Black
            });
            cFormattedString.Spans.Add(new Span
            {
                Text = "tap here",
                TextColor = Color.Blue,
                TextDecorations = TextDecorations.Underline,
                GestureRecognizers = { new TapGestureRecognizer
                {
                    // Runs the same demo as the overflow "demo" toolbar item.
                    Command = new Xamarin.Forms.Command(async () =>
                    {
                        await RunDemo();
                    }),
                } }
            });
            cFormattedString.Spans.Add(new Span
            {
                Text = " for a quick demo."
            });
            noItemsMessageLabel.FormattedText = cFormattedString;

            SendDelListview = new Xamarin.Forms.ListView
            {
                Margin = new Thickness(0, 3, 0, 0),
            };

            SendDelListview.ItemsSource = ListItems;

            // Passing the type makes the ListView create a new CustomCell for each visible row.
            // Each cell's BindingContext is the ListViewModel of that row.
            SendDelListview.ItemTemplate = new DataTemplate(typeof(CustomCell));

            // Tapping a row toggles its selection; see ListView_ItemTapped.
            SendDelListview.ItemTapped += ListView_ItemTapped;

            // Hidden at first. It is handed to ActivityIndicatorScope while SubmitItems runs.
            // Scale 4 enlarges it on top of the platform-specific size request.
            BusyIndicator = new ActivityIndicator()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = false,
                Scale = 4,
                WidthRequest = (Device.RuntimePlatform == "UWP" ? 400 : 100),
                HeightRequest = (Device.RuntimePlatform == "UWP" ? 400 : 100)
            };

            // Hidden until UpdateSelectionMode finds more than two rows.
            selectButton = new Button
            {
                Margin = new Thickness(0, 10),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Text = "select/deselect",
                BackgroundColor = Color.Gold,
                TextColor = Color.Black,
                IsVisible = false
            };

            StackLayout normalPanel = new StackLayout
            {
                Padding = new Thickness(10),
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            StackLayout headerStackPanel = new StackLayout
            {
                BackgroundColor = Color.SteelBlue,
                HeightRequest = 36,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            // The admin setting is read only here, at construction. In admin mode the header gets
            // an indented info label plus a gold N/T radio group. Otherwise the info label fills
            // the strip alone.
            if (QUAVITO.Settings.AppSettings.IsAdminModeEnabled)
            {
                StackLayout headerContextPanel = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(100, 0, 0, 0)
                };
                headerContextPanel.Children.Add(pageHeaderInfo);

                radioButtonsGroupPanel = new StackLayout
                {
                    WidthRequest = 100,
                    BackgroundColor = Color.Gold,
                    HorizontalOptions = LayoutOptions.End,
                    Orientation = StackOrientation.Horizontal
                };
                headerStackPanel.Children.Add(headerContextPanel);
                headerStackPanel.Children.Add(radioButtonsGroupPanel);

                // Must run after radioButtonsGroupPanel is created, because it adds its buttons to
                // that panel.
                CreateRadioButtonsGroup();
            }
            else
            {
                headerStackPanel.Children.Add(pageHeaderInfo);
            }
            normalPanel.Children.Add(headerStackPanel);


            noItemsMessagePanel = new StackLayout()
            {
                IsVisible = false
            };
            BoxView aBoxView = new BoxView
            {
                BackgroundColor = Color.Silver,
                HeightRequest = 1.2,
                HorizontalOptions = LayoutOptions.Fill
            };
            noItemsMessagePanel.Children.Add(noItemsMessageLabel);
            noItemsMessagePanel.Children.Add(aBoxView);

            BoxView anotherBoxView = new BoxView
            {
                BackgroundColor = Color.Silver,
                HeightRequest = 1.2,
                HorizontalOptions = LayoutOptions.Fill
            };

            headerMessagePanel = new StackLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            headerMessagePanel.Children.Add(headerMessageLabel);
            headerMessagePanel.Children.Add(anotherBoxView);

            // Starts hidden. The Appearing handler shows it in submit mode, and the demo paths
            // show it with the demo info.
            messageScrollView = new ScrollView()
            {
                IsVisible = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = headerMessagePanel
            };
            normalPanel.Children.Add(noItemsMessagePanel);
            normalPanel.Children.Add(messageScrollView);

            // The children stack top to bottom: header strip, empty-list panel, message area, busy
            // indicator, list, then the select/deselect button.
            normalPanel.Children.Add(BusyIndicator);
            normalPanel.Children.Add(SendDelListview);

            // With a mixed selection, it first clears every row and then inverts, so all rows end
            // up selected. Otherwise it just inverts. Example: [on, off, off] becomes all off,
            // then all on; [on, on, on] becomes all off; [off, off, off] becomes all on.
            selectButton.Clicked += (sender, e) =>
            {
                var anySelected = ListItems.Where(x => x.IsSelected == true).FirstOrDefault();
                var anyUnselected = ListItems.Where(x => x.IsSelected == false).FirstOrDefault();
                if (anySelected != null && anyUnselected != null)
                {
                    foreach (var item in ListItems)
                    {
                        item.IsSelected = false;
                    }
                }
                foreach (var x in ListItems)
                {
                    x.IsSelected = !x.IsSelected;
                }
            };

            normalPanel.Children.Add(selectButton);

            Content = normalPanel;
        }

        /// <summary>
        /// Nothing is loaded here; the Appearing event handler does that.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Reloads the rows first, then marks them for multi-select. The order matters because the
        /// reload creates new row objects. It then subscribes the toolbar handlers. Disappearing
        /// removes them again, so they do not pile up across repeated appearances.
        /// </summary>
        private async void SendDelListviewPage_Appearing(object sender, EventArgs e)
        {
            await UpdateListViewBinding();
            UpdateSelectionMode();

            // Runs after the reload, so in submit mode it hides the empty-list panel that the
            // reload may have just shown, and replaces it with the tap-to-submit hint.
            if (IsSubmitShow == true)
            {
                noItemsMessagePanel.IsVisible = false;
                headerMessageLabel.Text = AppStrings.TapOnItemsToSubmit;
                messageScrollView.IsVisible = true;
            }
            homeToolBarItem.Clicked += HomeToolBarItem_Clicked;
            sendToolBarItem.Clicked += SubmitToolBarItem_Clicked;
            delToolBarItem.Clicked += DelToolBarItem_Clicked;
            demoToolBarItem.Clicked += DemoToolBarItem_Clicked;
        }

        private void SendDelListviewPage_Disappearing(object sender, EventArgs e)
        {
            homeToolBarItem.Clicked -= HomeToolBarItem_Clicked;
            sendToolBarItem.Clicked -= SubmitToolBarItem_Clicked;
            delToolBarItem.Clicked -= DelToolBarItem_Clicked;
            demoToolBarItem.Clicked -= DemoToolBarItem_Clicked;
        }

        /// <summary>
        /// Reads either the demo items or all stored items, rebuilds ListItems with one display row
        /// per item, counts them by status, and writes the header summary. A null or empty result
        /// takes the zero-items branch.
        /// </summary>
        private async Task UpdateListViewBinding()
        {
            List<PropItem> propItems;
            if (isDemoShow == true)
            {
                propItems = await MyItemDatabase.Instance.GetDemoItemsAsync();
            }
            else
            {
                propItems = await MyItemDatabase.Instance.GetAllItemsAsync();
            }

            ListItems.Clear();
            string entryStr = string.Empty;
            int submittedCount = 0;
            int incompletedCount = 0;
            int waitingToSubmitCount = 0;
            int activeCount = 0;
            if (propItems != null && propItems.Count > 0)
            {
                foreach (PropItem anItem in propItems)
                {
                    // An item is incomplete when its entry or its proposed solution is blank, by
                    // IsBlank, or shorter than 3 characters. Example: entry "ab" makes it
                    // incomplete even if the solution is long.
                    bool isIncomplete = anItem.ProposalEntry.IsBlank() || anItem.ProposalEntry.Length < 3 || anItem.ProposedSolution.IsBlank() || anItem.ProposedSolution.Length < 3;

                    // Normalises null remarks to empty, so the Trim in the grammar case cannot
                    // throw on null.
                    if (anItem.ProposalRemarks == null)
                    {
                        anItem.ProposalRemarks = string.Empty;

                    }
                    // Only the display prefix depends on the type. Lexicon rows also show the
                    // solution after "=>". Any type not listed, including "message", gets the
                    // "Messages:" prefix.
                    switch (anItem.ProposalType)
                    {
                        case "lexicon":
                            entryStr = "translation: " + anItem.ProposalEntry + " => " + anItem.ProposedSolution;

                            break;
                        case "grammar":
                            entryStr = "grammar: " + anItem.ProposalEntry;
                            if (isIncomplete == false)
                            {
                                // Grammar entries have an extra requirement: non-blank remarks,
                                // unless the item is already incomplete.
                                isIncomplete = anItem.ProposalRemarks.Trim().IsBlank();
                            }
                            break;
                        case "question":
                            entryStr = "question: " + anItem.ProposalEntry;

                            break;
                        case "reply":
                            entryStr = "reply: " + anItem.ProposalEntry;

                            break;
                        case "comment":
                            entryStr = "comment: " + anItem.ProposalEntry;
                            break;
                        case "oronotes":
                            entryStr = "OroNotes: " + anItem.ProposalEntry;
                            break;
                        default:
                            entryStr = "Messages: " + anItem.ProposalEntry;

                            break;
                    }
                    // The pre-increment numbers the rows "1.", "2.", and so on. activeCount
                    // therefore ends equal to ListItems.Count.
                    ListItems.Add(new ListViewModel { SequenceNumber = string.Format("{0}.", ++activeCount), ProposalEntry = entryStr, EntryType = anItem.ProposalType, MyItem = anItem, IsSubmitted = anItem.IsSubmitted, IsIncomplete = isIncomplete });
                    // These counters are independent: one item can count as both submitted and
                    // incomplete. Only items that are neither count as waiting to submit.
                    if (anItem.IsSubmitted == true)
                    {
                        submittedCount += 1;
                    }
                    if (isIncomplete == true)
                    {
                        incompletedCount += 1;
                    }
                    if (anItem.IsSubmitted == false && isIncomplete == false)
                    {
                        waitingToSubmitCount += 1;
                    }

                }
            }

            if (ListItems.Count == 0)
            {

                messageScrollView.IsVisible = false;
                noItemsMessagePanel.IsVisible = true;

                pageHeaderInfo.Text = "Total items: 0";
            }
            else if (isDemoShow == true)
            {
                noItemsMessagePanel.IsVisible = false;
                headerMessageLabel.Text = AppStrings.DemoShowInfo;
                messageScrollView.IsVisible = true;

                pageHeaderInfo.Text = "Total items: " + 2;
            }
            else
            {
                // Each part appears only when its count is non-zero. Example: 5 rows with 1
                // incomplete, 2 submitted and 2 waiting gives "Total items: 5   Incomplete: 1
                // Submitted: 2   To submit: 2".
                string submitItemsInfo = submittedCount > 0 ? string.Format("  Submitted: {0}",submittedCount) : string.Empty;
                string incompletedItemsInfo = incompletedCount > 0 ? string.Format("   Incomplete: {0}", incompletedCount) : string.Empty;
                string notSubmittedInfo = waitingToSubmitCount > 0 ? string.Format("   To submit: {0}", waitingToSubmitCount) : string.Empty;
                pageHeaderInfo.Text = string.Format("Total items: {0}{1}{2}{3}", ListItems.Count, incompletedItemsInfo, submitItemsInfo, notSubmittedInfo);
            }
        }

        private void ToggleSelectionMode()
        {
            headerMessageLabel.Text = "";
            messageScrollView.IsVisible = false;
            noItemsMessagePanel.IsVisible = false;
            if (ListItems == null || ListItems.Count == 0)
            {
                noItemsMessageLabel.IsVisible = true;
                return;
            }
            if (isDemoShow == true)
            {
                headerMessageLabel.Text = AppStrings.DemoShowInfo;
                messageScrollView.IsVisible = true;
            }
            App.IsMultiSelectMode = !App.IsMultiSelectMode;
            UpdateSelectionMode();
        }

        /// <summary>
        /// Sets IsMultiSelectMode on every current row. CustomCell binds that flag to the
        /// visibility of the selection image. The select/deselect button shows only for 3 or more
        /// rows; with 2 rows it stays hidden.
        /// </summary>
        private void UpdateSelectionMode()
        {
            foreach (var item in ListItems)
            {
                item.IsMultiSelectMode = true;
            }
            selectButton.IsVisible = ListItems.Count > 2;
        }

        private async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if ((sender as Xamarin.Forms.ListView).SelectedItem == null) return; //prevents last cell from being highlighted
            (sender as Xamarin.Forms.ListView).SelectedItem = null; // de-select the row

            // Flips the flag that the delete and submit handlers read to decide which items to act
            // on.
            var item = e.Item as ListViewModel;
            item.IsSelected = !item.IsSelected;
        }

        /// <summary>
        /// Reached from the Edit context action in CustomCell, with that cell's ListViewModel.
        /// "message" items stop with an alert unless admin mode is enabled.
        /// </summary>
        async Task EditItem(object itemObj)
        {
            var cViewItem = itemObj as ListViewModel;
            if (cViewItem != null && cViewItem.MyItem != null)
            {
                if (cViewItem.MyItem.ProposalType == "message")
                {
                    if(AppSettings.IsAdminModeEnabled == false)
                    {
                         await DisplayAlert(App.Name, "You must be an Admin to edit this message.", AppStrings.OK);
                         return;
                    }
                   
                }
                // This is a substring test against a space-separated list. Lexicon, grammar,
                // oronotes, question and message items open the contribution page bound to the
                // stored item. Other types, such as reply and comment, open ReplyAndCommentPage,
                // which is told whether the item is a reply.
                if ("lexicon grammar oronotes question message".Contains(cViewItem.MyItem.ProposalType))
                {
                    await Navigation.PushAsync(new ContributionPage() { BindingContext = cViewItem.MyItem });
                }
                else
                {
                    await Navigation.PushAsync(new ReplyAndCommentPage(cViewItem.MyItem, cViewItem.MyItem.ProposalType == "reply", true));
                }
            }
        }

        private void HomeToolBarItem_Clicked(object sender, EventArgs e)
        {
            // The submit path later calls the same method with "activity" to land on a different
            // view.
            App.Instance.GoHomeWithClearedNavigation("");
        }

        private async void DemoToolBarItem_Clicked(object sender, EventArgs e)
        {
            await RunDemo();
        }

        /// <summary>
        /// Shared by the demo toolbar item and the "tap here" link. The flag is set before the
        /// reload so that UpdateListViewBinding reads the demo items.
        /// </summary>
        async Task RunDemo()
        {
            isDemoShow = true;
            UpdateSelectionMode();

            await UpdateListViewBinding();
        }

        /// <summary>
        /// Deleting needs a non-empty list and multi-select mode. The multi-select alert is
        /// suppressed in demo mode. It also needs at least one selected row. Demo mode stops with
        /// an alert after the selection is checked, before any database call.
        /// </summary>
        private async void DelToolBarItem_Clicked(object sender, EventArgs e)
        {
            Activity.Stack.Push(new ActivityInfo("SendDelListviewPage", DateTime.UtcNow));
            headerMessageLabel.Text = "";
            messageScrollView.IsVisible = false;
            noItemsMessagePanel.IsVisible = false;
            if (ListItems == null || ListItems.Count == 0)
            {
                noItemsMessagePanel.IsVisible = true;
                await DisplayAlert(App.Name, AppStrings.NoItemsToDelete, AppStrings.OK);
                return;
            }

            if (isDemoShow == true)
            {
                headerMessageLabel.Text = AppStrings.DemoShowInfo;
                messageScrollView.IsVisible = true;
            }
            if (!App.IsMultiSelectMode)
            {
                if (isDemoShow == false)
                {
                    await DisplayAlert(App.Name, AppStrings.NotInListSelectionMode, AppStrings.OK);
                }
                return;
            }
            // Collects the stored items behind the selected rows, in list order.
            List<PropItem> delItems = new List<PropItem>();

            // This counts the selected items that are NOT yet submitted, because
            // those are the ones whose content would be lost.
            int unsubmittedCountBeingDeleted = 0;
            foreach (ListViewModel anItem in ListItems)
            {
                if (anItem.IsSelected == true)
                {
                    delItems.Add(anItem.MyItem);
                    if (anItem.MyItem.IsSubmitted == false)
                    {
                        unsubmittedCountBeingDeleted += 1;
                    }
                }
            }
            if (delItems.Count == 0)
            {
                await DisplayAlert(App.Name, AppStrings.NothingSelectedForDelete, AppStrings.OK);
                return;
            }
            if (isDemoShow == true)
            {
                await DisplayAlert(App.Name, AppStrings.DemoWontDelete, AppStrings.OK);
                return;
            }
            // Confirmation is asked for only when unsubmitted items are selected; items that are
            // all submitted are deleted without a prompt. Example: 3 selected and all 3
            // unsubmitted gives the first wording; 3 selected with 2 unsubmitted gives the plural
            // wording; 3 selected with 1 unsubmitted gives the "one item" wording.
            if (unsubmittedCountBeingDeleted > 0)
            {
                bool isDeleteConfirmed = false;
                if (delItems.Count == unsubmittedCountBeingDeleted)
                {
                    isDeleteConfirmed = await DisplayAlert(App.Name, $"You are about to delete {unsubmittedCountBeingDeleted} non-submitted item(s) and will be lost.\n\nAre you sure to delete?", AppStrings.OK, AppStrings.Cancel);
                }
                else if (unsubmittedCountBeingDeleted>1)
                {
                    isDeleteConfirmed = await DisplayAlert(App.Name, $"There are {unsubmittedCountBeingDeleted} items in your selected list that are not submitted and will be lost.\n\nAre you sure to delete?", AppStrings.OK, AppStrings.Cancel);

                }
                else if(unsubmittedCountBeingDeleted==1)
                {
                    isDeleteConfirmed = await DisplayAlert(App.Name, $"There is one item in your selected list that is not submitted and will be lost.\n\nAre you sure to delete?", AppStrings.OK, AppStrings.Cancel);
                }
                else {
                    isDeleteConfirmed = await DisplayAlert(App.Name, $"All the item(s) selected are already submitted and safe to delete.\n\nProceed to delete?", AppStrings.OK, AppStrings.Cancel);
                }
                if (isDeleteConfirmed == false)
                {
                    return;
                }
            }
            // Deletes one item at a time, awaiting each call before the next.
            foreach (PropItem item in delItems)
            {
                await MyItemDatabase.Instance.DeleteItemAsync(item);
            }

            // Reloads from the database so the numbering and counts reflect the deletions, then
            // keeps multi-select mode on for the new rows.
            await UpdateListViewBinding();

            App.IsMultiSelectMode = true;
            UpdateSelectionMode();

        }

        /// <summary>
        /// Sorts every row into sendable or blocked groups, builds the list of items to upload,
        /// runs the authentication, nickname and selection-mode checks, then submits and offers to
        /// open the activity view.
        /// </summary>
        private async void SubmitToolBarItem_Clicked(object sender, EventArgs e)
        {
            Activity.Stack.Push(new ActivityInfo("SendDelListviewPage", DateTime.UtcNow));
            headerMessageLabel.Text = "";
            messageScrollView.IsVisible = false;
            noItemsMessagePanel.IsVisible = false;
            if (ListItems == null || ListItems.Count == 0)
            {
                noItemsMessagePanel.IsVisible = true;
                await DisplayAlert(App.Name, AppStrings.NoItemsToSend, AppStrings.OK);
                return;
            }
            if (isDemoShow == true)
            {
                headerMessageLabel.Text = AppStrings.DemoShowInfo;
                messageScrollView.IsVisible = true;
            }


            List<PropItem> sendItems = new List<PropItem>();

            int sendCount = 0, selCount = 0, incompleteCount=0, invalidCount=0;
            // Fetched before the loop and looked up by the trimmed, lowercased word. Each value is
            // later split on '|': the first part is shown to the user, and an optional second part
            // is collected as a guid.
            var dictionaryEntries = await CloudLexiconManager.DefaultManager.GetDictionaryEntriesAsync();
            List<string> existingWords = new List<string>();
            // Every row is classified, not only the selected ones. sendCount counts complete,
            // valid, new, unsubmitted items across the whole list, with lexicon items counted once
            // per solution. selCount counts only selected rows. incompleteCount and invalidCount
            // likewise count selected rows only.
            foreach (ListViewModel anItem in ListItems)
            {
                if (anItem.IsIncomplete == true)
                {
                    if (anItem.IsSelected == true)
                    {
                        incompleteCount += 1;
                    }
                    if (anItem.IsSelected == true)
                    {
                        selCount += 1;
                    }
                    continue;
                }
                // Only lexicon rows get the word-format, duplicate and multi-solution handling
                // below.
                bool isLexicon = anItem.MyItem.ProposalType == "lexicon";
                // Trimmed and lowercased, so the duplicate lookup and the uploaded text use the
                // normalised form.
                string word = anItem.MyItem.ProposalEntry?.Trim()?.ToLower();
                string solution = anItem.MyItem.ProposedSolution?.Trim()?.ToLower();
                if (isLexicon == true)
                {
                    // Lexicon solutions lose every space, so "big, large" becomes "big,large"
                    // before validation and splitting.
                    solution = solution.Replace(" ", "");
                }

                // The word must be letters, an optional single space, dot or hyphen, then more
                // letters and an optional dot, with an optional bracketed note. Examples that
                // pass: "well-known", "ice cream (food)". The solution must be one or two
                // letter/apostrophe groups joined by at most one comma. Both need at least two
                // characters, so "a" is rejected.
                if (isLexicon == true && (!new Regex(@"^[a-zA-Z]+[ \.-]?[a-zA-Z]+[\.]?$|^[a-zA-Z]+[ \.-]?[a-zA-Z]+[\.]? *\([a-zA-Z ]+\)$").IsMatch(word) || !new Regex(@"^[a-zA-Z']+[\.]? *[,]? *[a-zA-Z']+[\.]?$").IsMatch(solution)))
                {
                    if (anItem.IsSelected == true)
                    {
                        invalidCount += 1;
                    }
                    if (anItem.IsSelected == true)
                    {
                        selCount += 1;
                    }
                    continue;
                }
                // A selected lexicon word that already exists in the cloud dictionary is collected
                // for the alert and skipped.
                if (isLexicon == true && dictionaryEntries.ContainsKey(word) == true)
                {
                    if (anItem.IsSelected == true)
                    {
                        // Stores the dictionary's value for the word, not the key, for the alert
                        // and the guid extraction below.
                        existingWords.Add(dictionaryEntries[word]);
                        selCount += 1;
                    }
                    continue;
                }
                // Unsubmitted lexicon rows can expand into several uploads. The comma and
                // semicolon split decides how many.
                if (anItem.MyItem.IsSubmitted == false && isLexicon == true)
                {
                    string[] solutions = solution.Split(new string[] { ",", ";" }, StringSplitOptions.RemoveEmptyEntries);
                    sendCount += solutions.Length;
                    if (anItem.IsSelected == true)
                    {

                        // A single solution is sent as the original item, after its title, entry
                        // and solution are overwritten with the normalised lowercase text.
                        if (solutions.Length == 1)
                        {
                            anItem.MyItem.ProposalTitle = word;
                            anItem.MyItem.ProposalEntry = word;
                            anItem.MyItem.ProposedSolution = solution;
                            sendItems.Add(anItem.MyItem);
                        }
                        else if (solutions.Length > 1)
                        {
                            // Example: "large,big" sorts to [big, large] and produces two new
                            // items with fresh guids. The first keeps the original remarks. The
                            // second gets "See remarks for 'word' => 'big'.". The original item
                            // itself is not sent in this case.
                            Array.Sort(solutions);
                            string firstSolution = solutions[0];
                            for (int i = 0; i < solutions.Length; i++)
                            {
                                PropItem propItem = new PropItem
                                {
                                    ProposalTitle = word,
                                    ProposalEntry = word,
                                    ProposalType = anItem.MyItem.ProposalType,
                                    ProposedSolution = solutions[i].ToLower(),
                                    MemberId = anItem.MyItem.MemberId,
                                    ProposalRemarks = i == 0 ? anItem.MyItem.ProposalRemarks : "See remarks for '" + word + "' => '" + firstSolution + "'.",
                                    Email = anItem.MyItem.Email,
                                    EntryGuid = Guid.NewGuid().ToString(),
                                    UpdatedAt = anItem.MyItem.UpdatedAt

                                };
                                sendItems.Add(propItem);
                            }
                        }
                    }
                }
                else if (anItem.MyItem.IsSubmitted == false)
                {
                    sendCount += 1;
                    if (anItem.IsSelected == true)
                    {
                        sendItems.Add(anItem.MyItem);
                    }
                }
                if (anItem.IsSelected == true)
                {
                    selCount += 1;
                }
            }

            // Nothing in the whole list is sendable. The alert is chosen by priority: one
            // incomplete selected, several incomplete selected, some other selection, or nothing
            // selected.
            if (sendCount == 0)
            {
                if (incompleteCount == 1)
                {
                    await DisplayAlert(App.Name, AppStrings.Selected1IncompleteItem, AppStrings.OK);
                }
                else if (incompleteCount > 1)
                {
                    await DisplayAlert(App.Name, string.Format(AppStrings.SelectedNIncompleteItems, incompleteCount), AppStrings.OK);
                }
                else if (selCount > 0)
                {
                    await DisplayAlert(App.Name, AppStrings.NoItemsSelectedToSend, AppStrings.OK);
                }
                else
                {
                    await DisplayAlert(App.Name, AppStrings.NoItemsToSend, AppStrings.OK);
                }

                return;
            }
            // Outside the demo, an unauthenticated user leaves silently. This check happens only
            // after the rows have been classified.
            if (isDemoShow == false && (await User.Current.IsAuthenticated() == false))
            {
                return;
            }

            if (isDemoShow == false && String.IsNullOrEmpty(AppSettings.NickName) == true)
            {
                if (await User.Current.TryToGetPreviousNickName(false) == false)
                {
                    return;
                }
            }

            // When not in multi-select mode, the user can switch it on. Either answer ends this
            // attempt, so Submit must be tapped again.
            if (!App.IsMultiSelectMode)
            {

                var answerOk = await DisplayAlert(App.Name, AppStrings.NotInListSelectionMode, AppStrings.SwitchNow, AppStrings.OK);
                if (answerOk == true)
                {
                    App.IsMultiSelectMode = true;
                    UpdateSelectionMode();
                }
                return;
            }
            if (selCount == 0)
            {
                await DisplayAlert(App.Name, AppStrings.NothingSelectedForSend, AppStrings.OK);
                return;
            }


            // Example: existing values "cat|g1" and "dog" produce "The following words already
            // exist in the dictionary:\ncat, dog", with guids holding only "g1". The Substring
            // removes the trailing ", ".
            var alert_msg = string.Empty;
            List<string> guids = new List<string>();
            if (existingWords.Count == 1)
            {
                var wordAndGuid = existingWords[0].Split(new Char[] { '|' });
                if (wordAndGuid.Length > 1)
                {
                    guids.Add(wordAndGuid[1]);
                }
                alert_msg = "The word '" + wordAndGuid[0] + "' already exists in the dictionary.";
            }
            else if (existingWords.Count > 1)
            {
                alert_msg = "The following words already exist in the dictionary:\n";
                for (int i = 0; i < existingWords.Count; i++)
                {
                    var wordAndGuid = existingWords[i].Split(new Char[] { '|' });
                    alert_msg += wordAndGuid[0] + ", ";
                    if (wordAndGuid.Length > 1)
                    {
                        guids.Add(wordAndGuid[1]);
                    }
                }
                alert_msg = alert_msg.Substring(0, alert_msg.Length - 2);
            }

            // The list has sendable items, but none of them is among the selected rows. The alert
            // depends on whether duplicates, or mostly incomplete rows, explain the empty
            // selection.
            if (sendItems.Count == 0)
            {
                if (alert_msg.IsBlank() == false)
                {
                    if (incompleteCount > 0)
                    {
                        alert_msg += "\nYou've also selected incomplete item(s) that cannot be submitted.";
                    }
                    // The second button is OK, so true means the user chose to add the duplicate
                    // words to the tentative list. Guids are written only when at least one value
                    // carried a second part.
                    var addToTentative = await DisplayAlert(App.Name, alert_msg, "Add to Tentative List", AppStrings.OK);
                    if (addToTentative == true && guids.Count > 0)
                    {
                        foreach (string guid in guids)
                        {
                            QUAVITO.Settings.AppSettings.TentativeEntries = new Dictionary<string,string>(){{ guid, guid }};
                        }                       
                    }
                }
                else if (incompleteCount >= selCount) {
                    if (alert_msg.IsBlank())
                    {
                        alert_msg += "\n\nAlso ...\n\n" + AppStrings.SelectedIncompleteItems;
                    }
                    await DisplayAlert(App.Name, alert_msg, AppStrings.OK);
                }
                else {
                    await DisplayAlert(App.Name, AppStrings.NothingSelectedForSend2, AppStrings.OK);
                }
                return;
            }
            // Demo mode ends here, before any network upload.
            if (isDemoShow == true)
            {
                await DisplayAlert(App.Name, AppStrings.DemoWontSend, AppStrings.OK);
                return;
            }
            // The list is hidden while uploading. sendCount is then reused for the count returned
            // by SubmitItems, so the thank-you alert reports that number instead of the local
            // tally.
            SendDelListview.IsVisible = false;
            sendCount = await SubmitItems(sendItems);
            bool gotoActivityPage;
            if (sendCount == 1)
            {
                // The alert is raised on the application's main page, not on this page.
                gotoActivityPage = await Application.Current.MainPage.DisplayAlert(App.Name, AppStrings.Submited1ItemWithThanks, AppStrings.GoToActivityView, AppStrings.OK);
            }
            else
            {
                gotoActivityPage = await Application.Current.MainPage.DisplayAlert(App.Name, string.Format(AppStrings.SubmitedNItemsWithThanks, sendCount), AppStrings.GoToActivityView, AppStrings.OK);
            }
            if (gotoActivityPage == true)
            {
                // Even after this navigation call, the method goes on to reload and re-show the
                // list.
                App.Instance.GoHomeWithClearedNavigation("activity");

            }
            await UpdateListViewBinding();
            SendDelListview.IsVisible = true;
            App.IsMultiSelectMode = true;
            UpdateSelectionMode();
        }

        /// <summary>
        /// The caller only gets here with at least one item, because it returns earlier when
        /// sendItems is empty. The first item's type selects the upload call for the whole batch:
        /// "message" goes to SubmitMessagesAsync, anything else to SubmitLexiconItemsAsync. The
        /// using block disposes the indicator scope even if a call throws.
        /// </summary>
        private async Task<int> SubmitItems(List<PropItem> sendItems)
        {
            using (new ActivityIndicatorScope(BusyIndicator, true))
            {
                int sendItemCount = 0;
                if (sendItems[0].ProposalType == "message")
                {
                    sendItemCount = await CloudLexiconManager.DefaultManager.SubmitMessagesAsync(sendItems);
                }
                else
                {
                    sendItemCount = await CloudLexiconManager.DefaultManager.SubmitLexiconItemsAsync(sendItems, false, true, "");
                }
                // Runs after the upload and before the count is returned, so a failure here
                // prevents the count from reaching the caller.
                await Notification.SendAndLog(sendItems);

                return sendItemCount;
            }
        }

        #region "Radiobutton related stuffs"

        /// <summary>
        /// Builds the admin-only "N" and "T" buttons in that order and subscribes each to the
        /// shared click handler. It then checks the one matching the stored option, with isInit set
        /// so the stored value is not written back.
        /// </summary>
        private void CreateRadioButtonsGroup()
        {
            var cRadioButton = CreateRadioButton("N");
            radioButtonsGroupPanel.Children.Add(cRadioButton);
            cRadioButton.OnRadioButtonClicked += RadioButton_Clicked;
            radioButtons.Add(cRadioButton);
            cRadioButton = CreateRadioButton("T");
            radioButtonsGroupPanel.Children.Add(cRadioButton);
            cRadioButton.OnRadioButtonClicked += RadioButton_Clicked;
            radioButtons.Add(cRadioButton);
            SetRadioButtons(QUAVITO.Settings.AppSettings.TestNormalSubmitOption, true);

        }

        /// <summary>
        /// The clicked button's title becomes the new selection and is persisted.
        /// </summary>
        void RadioButton_Clicked(object sender, System.EventArgs e)
        {
            var radioButton = sender as RadioButton;
            SetRadioButtons(radioButton.Title);
        }

        /// <summary>
        /// Keeps the group exclusive: only the button whose title matches is checked. A null or
        /// empty title changes nothing. A title matching neither button unchecks both. Example:
        /// stored "T" leaves N unchecked and T checked.
        /// </summary>
        private void SetRadioButtons(string selectedTitle, bool isInit = false)
        {
            if (string.IsNullOrEmpty(selectedTitle)) return;
            for (int i = 0; i < this.radioButtons.Count; i++)
            {
                if (radioButtons[i].Title == selectedTitle)
                {
                    radioButtons[i].IsChecked = true;
                }
                else
                {
                    radioButtons[i].IsChecked = false;
                }
            }

            if (isInit == true) return;
            // Persisted only on user clicks. During initialisation the value was just read from
            // the same setting.
            QUAVITO.Settings.AppSettings.TestNormalSubmitOption = selectedTitle;
        }

        /// <summary>
        /// Both buttons start unchecked; SetRadioButtons decides which one shows as checked.
        /// </summary>
        private RadioButton CreateRadioButton(string title)
        {
            return new RadioButton
            {
                Title = title,
                IsChecked = false,
                IsVisible = true,
                Margin = new Thickness(6, 0, 0, 0),
                UncheckedForegroundImageSource = Device.RuntimePlatform == "UWP" ? "Assets/Icons/RBUnchecked.png" : "RBUnchecked",
                CheckedForegroundImageSource = Device.RuntimePlatform == "UWP" ? "Assets/Icons/RBChecked.png" : "RBChecked",
                CheckedBackgroundImageSource = "",
            };
        }

        #endregion

        #region "Custom cell definition
        /// <summary>
        /// define the view layout of the dashboard items
        /// </summary>
        public class CustomCell : ViewCell
        {
            public Label SeqNoLabel { get; set; }
            public Label CellText { get; set; }

            public Image ItemSelectionImage { get; set; }
            public Image ItemStatusImage { get; set; }

            /// <summary>
            /// A 60-unit-high horizontal row: sequence number, selection image, entry text, status
            /// image. Every value is bound from the row's ListViewModel, so changing IsSelected or
            /// IsMultiSelectMode there updates the visible cell.
            /// </summary>
            public CustomCell()
            {

                // stack item layout inside viewcell
                Height = 60;

                CellText = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    TextColor = Color.White,
                    Margin = new Thickness(0, 0, 3, 0),
                    Style = (Style)Application.Current.Resources["SmallTextFontStyle"]
                };
                CellText.SetBinding(Label.TextProperty, "ProposalEntry");

                SeqNoLabel = new Label
                {
                    WidthRequest = 28,
                    HeightRequest = 16,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.Silver,
                    Margin = new Thickness(0, 0, 0, 3),
                    Style = (Style)Application.Current.Resources["SmallTextFontStyle"],
                };
                SeqNoLabel.SetBinding(Label.TextProperty, "SequenceNumber");

                ItemSelectionImage = new Image
                {
                    HeightRequest = 16,
                    WidthRequest = 16,
                    Margin = new Thickness(6, 0)
                };
                ItemSelectionImage.SetBinding(Image.SourceProperty, "ItemSelectionImage");
                // The selection image shows only while the row's IsMultiSelectMode is true, which
                // UpdateSelectionMode sets.
                ItemSelectionImage.SetBinding(Image.IsVisibleProperty, "IsMultiSelectMode");


                ItemStatusImage = new Image
                {
                    HeightRequest = 16,
                    WidthRequest = 16,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End
                };
                ItemStatusImage.SetBinding(Image.SourceProperty, "ItemStatusImage");

                var view = new StackLayout
                {
                    Children = {
                     this.SeqNoLabel,
                     this.ItemSelectionImage,
                     this.CellText,                  
                      this.ItemStatusImage,
                    },
                    Spacing = 2,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.RoyalBlue,
                    Margin = new Thickness(0, 1, 0, 1),
                    Padding = (Device.RuntimePlatform == "UWP" ? new Thickness(12, 12, 12, 12) : new Thickness(3, 0, 3, 0)),

                };
                // This binding overrides the RoyalBlue background set above with a colour
                // converted from the row's EntryType.
                view.SetBinding(BackgroundColorProperty, new Binding("EntryType", BindingMode.OneWay, new StringToColorConverter()));

                View = view;

                // A single "Edit" context action. The handler checks the "edit" parameter before
                // acting.
                var menuItem = new MenuItem
                {
                    CommandParameter = "edit",
                    Text = "Edit"
                };
                menuItem.Clicked += CntxtMenu_Clicked;
                ContextActions.Add(menuItem);
            }

            async void CntxtMenu_Clicked(object sender, EventArgs e)
            {
                MenuItem mnuItem = (MenuItem)sender;
                if (mnuItem.CommandParameter?.ToString() == "edit")
                {
                    // Expects the parent chain built in the page constructor: cell, then
                    // SendDelListview, then normalPanel, then the page. It passes this cell's
                    // ListViewModel as the item to edit.
                    await ((this.Parent?.Parent?.Parent as SendDelListviewPage).EditItem(this.BindingContext));
                };
            }
        }
        #endregion
    }
}
