namespace WelsaLin.Com.QUAVITO.Views {

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.Azure.Mobile.Client;
    using Plugin.SimpleAudioPlayer;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using WelsaLin.Com.QUAVITO.CloudData;
    using WelsaLin.Com.QUAVITO.Contract;
    using WelsaLin.Com.QUAVITO.Models;
    using WelsaLin.Com.QUAVITO.Settings;
    using WelsaLin.Com.QUAVITO.Strings;
    using WelsaLin.Com.QUAVITO.Utilities;
    using static WelsaLin.Com.QUAVITO.Utilities.Misc;

    public partial class MainPage : TabbedPage {

        private string GetTimeSince(DateTimeOffset? dto) {
            if (!dto.HasValue) {
                return string.Empty;
            }

            TimeSpan lapsedTime = DateTimeOffset.UtcNow.Subtract(dto.Value);
            // Truncating to whole seconds means a timestamp in the future gives a negative count.
            // That count is below MINUTE and shows as a negative number of seconds.
            long timeSince = (long)lapsedTime.TotalSeconds;
            const long SECOND = 1;
            const long MINUTE = 60 * SECOND;
            const long HOUR = 60 * MINUTE;
            const long DAY = 24 * HOUR;
            // A year is counted as 365.25 days, which is 31,557,600 seconds. A month is a twelfth
            // of that, 2,629,800 seconds, about 30.4 days.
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

        private async Task DoBinding(List<PropItem> items, string listingType = "") {
            var isFavorites = listingType == "favorite";
            var isTentatives = listingType == "tentative";
            // This is a non-short-circuit OR. Both sides are plain bools, so the result is the
            // same as ||.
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
            // An empty list, or a favorite or tentative filter that matches nothing, falls back to
            // the whole table. Such a listing then shows every entry.
            if (items == null || items.Count == 0) {
                items = await CloudLexiconManager.DefaultManager.GetLexiconItemsTableAsync();
            }

            replyList = new List<PropItem>();
            commentList = new List<PropItem>();

            // lookup for reply's RelatedGuid
            var targetList = new Dictionary<string, PropItem>();

            // Favorite and tentative listings show only a subset, so the per-author counts are
            // kept from the last full listing. Those listings add to the counts again without
            // clearing them.
            if (!isFavoritesOrTentatives) {
                AuthorContrib.Clear();
            }

            foreach (PropItem item in items) {
                item.ListingType = listingType;

                var verb = "";
                if (string.IsNullOrEmpty(item.NickName) && AppSettings.IsAdminModeEnabled) {
                    try {
                        audioPlayer?.Play();
                    } catch {
                        // ignore possible errors
                    }

                    DependencyService.Get<ILocalNotification>().ShowToast("Blank NickName detected.", "", false);

                }
                try {

                    switch (item.ProposalType) {
                        case "suggestion":
                            verb = "posted a suggestion";
                            break;
                        case "lexicon":
                            verb = "posted a translation";
                            // Dictionary.Add throws on a duplicate EntryGuid, and on a null one.
                            // The catch below then swallows it, so verb keeps its assigned text
                            // but the first item stays the target for that key.
                            targetList.Add(item.EntryGuid, item);
                            break;
                        case "grammar":
                            verb = "posted a grammar recommendation";
                            targetList.Add(item.EntryGuid, item);
                            break;
                        case "oronotes":
                            verb = "posted OroNotes";
                            break;
                        case "question":
                            verb = "posted a question";
                            targetList.Add(item.EntryGuid, item);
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
                        default:
                            verb = "posted a suggestion";
                            break;
                    }
                } catch (Exception) {
                }

                // Questions are excluded from the contribution count. Each other entry with a
                // nickname adds one to its author's count.
                if (item.ProposalType != "question" && !string.IsNullOrEmpty(item.NickName)) {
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
                item.BindingH1Text = item.NickName + " " + verb + " " + timeSince + ".";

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
                foreach (PropItem pi in replyList) {
                    items.Remove(pi);
                }

                // insert after related item
                foreach (PropItem pi in replyList) {
                    // handle 'orphaned' 'reply' items

                    // some replies are orphaned, no reason found yet
                    // just delete them if admin mode is enabled
                    if (relatedTableGuid?.Length > 20 && !targetList.ContainsKey(relatedTableGuid)) {
                        if (AppSettings.IsAdminModeEnabled) {
                            await CloudLexiconManager.DefaultManager.DeleteLexiconItemAsync(pi);
                        }
                        continue;
                    }

                    if (relatedTableGuid != pi.RelatedGuid && targetList.ContainsKey(pi.RelatedGuid)) {
                        relatedTableGuid = pi.RelatedGuid;
                        // The index is looked up again for each new target because earlier
                        // insertions shift positions in items. IndexOf returns -1 if the target
                        // was removed from items, so insertion then starts at index 0.
                        insertAfter = items.IndexOf(targetList[relatedTableGuid]);
                        offSet = 1;
                    } else {
                        if (!targetList.ContainsKey(pi.RelatedGuid)) {
                            // handle missing target
                            if (AppSettings.IsAdminModeEnabled) {
                                await CloudLexiconManager.DefaultManager.DeleteLexiconItemAsync(pi);
                            }
                            continue;
                        }
                    }
                    // For the first reply of a target, offSet is 1, so it lands directly after the
                    // target. Each following reply goes one slot further down. For a target at
                    // index 4, replies go to 5, 6, 7.
                    items.Insert(insertAfter + offSet, pi);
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
                foreach (PropItem pi in commentList) {
                    items.Remove(pi);
                }

                // insert after related item
                foreach (PropItem pi in commentList) {

                    // relatedTableGuid still holds the last target chosen by the reply loop, so
                    // the first comment starts from that state. Only a comment with a different
                    // RelatedGuid resets insertAfter and offSet.
                    if (relatedTableGuid?.Length > 20 && !targetList.ContainsKey(relatedTableGuid)) {
                        if (AppSettings.IsAdminModeEnabled) {
                            await CloudLexiconManager.DefaultManager.DeleteLexiconItemAsync(pi);
                        }
                        continue;
                    }

                    if (relatedTableGuid != pi.RelatedGuid && targetList.ContainsKey(pi.RelatedGuid)) {
                        relatedTableGuid = pi.RelatedGuid;
                        insertAfter = items.IndexOf(targetList[relatedTableGuid]);
                        offSet = 1;
                    } else {
                        if (!targetList.ContainsKey(pi.RelatedGuid)) {
                            // handle missing target
                            if (AppSettings.IsAdminModeEnabled) {
                                await CloudLexiconManager.DefaultManager.DeleteLexiconItemAsync(pi);
                            }
                            continue;
                        }
                    }
                    // Comments are inserted after replies, so the first comment of a target takes
                    // the slot right after the target. Any replies already placed there are pushed
                    // below the comments.
                    items.Insert(insertAfter + offSet, pi);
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
        private async Task<int> RefreshItems(bool isSyncingData, bool showActivityIndicator) {
            try {
                // track activity to help debug hierarchical async calls
                Activity.Stack.Push(new ActivityInfo("ReplyAndCommentPage", DateTime.UtcNow));
                using (new ActivityIndicatorScope(BusyIndicator, showActivityIndicator)) {
                    if (showActivityIndicator) {
                        StatusDisplay(AppStrings.PleaseWaitWhileUpdating, Color.Red);
                        PropList.IsVisible = false;
                        // The short delay gives the busy indicator and status text a chance to
                        // render before the long table fetch starts.
                        await Task.Delay(500);
                    }
                    List<PropItem> items = await CloudLexiconManager.DefaultManager.GetLexiconItemsTableAsync(isSyncingData);
                    await DoBinding(items);
                    if (showActivityIndicator) {
                        await Task.Delay(2000);
                        PropList.IsVisible = true;
                    }
                    StatusDisplay(string.Empty, new Color());
                    await Task.Delay(100);
                    return items.Count;
                }
            } catch (Exception) {
                // Any failure in fetching or binding reports zero items. ManageStartupSync treats
                // zero as an empty list and retries with a sync.
                return 0;
            }
        }

        protected override bool OnBackButtonPressed() {

            // On UWP the back press is never intercepted, so no exit prompt is shown.
            if (Device.RuntimePlatform == "UWP") {
                return false;
            }
            if (AcceptBack) {
                return false;
            }
            PromptForExit();
            return true;
        }

        private async void PromptForExit() {
            // Handle the back button press
            if (await this.DisplayAlert(App.Name, AppStrings.AreYouSureToExit, AppStrings.Yes, AppStrings.No)) {
                AcceptBack = true;
                // AcceptBack is set first so that the emulated back press passes through
                // OnBackButtonPressed instead of prompting again.
                EmulateBackPressed.Invoke();
            }
        }

        private void OneShotTimer(Func<string, Task> callBack, string arg, int afterTimeSecs) {

            Device.StartTimer(TimeSpan.FromSeconds(afterTimeSecs), () => {
                // The callback's task is not awaited. The timer callback returns immediately and
                // the continuation discards the result.
                callBack(arg).ContinueWith(t => { return true; });
                // Returning false means the timer fires only once.
                return false; // true = repeat again, false = stop the timer
            });
        }

        /// <summary>
        /// Manages the startup list load, followed by data sync
        /// </summary>
        /// <returns>The startup sync.</returns>
        private async Task ManageStartupSync() {
            var itemCount = await RefreshItems(false, false);
            if (itemCount == 0) {
                // list not initialized yet
                itemCount = await RefreshItems(true, true); //  forced true on missing local system database
                if (itemCount > 0) {
                    isPageStartup = false;
                } else {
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

                if (isPageStartup) {
                    // give some time for mobile network to connect properly
                    OneShotTimer(SyncData, "startup", 60);
                    timedSyncIsQueued = true;
                    isPageStartup = false;
                }
            }
        }

        private async Task SyncData(string syncTimerName) {

            // A startup timer shows the sync prompt only when the last sync failed, or when the
            // last sync time is not earlier than now. Any other timer name always prompts.
            if (syncTimerName != "startup" || !App.Instance.IsLastSyncSuccess || !(App.Instance.LastSyncDateTime < DateTime.UtcNow)) {

                if (App.CurrentPageName != "MainPage") {
                    // When the timer fires on another page, the prompt is deferred until the user
                    // returns to this page.
                    isToPromptSyncOnReturn = true;
                } else {
                    Device.BeginInvokeOnMainThread(() => {
                        StatusDisplay(AppStrings.TapHereToSyncData, panelBackgroundColor, Color.Purple);
                    });
                }
            }
            // The flag is cleared whether or not a prompt was shown, so a later startup can queue
            // a new timer.
            timedSyncIsQueued = false;
        }

        private async Task HandleMissedSyncPrompt() {
            StatusDisplay(AppStrings.TapHereToSyncData, panelBackgroundColor, Color.Purple);
            isToPromptSyncOnReturn = false;
        }

    }
}
