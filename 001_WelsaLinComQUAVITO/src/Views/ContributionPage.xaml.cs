/*
 * Drives a tabbed form for writing proposals (lexicon words, grammar, notes, questions and admin
 * messages), saving each as a local draft or sending an edited, already submitted item to the
 * cloud. OnAppearing copies a bound PropItem into its tab's editors and loads the dictionary map
 * used for duplicate checks. OnContribute validates and normalizes the input, then either submits
 * through CloudLexiconManager or saves through MyItemDatabase, asking the user how to handle a
 * title that already exists. The text-changed handlers compare the typed title with currentData to
 * show "save as new" buttons, ContentPage_Appearing clears draft state when the user switches
 * tabs, and status messages animate in and then clear. The fields boundData, currentData,
 * dictEntries, lexiconTitle and tabbedSwitch are shared by all of these handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WelsaLin.Com.QUAVITO.CloudData;
using WelsaLin.Com.QUAVITO.CustomControls;
using WelsaLin.Com.QUAVITO.Extensions;
using WelsaLin.Com.QUAVITO.Models;
using WelsaLin.Com.QUAVITO.Settings;
using WelsaLin.Com.QUAVITO.Utilities;
using WelsaLin.Com.QUAVITO.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using WelsaLin.Com.Popup;
using WelsaLin.Com.QUAVITO.Strings;

using System.Globalization;
using System.Text.RegularExpressions;
using WelsaLin.Com.QUAVITO.Data;
using WelsaLin.Com.QUAVITO.Services;
using Xamarin.Essentials;
using Plugin.SimpleAudioPlayer;

namespace WelsaLin.Com.QUAVITO.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContributionPage : TabbedPage
    {
        /// <summary>
        /// Item handed in through BindingContext; the edit-submitted path fills it from the editors
        /// and sends it to the cloud, while the draft path checks it against the local database and
        /// then clears it.
        /// </summary>
        PropItem boundData;

        /// <summary>
        /// Last local draft saved or loaded on this page; its DbId lets a later save of the same
        /// title overwrite that draft, and its title drives the "save as new" buttons.
        /// </summary>
        PropItem currentData;
        /// <summary>
        /// Starts at 1 from the constructor and gains 1 on each OnAppearing; ContentPage_Appearing
        /// zeroes it and returns early while it is positive, so that appearance does not clear the
        /// draft state.
        /// </summary>
        int tabbedSwitch; // need to prevent OnAppear to become aggressive and fire automatically
        /// <summary>
        /// True while editing an already submitted item; OnContribute then submits to the cloud
        /// instead of saving a draft, and resets this flag after the submit.
        /// </summary>
        bool isEditSubmitted;
        /// <summary>
        /// Set once a bound item has been shown; it keeps ContentPage_Appearing from discarding
        /// boundData and currentData on tab switches.
        /// </summary>
        bool isEditSaved;
        /// <summary>
        /// Proposal type being edited, or null; the matching tab's button reads Submit, and that
        /// tab's title handler stops toggling its "save as new" button.
        /// </summary>
        string editSubmittedItemType;
        /// <summary>
        /// Number of tabs when the admin tab is present; the admin tab sits at index 4.
        /// </summary>
        readonly int standardTabCount = 5;

        /// <summary>
        /// Admin tab kept after removal so it can be inserted again when admin mode is on.
        /// </summary>
        ContentPage adminTabbedPage;

        /// <summary>
        /// Dictionary lookup filled in OnAppearing; its values are split on '|' into the shown word
        /// and a key that is used for the tentative list.
        /// </summary>
        Dictionary<string, string> dictEntries;
        /// <summary>
        /// Lowercased, trimmed lexicon title as last typed; set by LexiconTitle_TextChanged and
        /// read by FindExistingEntry and LexiconTitle_Unfocused.
        /// </summary>
        string lexiconTitle;

        /// <summary>
        /// Key of the entry last added to the tentative list from the unfocus prompt; an existing
        /// entry whose value contains it is not prompted for again. It starts as a fixed string.
        /// </summary>
        string doneUid = "*****random**non-Uid-string****";

        /// <summary>
        /// editItemType names the type of a submitted item being edited; null opens the page for
        /// new drafts.
        /// </summary>
        public ContributionPage(string editItemType = null)
        {
            InitializeComponent();
            editSubmittedItemType = editItemType;
            isEditSubmitted = editItemType != null;
            tabbedSwitch++;
            // Records this page on the shared activity stack with the current UTC time.
            Activity.Stack.Push(new ActivityInfo(GetType().Name, DateTime.UtcNow)); 
        }

        /// <summary>
        /// Status panel and label of the current tab, chosen by SelectStatusControls before each
        /// status message.
        /// </summary>
        StackLayout statusStackLayout;
        Label statusBarLabel;

        /// <summary>
        /// Hides the wait panels and shows or hides the admin tab. When a PropItem is bound, it
        /// switches to that item's tab and copies its fields into the tab's editors; lexicon items
        /// stay on the first tab. It ends by loading the dictionary entries used for duplicate
        /// checks.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            App.CurrentPageName = "ContributionPage";
            tabbedSwitch += 1;

            // Hides any wait panels left visible by a previous submit.
            LexiconPleaseWaitPanel.IsVisible = false;
            GrammarPleaseWaitPanel.IsVisible = false;
            OroNotesPleaseWaitPanel.IsVisible = false;
            QuestionPleaseWaitPanel.IsVisible = false;
            MessagePleaseWaitPanel.IsVisible = false;

            if (AppSettings.IsAdminModeEnabled == true)
            {
                SetAdminTab(false);
            }
            else
            {
                SetAdminTab(true);
            }

            // An item of any type other than the four named ones is treated as a message and is
            // shown only in admin mode, since only then does the message tab exist.
            if (this.BindingContext is PropItem viewingBoundItem)
            {
                boundData = viewingBoundItem;
                isEditSaved = true;

                if (viewingBoundItem.ProposalType == "lexicon")
                {
                    LexiconTitle.Text = viewingBoundItem.ProposalEntry;
                    LexiconEntry.Text = viewingBoundItem.ProposedSolution ?? string.Empty;
                    LexiconRemarks.Text = viewingBoundItem.ProposalRemarks ?? string.Empty;
                    // For word items, MemberId holds the lexicon categories.
                    LexiconCategories.Text = viewingBoundItem.MemberId ?? string.Empty;
                }
                else if (viewingBoundItem.ProposalType == "grammar")
                {
                    CurrentPage = Children[1];
                    CurrentPage.Focus();
                    GrammarTitle.Text = viewingBoundItem.ProposalEntry;
                    GrammarEntry.Text = viewingBoundItem.ProposedSolution ?? string.Empty;
                    GrammarRemarks.Text = viewingBoundItem.ProposalRemarks ?? string.Empty;
                }
                else if (viewingBoundItem.ProposalType == "oronotes")
                {
                    CurrentPage = Children[2];
                    CurrentPage.Focus();
                    OroNotesTitle.Text = viewingBoundItem.ProposalEntry;
                    OroNotesEntry.Text = viewingBoundItem.ProposedSolution ?? string.Empty;
                }
                else if (viewingBoundItem.ProposalType == "question")
                {
                    CurrentPage = Children[3];
                    CurrentPage.Focus();
                    QuestionTitle.Text = viewingBoundItem.ProposalEntry;
                    QuestionEntry.Text = viewingBoundItem.ProposedSolution ?? string.Empty;
                }
                // Message
                else if (AppSettings.IsAdminModeEnabled == true)
                {
                    // Index 4 is the admin message tab, which SetAdminTab has just inserted in
                    // admin mode.
                    CurrentPage = Children[standardTabCount - 1];
                    CurrentPage.Focus();
                    MessageTitle.Text = viewingBoundItem.ProposalEntry;
                    MessageEntry.Text = viewingBoundItem.ProposedSolution ?? string.Empty;
                    MessageDetails.Text = viewingBoundItem.ProposalRemarks ?? string.Empty;
                    MessageCasting.Text = viewingBoundItem.MemberId ?? string.Empty;
                }
            }

            // FindExistingEntry reads this map, so the duplicate checks depend on this load having
            // finished.
            dictEntries = await CloudLexiconManager.DefaultManager.GetDictionaryEntriesAsync();
        }

        /// <summary>
        /// With isDemote true, removes the tab at index 4 when all five tabs are present and keeps
        /// it in adminTabbedPage; with false, inserts the kept tab back at index 4 when it is
        /// missing. A call that finds the tabs already in the wanted state does nothing.
        /// </summary>
        void SetAdminTab(bool isDemote=false)
        {
            switch (isDemote)
            {
                case true when Children.Count >= standardTabCount:
                    adminTabbedPage = Children[4] as ContentPage;
                    Children.Remove(adminTabbedPage);
                    break;
                // Re-insert only when the admin tab is not already present and was captured
                // earlier.
                case false when Children.Count < standardTabCount && adminTabbedPage is not null:
                    Children.Insert(4, adminTabbedPage);
                    break;
            }
        }
        /// <summary>
        /// Marks the notes tip as shown, so ContentPage_Appearing hides it from then on.
        /// </summary>
        protected override void OnDisappearing()
        {
            AppSettings.IsOroNotesTipMessageShown = true;

        }

        /// <summary>
        /// Handles every Save and Submit button. The type comes from the bound item when editing a
        /// submitted item, otherwise from the button's CommandParameter, and unknown types fall to
        /// the message case. Edits of submitted items go straight to the cloud; everything else is
        /// validated, normalized and saved as a local draft, and title clashes are settled by
        /// asking the user.
        /// </summary>
        private async void OnContribute(object sender, EventArgs e)
        {
            // take note of where I am
            Activity.Stack.Push(new ActivityInfo("ContributionPage", DateTime.UtcNow));

            var button = sender as Button;
            // CommandParameter is read only outside the edit-submitted path.
            var type = isEditSubmitted ? boundData.ProposalType : button?.CommandParameter.ToString();
            string title;
            string itemtype;
            string titlename;
            // title is the lowercased, trimmed heading used as the draft's lookup key; itemtype
            // and titlename only fill in the alert text.
            switch (type)
            {
                case "lexicon":
                    title = this.LexiconTitle.Text?.ToLower().Trim();
                    itemtype = "word";
                    titlename = "word";
                    break;
                case "grammar":
                    title = this.GrammarTitle.Text?.ToLower().Trim();
                    itemtype = "grammar";
                    titlename = "grammar title";
                    break;
                case "oronotes":
                    title = this.OroNotesTitle.Text?.ToLower().Trim();
                    itemtype = "OroNotes";
                    titlename = "title";
                    break;
                case "question":
                    title = this.QuestionTitle.Text?.ToLower().Trim();
                    itemtype = "question";
                    titlename = "question title";
                    break;
                default:
                    title = this.MessageTitle.Text?.ToLower().Trim();
                    itemtype = "message";
                    titlename = "message title";
                    break;
            }
            // check mandatory fields first
            if (title.IsBlank())
            {
                await DisplayAlert(App.Name, AppStrings.TitleFieldMustExist, AppStrings.OK);
                return;
            }
            // check submitted status of the current item
            if ( ! isEditSubmitted && currentData != null && currentData.ProposalTitle == title)
            {
                PropItem curItem = await MyItemDatabase.Instance.GetItemByIdAsync(currentData.DbId);
                if (curItem?.IsSubmitted == true)
                {
                    await DisplayAlert(App.Name, string.Format(AppStrings.ItemIsSubmitted, itemtype, titlename), AppStrings.OK);
                    return;
                }
            }
            if (isEditSubmitted)
            {
                // Disabled so the submit cannot start twice; both branches below then push another
                // page.
                button.IsEnabled = false;
                // Copies the tab's editors into the bound item and blanks the fields that the type
                // does not use. A type outside these five is sent unchanged.
                switch (boundData.ProposalType)
                {
                    case "lexicon":
                        boundData.ProposalTitle = title;
                        boundData.ProposalEntry = this.LexiconTitle.Text?.Trim();
                        boundData.ProposedSolution = this.LexiconEntry.Text?.Trim();
                        boundData.ProposalRemarks = this.LexiconRemarks.Text?.Trim();
                        boundData.MemberId = this.LexiconCategories.Text?.Trim();
                        this.LexiconPleaseWaitPanel.IsVisible = true;
                        break;
                    case "grammar":
                        boundData.ProposalTitle = title;
                        boundData.ProposalEntry = this.GrammarTitle.Text?.Trim();
                        boundData.ProposedSolution = this.GrammarEntry.Text?.Trim();
                        boundData.ProposalRemarks = this.GrammarRemarks.Text?.Trim();
                        boundData.MemberId = string.Empty;
                        this.GrammarPleaseWaitPanel.IsVisible = true;
                        break;
                    case "oronotes":
                        boundData.ProposalTitle = title;
                        boundData.ProposalEntry = this.OroNotesTitle.Text?.Trim();
                        boundData.ProposedSolution = this.OroNotesEntry.Text?.Trim();
                        boundData.ProposalRemarks = string.Empty;
                        boundData.MemberId = string.Empty;
                        this.OroNotesPleaseWaitPanel.IsVisible = true;
                        break;
                    case "question":
                        boundData.ProposalTitle = title;
                        boundData.ProposalEntry = this.QuestionTitle.Text?.Trim();
                        boundData.ProposedSolution = this.QuestionEntry.Text?.Trim();
                        boundData.ProposalRemarks = string.Empty;
                        boundData.MemberId = string.Empty;
                        this.QuestionPleaseWaitPanel.IsVisible = true;
                        break;
                    case "message":
                        boundData.ProposalTitle = title;
                        boundData.ProposalEntry = this.MessageTitle.Text?.Trim();
                        boundData.ProposedSolution = this.MessageEntry.Text?.Trim();
                        boundData.ProposalRemarks = this.MessageDetails.Text?.Trim();
                        boundData.MemberId = this.MessageCasting.Text?.Trim();
                        this.MessagePleaseWaitPanel.IsVisible = true;
                        break;
                    default:
                        break;
                }
                // isOwnEdit sends the edited item straight to the cloud, keeping its original
                // submitter and time; the local draft checks below are skipped entirely.
                await CloudLexiconManager.DefaultManager.SubmitLexiconItemAsync(boundData, isOwnEdit: true);
                // Cleared before navigation, so a later save on this page instance takes the draft
                // path.
                isEditSubmitted = false;
                await DisplayAlert(App.Name, AppStrings.Submited1Item, AppStrings.OK);
                // Return to the dictionary only when the user came from it, refreshing its list of
                // words first.
                if (App.Instance.WhereAt.Contains("DictionaryPage"))
                {
                    var dictWordList = await CloudLexiconManager.DefaultManager.GetLocalSyncLexiconAsync();
                    DictPageViewModel.DictionaryWords = dictWordList.Where(w => w.ProposalType == "lexicon").ToList();
                    await Navigation.PushAsync(new DictionaryPage(checkWhereAt: true));
                }
                else
                {
                    // Otherwise the user lands on the home page, and WhereAt is set to match.
                    App.Instance.WhereAt = "MainPage";
                    await Navigation.PushAsync(new MainPage("home"));
                }
            }
            else
            {
                // A button whose text contains "New" is a "save as new" button, which keeps the
                // old draft instead of replacing it.
                var isNewEntry = (sender as Button).Text.Contains("New");
                PropItem dbPosted = null;
                // A bound item is used only once. A demo item stops the save, a stored item
                // becomes currentData so the save below overwrites it, and boundData is then
                // cleared.
                if (boundData != null)
                {
                    dbPosted = await MyItemDatabase.Instance.GetItemByIdAsync(boundData.DbId);
                    if (dbPosted?.DataFlags == (int)DataIs.Demo)
                    {
                        await DisplayAlert(App.Name, AppStrings.CannotSaveDemo, AppStrings.OK);
                        return;
                    }
                    else if (dbPosted != null)
                    {
                        currentData = boundData;
                    }
                    boundData = null;
                }
                var now = DateTimeOffset.UtcNow;
                // The user's e-mail is stored only as an MD5 hash of its lowercased form.
                var emailHash = Extensions.QuavitoExtensions.MD5Hash(AppSettings.UserIdEmail.ToLower());
                PropItem postedItem;
                if (type == "lexicon")
                {
                    // Word normalization: 'Big.Apple' becomes 'big.apple', then 'big. apple',
                    // because a space is added after each dot and doubled spaces collapse.
                    var word = this.LexiconTitle.Text?.ToLower().Trim();
                    word = word.Replace(".",". ");
                    word = word.Replace("  ", " ");
                    if ( ! word.Contains(". ") && ! word.EndsWith(".")) word = word.ToLower();
                    // Accepts one or two runs of letters joined by at most one space, dot or
                    // hyphen, with an optional final dot and an optional tag in parentheses, such
                    // as 'run (v)'. A single letter or a three-word phrase fails.
                    Regex rxWord = new Regex(@"^[a-zA-Z]+[ \.-]?[a-zA-Z]+[\.]?$|^[a-zA-Z]+[ \.-]?[a-zA-Z]+[\.]? *\([a-zA-Z ]+\)$");
                    if ( ! rxWord.IsMatch(word))
                    {
                        await DisplayAlert(App.Name, "The English word has invalid characters. Please correct this and try again.", AppStrings.OK);
                        return;
                    }
                    // Leaves exactly one space before an opening parenthesis and none inside it,
                    // so 'run(v)' becomes 'run (v)'.
                    word = word.Replace("(", " (");
                    word = word.Replace("( ", "(");
                    word = word.Replace(" )", ")");
                    word = word.Replace("  ", " ");
                    // Stops on a known word. The user may add its key to the tentative list, but
                    // no draft is saved either way.
                    var existingEntry = this.FindExistingEntry(word);
                    if ( ! string.IsNullOrEmpty(existingEntry))
                    {
                        var wordAndKey = existingEntry.Split('|');
                        // Only the tentative-list answer stores anything, namely the key after the
                        // '|'.
                        var result = await DisplayAlert(App.Name, $"The word '{wordAndKey[0]}' already exists in the dictionary.\n\nYou can improve that entry by commenting on it so that the contributor can amend it.\n\nGalatoomi!", "Add to Tentative List", AppStrings.OK);
                        if (result && wordAndKey.Length > 1)
                        {
                            // The settings store adds this key to the saved tentative list.
                            AppSettings.TentativeEntries = new Dictionary<string, string>
                            {
                                [wordAndKey[1]] = wordAndKey[1],
                            };
                        }
                        return;
                    }
                    // The definition is optional. When present, its separators are normalized
                    // ('aa;bb' becomes 'aa,bb' and then 'aa, bb'), and it must then be letters and
                    // apostrophes forming one word of at least two characters or two words,
                    // optionally joined by a comma. Parentheses make it fail.
                    var definition = this.LexiconEntry.Text?.ToLower().Trim();
                    if ( ! definition.IsBlank())
                    {
                        definition = definition.Replace(";",",");
                        definition = definition.Replace(",", ", ");
                        definition = definition.Replace("(", " (");
                        definition = definition.Replace("  ", " ");
                        definition = definition.Replace(" ,", ",");
                        definition = definition.Replace("( ", "(");
                        definition = definition.Replace(" )", ")");
                        if ( ! definition.Contains(". ") && ! definition.EndsWith(".")) definition = definition.ToLower();
                        Regex rxDef = new Regex(@"^[a-zA-Z']+[\.]? *[,]? *[a-zA-Z']+[\.]?$");
                        if ( ! rxDef.IsMatch(definition))
                        {
                            await DisplayAlert(App.Name, "The Oromo word has invalid characters. Please correct this and try again.", AppStrings.OK);
                            return;
                        }
                    }
                    var categories = this.LexiconCategories.Text?.Trim();
                    // Title-cases the categories with the current culture, so 'noun verb' becomes
                    // 'Noun Verb'.
                    if ( ! string.IsNullOrEmpty(categories)) categories = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(categories);
                    postedItem = new PropItem()
                    {
                        EntryGuid = Guid.NewGuid().ToString(),
                        ProposalType = type,
                        ProposalTitle = title,
                        ProposalEntry = word,
                        ProposedSolution = definition,
                        ProposalRemarks = this.LexiconRemarks.Text?.Trim(),
                        Email = emailHash,
                        MemberId = categories,
                        UpdatedAt = now,
                        DataFlags = (int)DataIs.Default,
                    };
                }
                else if (type == "grammar")
                {
                    // Grammar, notes, question and message drafts also get SortingDateTime, a UTC
                    // time string in 'yy-MM-dd HH:mm:ss.fff' form; lexicon drafts do not.
                    postedItem = new PropItem()
                    {
                        EntryGuid = Guid.NewGuid().ToString(),
                        ProposalType = type,
                        ProposalTitle = title,
                        ProposalEntry = this.GrammarTitle.Text?.Trim(),
                        ProposedSolution = this.GrammarEntry.Text?.Trim(),
                        ProposalRemarks = this.GrammarRemarks.Text?.Trim(),
                        Email = emailHash,
                        MemberId = string.Empty,
                        UpdatedAt = now,
                        SortingDateTime = DateTime.UtcNow.ToString("yy-MM-dd HH:mm:ss.fff"),
                        DataFlags = (int)DataIs.Default,
                    };
                }
                else if (type == "oronotes")
                {
                    postedItem = new PropItem()
                    {
                        EntryGuid = Guid.NewGuid().ToString(),
                        ProposalType = type,
                        ProposalTitle = title,
                        ProposalEntry = this.OroNotesTitle.Text?.Trim(),
                        ProposedSolution = this.OroNotesEntry.Text?.Trim(),
                        ProposalRemarks = string.Empty,
                        Email = emailHash,
                        MemberId = string.Empty,
                        UpdatedAt = now,
                        SortingDateTime = DateTime.UtcNow.ToString("yy-MM-dd HH:mm:ss.fff"),
                        DataFlags = (int)DataIs.Default,
                    };
                }
                else if (type == "question")
                {
                    postedItem = new PropItem()
                    {
                        EntryGuid = Guid.NewGuid().ToString(),
                        ProposalType = type,
                        ProposalTitle = title,
                        ProposalEntry = this.QuestionTitle.Text?.Trim(),
                        ProposedSolution = this.QuestionEntry.Text?.Trim(),
                        ProposalRemarks = string.Empty,
                        Email = emailHash,
                        MemberId = string.Empty,
                        UpdatedAt = now,
                        SortingDateTime = DateTime.UtcNow.ToString("yy-MM-dd HH:mm:ss.fff"),
                        DataFlags = (int)DataIs.Default,
                    };
                }
                else if (type == "message")
                {
                    // A blank audience is replaced by a fixed value stored in MemberId.
                    var audience = this.MessageCasting.Text?.Trim();
                    postedItem = new PropItem()
                    {
                        EntryGuid = Guid.NewGuid().ToString(),
                        ProposalType = type,
                        ProposalTitle = title,
                        ProposalEntry = this.MessageTitle.Text?.Trim(),
                        ProposedSolution = this.MessageEntry.Text?.Trim(),
                        MemberId = !audience.IsBlank() ? audience : "D41D8CD98F00B204E9800998ECF8427E",
                        ProposalRemarks = this.MessageDetails.Text?.Trim(),
                        Email = emailHash,
                        UpdatedAt = now,
                        SortingDateTime = DateTime.UtcNow.ToString("yy-MM-dd HH:mm:ss.fff"),
                        DataFlags = (int)DataIs.Message,
                        IsDeleted = true,
                    };
                }
                else
                {
                    // Any other type reuses the stored bound item fetched above.
                    postedItem = dbPosted;
                }
                // Reconciles with the previous draft. The same title reuses its DbId so the save
                // updates it. A changed title from a plain Save deletes the old draft unless it
                // was submitted. A "save as new" with a changed title leaves the old draft in
                // place.
                if (currentData != null)
                {
                    if (currentData.ProposalTitle == title || !isNewEntry)
                    {
                        if (currentData.ProposalTitle != title)
                        {
                            PropItem curItem = await MyItemDatabase.Instance.GetItemByIdAsync(currentData.DbId);
                            if (curItem?.IsSubmitted != true) await MyItemDatabase.Instance.DeleteItemAsync(currentData);
                        }
                        else
                        {
                            postedItem.DbId = currentData.DbId;
                        }
                    }
                }
                // A result of -1 is reported as an error, 0 prompts the user to update the
                // existing entry, and any other value is the saved row id.
                var saveResult = await MyItemDatabase.Instance.SaveItemAsync(postedItem);
                var replaceItem = -1; //no
                switch (saveResult)
                {
                    case -1:
                        await DisplayAlert(App.Name, AppStrings.UnexpectedSaveError, AppStrings.OK);
                        break;
                    case 0:
                        // Agreeing sets replaceItem to 1; cancelling leaves it at -1, and nothing
                        // more is saved.
                        var doUpdate = await DisplayAlert(App.Name, AppStrings.UpdateEntryMessage, AppStrings.UpdateEntryButton, AppStrings.Cancel);
                        replaceItem = doUpdate ? 1 : -1;
                        break;
                    default:
                        DisplayStatusMessage($"entry has been saved.");
                        break;
                }
                if (replaceItem == 1)
                {
                    // Replacing works on the first stored item with the same title. A submitted
                    // one is refused and its submit date is shown; otherwise its content fields
                    // are overwritten and it is saved again.
                    var sameTitleItems = await MyItemDatabase.Instance.GetItemByTitleAsync(postedItem.ProposalTitle);
                    var existingItem = sameTitleItems.FirstOrDefault();
                    if (existingItem != null && existingItem.IsSubmitted)
                    {
                        // The submit date is shown as a short date, or left empty when SubmittedAt
                        // is unset.
                        var since = existingItem.SubmittedAt == null ? string.Empty : existingItem.SubmittedAt.Value.Date.ToShortDateString();
                        await DisplayAlert(App.Name, string.Format(AppStrings.AlreadySubmitted, since), AppStrings.OK);
                        return;
                    }
                    else if (existingItem != null)
                    {
                        existingItem.ProposalEntry = postedItem.ProposalEntry;
                        existingItem.ProposedSolution = postedItem.ProposedSolution;
                        existingItem.ProposalRemarks = postedItem.ProposalRemarks;
                        existingItem.MemberId = postedItem.MemberId;
                        existingItem.UpdatedAt = DateTimeOffset.UtcNow;
                        var updated = await MyItemDatabase.Instance.SaveItemAsync(existingItem);
                        if (updated > 0)
                        {
                            DisplayStatusMessage($"entry has been updated.");
                        }
                        else
                        {
                            await DisplayAlert(App.Name, AppStrings.UnexpectedUpdateError, AppStrings.OK);
                        }
                    }
                }
                else if (saveResult > 0)
                {
                    // The newly saved row becomes currentData, so the next save of the same title
                    // updates it.
                    currentData = await MyItemDatabase.Instance.GetItemByIdAsync(saveResult);
                }
                // Hides the lexicon and grammar "save as new" buttons; the other tabs' buttons
                // keep their state.
                this.SaveAsNewLexicon.IsVisible = false;
                this.SaveAsNewGrammar.IsVisible = false;
            }
        }

		void OnSync(object sender, System.EventArgs e)
		{
			// Pauses the shared audio player.
			CrossSimpleAudioPlayer.Current.Pause();
			var status = Preferences.Get("ALL_OFF", false);
			if (status)
				return;
		}

        async void ToolbarList_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SendDelListviewPage());
        }

        void ToolbarHome_Clicked(object sender, EventArgs e)
        {
            App.Instance.GoHomeWithClearedNavigation();
        }

        /// <summary>
        /// Focusing any custom editor records this page on the activity stack again.
        /// </summary>
        void CustomEditor_Focused(object sender, FocusEventArgs e)
        {
            Activity.Stack.Push(new ActivityInfo(GetType().Name, DateTime.UtcNow));
        }

        /// <summary>
        /// When the lexicon title loses focus, warns about a word already in the dictionary and
        /// offers to add it to the tentative list. Nothing happens for a blank title, or for the
        /// entry last added.
        /// </summary>
        async void LexiconTitle_Unfocused(object sender, FocusEventArgs e)
        {
            if (String.IsNullOrWhiteSpace(lexiconTitle)) return;

            var entryWithUuid = FindExistingEntry(lexiconTitle.Trim());
            if (!string.IsNullOrEmpty(entryWithUuid) && entryWithUuid.Contains(doneUid) == false)
            {
                var termAndGuid = entryWithUuid.Split('|');
                var addingTentative = await DisplayAlert(App.Name,
                    $"The word '{termAndGuid[0]}' already exists in the dictionary.\n\nYou can improve that entry by commenting on it so that the contributor can amend it.\n\nGalatoomi!",
                    "Add to Tentative List", AppStrings.OK);
                if (addingTentative)
                {
                    if (termAndGuid.Length > 1)
                    {
                        // Remembering the key stops this prompt from repeating for the same entry.
                        doneUid = termAndGuid[1];
                        // The settings store adds this guid, used as both key and value, to the
                        // saved tentative entries.
                        AppSettings.TentativeEntries = new Dictionary<string, string>() { [termAndGuid[1]] = termAndGuid[1] };
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the word in dictEntries as the bare word, then with ' (n)', then with ' (v)',
        /// and returns the first value found or an empty string. If the argument has a '(' after
        /// its first character, the tag is cut from lexiconTitle, and that field, not the argument,
        /// is what gets looked up.
        /// </summary>
        string FindExistingEntry(string entry)
        {
            if(entry.IndexOf("(") > 0)
                lexiconTitle = lexiconTitle.Split('(')[0]?.Trim();
            if (dictEntries.ContainsKey(lexiconTitle))
                return dictEntries[lexiconTitle];
            if (dictEntries.ContainsKey(lexiconTitle + " (n)"))
                return dictEntries[lexiconTitle + " (n)"];
            if (dictEntries.ContainsKey(lexiconTitle + " (v)"))
                return dictEntries[lexiconTitle + " (v)"];

            return string.Empty;
        }

        /// <summary>
        /// Stores the typed title, and shows "save as new" once the title differs from the saved
        /// draft's title. It is skipped while a submitted lexicon item is being edited, and when
        /// there is no draft or the text is blank.
        /// </summary>
        void LexiconTitle_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(editSubmittedItemType == "lexicon")
                return;

            lexiconTitle = (sender as Editor)?.Text?.Trim()?.ToLower();
            if(currentData?.ProposalTitle == null || QuavitoExtensions.IsBlank(currentData.ProposalTitle)) return;
            if(QuavitoExtensions.IsBlank(lexiconTitle)) return;

                SaveAsNewLexicon.IsVisible = currentData?.ProposalTitle != lexiconTitle;

        }

        /// <summary>
        /// Applies the lexicon rule to the grammar tab, comparing the lowercased, trimmed text with
        /// the draft's title.
        /// </summary>
        void GrammarEntryEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(editSubmittedItemType == "grammar")
                return;
            if (currentData?.ProposalTitle == null || QuavitoExtensions.IsBlank(currentData.ProposalTitle)) return;
            var grammarTitle = (sender as Editor)?.Text;
            if (QuavitoExtensions.IsBlank(grammarTitle)) return;
            SaveAsNewGrammar.IsVisible = currentData?.ProposalTitle != grammarTitle.ToLower().Trim();
        }

        /// <summary>
        /// Applies the same rule to the notes tab.
        /// </summary>
        void OroNotesEntryEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (editSubmittedItemType == "oronotes")
                return;
            if (currentData?.ProposalTitle == null || QuavitoExtensions.IsBlank(currentData.ProposalTitle)) return;
            var oroNotesTitle = (sender as Editor)?.Text;
            if (QuavitoExtensions.IsBlank(oroNotesTitle)) return;
            SaveAsNewOroNotes.IsVisible = currentData?.ProposalTitle != oroNotesTitle.ToLower().Trim();
        }

        /// <summary>
        /// Applies the same rule to the question tab.
        /// </summary>
        void QuestionEntryEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(editSubmittedItemType == "question")
                return;
            if (currentData?.ProposalTitle == null || QuavitoExtensions.IsBlank(currentData.ProposalTitle)) return;
            var questionTitle = (sender as Editor)?.Text;
            if (QuavitoExtensions.IsBlank(questionTitle)) return;
            SaveAsNewQuestion.IsVisible = currentData?.ProposalTitle != questionTitle.ToLower().Trim();
        }

        /// <summary>
        /// Applies the same rule to the message tab.
        /// </summary>
        void MessageEntryEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (editSubmittedItemType == "message")
                return;
            if (currentData?.ProposalTitle == null || QuavitoExtensions.IsBlank(currentData.ProposalTitle)) return;
            var messageTitle = (sender as Editor)?.Text;
            if (QuavitoExtensions.IsBlank(messageTitle)) return;
            SaveAsNewMessage.IsVisible = currentData?.ProposalTitle != messageTitle.ToLower().Trim();
        }

        /// <summary>
        /// Runs when a child tab appears. It sets the button text to Submit or Save on the tab of
        /// the type being edited, and shows the notes tip until it has been seen. While
        /// tabbedSwitch is positive it only zeroes it; later appearances drop boundData and
        /// currentData unless an edit or bound item is active, so a newly chosen tab starts without
        /// a draft.
        /// </summary>
        void ContentPage_Appearing(object sender, EventArgs e)
        {
            
            var tabTitle = (sender as ContentPage)?.Title?.ToLower();

            string saveButtonText = isEditSubmitted ? "Submit" : "Save";
            switch (tabTitle)
            {
                case "lexicon":
                {
                    if (editSubmittedItemType == tabTitle)
                        LexiconSaveButton.Text = saveButtonText;
                    break;
                }

                case "grammar":
                {
                    if (editSubmittedItemType == tabTitle)
                        GrammarSaveButton.Text =  saveButtonText;
                    break;
                }

                case "oronotes":
                {
                    if (editSubmittedItemType == tabTitle)
                        OroNotesSaveButton.Text =  saveButtonText;
                    OroNotesTipTextLabel.IsVisible = !AppSettings.IsOroNotesTipMessageShown;
                    break;
                }

                case "question":
                {
                    if (editSubmittedItemType == tabTitle)
                        QuestionSaveButton.Text = saveButtonText;
                    break;
                }

                case "message":
                {
                    if (editSubmittedItemType == tabTitle)
                        MessageSaveButton.Text = saveButtonText;
                    break;
                }
            }

            if (tabbedSwitch > 0)
            {
                tabbedSwitch = 0;
                return;
            }

            if(!isEditSubmitted && !isEditSaved)
            {
                boundData = null;
                currentData = null;
            }
        }

        /// <summary>
        /// Refreshes the shared dictionary word list with lexicon items only before opening the
        /// dictionary page.
        /// </summary>
        async void ToolbarDictionary_Clicked(object sender, EventArgs e)
        {

            DictPageViewModel.DictionaryWords = (await CloudLexiconManager.DefaultManager.GetLocalSyncLexiconAsync()).Where(x => x.ProposalType == "lexicon").ToList();
            await Navigation.PushAsync(new DictionaryPage(false));
        }

        /// <summary>
        /// Maps the selected tab to its status panel and label by position; any tab after the
        /// fourth, including the admin tab, uses the fifth pair.
        /// </summary>
        void SelectStatusControls()
        {
            if (CurrentPage == Children[0])
            {
                statusStackLayout = StatusPanel1;
                statusBarLabel = StatusLabel1;
            }
            else if (CurrentPage == Children[1])
            {
                statusStackLayout = StatusPanel2;
                statusBarLabel = StatusLabel2;
            }
            else if (CurrentPage == Children[2])
            {
                statusStackLayout = StatusPanel3;
                statusBarLabel = StatusLabel3;
            }
            else if (CurrentPage == Children[3])
            {
                statusStackLayout = StatusPanel4;
                statusBarLabel = StatusLabel4;
            }
            else
            {
                statusStackLayout = StatusPanel5;
                statusBarLabel = StatusLabel5;
            }
        }

        /// <summary>
        /// Opens the panel to a height of 32, sets the text, and starts the animation that later
        /// clears it.
        /// </summary>
        void DisplayStatusMessage(string msg)
        {
            SelectStatusControls();

            statusStackLayout.HeightRequest = 32;
            statusBarLabel.Text = msg;
            AnimateStatusLabel();
        }


        /// <summary>
        /// Collapses the panel, clears the text and stops any animation running on the label; this
        /// is called when the status animation finishes.
        /// </summary>
        void ClearStatusMessage()
        {
            statusBarLabel.Text = string.Empty;
            statusStackLayout.HeightRequest = 0;
            statusBarLabel.CancelAnimations();
        }

        /// <summary>
        /// Runs a 3500 ms animation at a 16 ms rate. For the first 10% (350 ms) the label slides in
        /// from half the screen width to 0, then holds for the remaining 3150 ms, after which
        /// ClearStatusMessage hides it.
        /// </summary>
        void AnimateStatusLabel()
        {
            var width = Application.Current.MainPage.Width;
            const uint length = 3500;

            var rot1 = new Animation(v => statusBarLabel.Rotation = v, statusBarLabel.Rotation, statusBarLabel.Rotation + 360, Easing.SpringOut,
                ClearStatusMessage);
            var yAxisExt = new Animation(v => statusBarLabel.TranslationX = v, 0, width, Easing.SpringIn, null);
            var slideIn = new Animation(v => statusBarLabel.TranslationX = v, width / 2, 0, Easing.Linear, null);
            var holdThenClear = new Animation(v => statusBarLabel.TranslationX = v, 0, 0, Easing.Linear,
                ClearStatusMessage);
            var yWave = new Animation(v => statusBarLabel.TranslationY = v, 10, 0, Easing.BounceOut, null);

            var animShow = new Animation();
            // Child ranges are fractions of the total length, so 0 to 0.1 of 3500 ms is the 350 ms
            // slide.
            animShow.Add(0, 0.1, slideIn);
            animShow.Add(0.1, 1, holdThenClear);

            // Committed on the label under the name "StatusMessage"; CancelAnimations in
            // ClearStatusMessage stops it.
            animShow.Commit(statusBarLabel, "StatusMessage", 16, length);
        }

    }
}
