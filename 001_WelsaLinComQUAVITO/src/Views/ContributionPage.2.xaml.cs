using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using WelsaLin.Com.QUAVITO.CloudData;
using WelsaLin.Com.QUAVITO.Data;
using WelsaLin.Com.QUAVITO.Extensions;
using WelsaLin.Com.QUAVITO.Models;
using WelsaLin.Com.QUAVITO.Settings;
using WelsaLin.Com.QUAVITO.Strings;
using WelsaLin.Com.QUAVITO.Utilities;
using WelsaLin.Com.QUAVITO.ViewModels;
using Xamarin.Forms;

namespace WelsaLin.Com.QUAVITO.Views
{
    public partial class ContributionPage : TabbedPage
    {
        /// <summary>
        /// Handles both a fresh proposal and the re-submission of an already submitted item;
        /// isEditSubmitted selects the branch, and when it is set the type comes from boundData
        /// instead of the button.
        /// </summary>
        private async void OnContribute(object sender, EventArgs e)
        {
            // take note of where I am
            Activity.Stack.Push(new ActivityInfo("ContributionPage", DateTime.UtcNow));

            var button = sender as Button;
            // When not editing, the proposal type is the button's CommandParameter; any value
            // other than the four named types falls through to the message fields below.
            var type = isEditSubmitted ? boundData.ProposalType : button?.CommandParameter.ToString();
            string title;
            string itemtype;
            string titlename;
            switch (type)
            {
                case "lexicon":
                    // Titles are lower-cased and trimmed so the equality checks against
                    // currentData.ProposalTitle further down compare normalised text.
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
                // The button stays disabled for the rest of this path; nothing shown here turns it
                // back on.
                button.IsEnabled = false;
                switch (boundData.ProposalType)
                {
                    case "lexicon":
                        boundData.ProposalTitle = title;
                        boundData.ProposalEntry = this.LexiconTitle.Text?.Trim();
                        boundData.ProposedSolution = this.LexiconEntry.Text?.Trim();
                        boundData.ProposalRemarks = this.LexiconRemarks.Text?.Trim();
                        // For lexicon and message items MemberId carries the categories or the
                        // audience text rather than a member identifier.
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
                // forceSubmitted and postOnly send the edited item straight to the cloud as a
                // submitted post; the local draft checks below are skipped entirely.
                await CloudLexiconManager.DefaultManager.SubmitLexiconItemAsync(boundData, forceSubmitted: true, postOnly: true);
                // Cleared before navigating so the next press on this page is treated as a new
                // proposal.
                isEditSubmitted = false;
                await DisplayAlert(App.Name, AppStrings.Submited1Item, AppStrings.OK);
                // Return to the dictionary only when the user came from it, refreshing its list to
                // hold only unsubmitted words first.
                if (App.Instance.WhereAt.Contains("DictionaryPage"))
                {
                    var dictWordList = await CloudLexiconManager.DefaultManager.GetLocalSyncLexiconAsync();
                    DictPageViewModel.DictionaryWords = dictWordList.Where(w => !w.IsSubmitted).ToList();
                    await Navigation.PushAsync(new DictionaryPage(withAccess: true));
                }
                else
                {
                    App.Instance.WhereAt = "MainPage";
                    await Navigation.PushAsync(new MainPage("home"));
                }
            }
            else
            {
                // The button caption decides whether this save is a new entry or a replacement of
                // the item currently loaded.
                var isNewEntry = (sender as Button).Text.Contains("New");
                PropItem dbPosted = null;
                // boundData is the item passed in for editing; it is consumed once and cleared,
                // and becomes currentData only if it still exists in the local database.
                if (boundData != null)
                {
                    PropItem curItem = await MyItemDatabase.Instance.GetItemByIdAsync(boundData.DbId);
                    dbPosted = curItem;
                    // Demo items are read-only and must never be overwritten by a local save.
                    if (dbPosted?.DataFlags == (int)PropDataFlag.Demo)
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
                var hash = Extensions.QuavitoExtensions.MD5Hash(AppSettings.EmailAddress);
                PropItem PostedItem;
                if (type == "lexicon")
                {
                    var word = this.LexiconTitle.Text?.ToLower().Trim();
                    // Normalises abbreviations so "a.b" becomes "a. b" before validation; the
                    // double-space pass removes the extra space when one was already typed.
                    word = word.Replace(".",". ");
                    word = word.Replace("  ", " ");
                    if ( ! word.Contains(". ") && ! word.EndsWith(".")) word = word.ToLower();
                    // Accepts one or two Latin-letter words joined by a space, dot or hyphen, with
                    // an optional trailing dot, optionally followed by a parenthesised note, e.g.
                    // "ice-cream (food)".
                    Regex rxWord = new Regex(@"^[a-zA-Z]+[ \.-]?[a-zA-Z]+[\.]?$|[a-zA-Z]+[ \.-]?[a-zA-Z]+[\.]? *\([a-zA-Z ]+\)$");
                    if ( ! rxWord.IsMatch(word))
                    {
                        await DisplayAlert(App.Name, "The English word has invalid characters. Please correct this and try again.", AppStrings.OK);
                        return;
                    }
                    // Parentheses are re-spaced after validation so stored words share one format,
                    // e.g. "tea(drink )" becomes "tea (drink)".
                    word = word.Replace("(", " (");
                    word = word.Replace("( ", "(");
                    word = word.Replace(" )", ")");
                    word = word.Replace("  ", " ");
                    // A non-empty result means the word is already in the dictionary; the text is
                    // "word|key", and the key part may be absent.
                    var exists = this.IsEntryExists(word);
                    if ( ! string.IsNullOrEmpty(exists))
                    {
                        var vals = exists.Split('|');
                        var result = await DisplayAlert(App.Name, $"The word '{vals[0]}' already exists in the dictionary.\n\nYou can improve that entry by commenting on it so that the contributor can amend it.\n\nGalatoomi!", "Add to Tentative List", AppStrings.OK);
                        if (result && vals.Length > 1)
                        {
                            // Replaces the whole tentative list with this single key rather than
                            // adding to it.
                            AppSettings.TentativeEntries = new Dictionary<string, string>
                            {
                                [vals[1]] = vals[1],
                            };
                        }
                        return;
                    }
                    var defi = this.LexiconEntry.Text?.ToLower().Trim();
                    if ( ! defi.IsBlank())
                    {
                        // Semicolons become commas and separators are re-spaced, so "a;b" ends as
                        // "a, b" before the pattern check.
                        defi = defi.Replace(";",",");
                        defi = defi.Replace(",", ", ");
                        defi = defi.Replace("(", " (");
                        defi = defi.Replace("  ", " ");
                        defi = defi.Replace(" ,", ",");
                        defi = defi.Replace("( ", "(");
                        defi = defi.Replace(" )", ")");
                        if ( ! defi.Contains(". ") && ! defi.EndsWith(".")) defi = defi.ToLower();
                        // The definition may hold at most two words, apostrophes allowed,
                        // separated by an optional comma; a blank definition skips this check and
                        // is stored as is.
                        Regex rxDef = new Regex(@"^[a-zA-Z']+[\.]? *[,]? *[a-zA-Z']+[\.]?$");
                        if ( ! rxDef.IsMatch(defi))
                        {
                            await DisplayAlert(App.Name, "The Oromo word has invalid characters. Please correct this and try again.", AppStrings.OK);
                            return;
                        }
                    }
                    var cths = this.LexiconCategories.Text?.Trim();
                    // Categories are stored in title case, e.g. "food items" becomes "Food Items".
                    if ( ! string.IsNullOrEmpty(cths)) cths = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(cths);
                    PostedItem = new PropItem()
                    {
                        EntryGuid = Guid.NewGuid().ToString(),
                        ProposalType = type,
                        ProposalTitle = title,
                        ProposalEntry = word,
                        ProposedSolution = defi,
                        ProposalRemarks = this.LexiconRemarks.Text?.Trim(),
                        Email = hash,
                        MemberId = cths,
                        UpdatedAt = now,
                        DataFlags = (int)PropDataFlag.None,
                    };
                }
                else if (type == "grammar")
                {
                    PostedItem = new PropItem()
                    {
                        EntryGuid = Guid.NewGuid().ToString(),
                        ProposalType = type,
                        ProposalTitle = title,
                        ProposalEntry = this.GrammarTitle.Text?.Trim(),
                        ProposedSolution = this.GrammarEntry.Text?.Trim(),
                        ProposalRemarks = this.GrammarRemarks.Text?.Trim(),
                        Email = hash,
                        MemberId = string.Empty,
                        UpdatedAt = now,
                        SortingDateTime = DateTime.UtcNow.ToString("yy-MM-dd HH:mm:ss.fff"),
                        DataFlags = (int)PropDataFlag.None,
                    };
                }
                else if (type == "oronotes")
                {
                    PostedItem = new PropItem()
                    {
                        EntryGuid = Guid.NewGuid().ToString(),
                        ProposalType = type,
                        ProposalTitle = title,
                        ProposalEntry = this.OroNotesTitle.Text?.Trim(),
                        ProposedSolution = this.OroNotesEntry.Text?.Trim(),
                        ProposalRemarks = string.Empty,
                        Email = hash,
                        MemberId = string.Empty,
                        UpdatedAt = now,
                        SortingDateTime = DateTime.UtcNow.ToString("yy-MM-dd HH:mm:ss.fff"),
                        DataFlags = (int)PropDataFlag.None,
                    };
                }
                else if (type == "question")
                {
                    PostedItem = new PropItem()
                    {
                        EntryGuid = Guid.NewGuid().ToString(),
                        ProposalType = type,
                        ProposalTitle = title,
                        ProposalEntry = this.QuestionTitle.Text?.Trim(),
                        ProposedSolution = this.QuestionEntry.Text?.Trim(),
                        ProposalRemarks = string.Empty,
                        Email = hash,
                        MemberId = string.Empty,
                        UpdatedAt = now,
                        SortingDateTime = DateTime.UtcNow.ToString("yy-MM-dd HH:mm:ss.fff"),
                        DataFlags = (int)PropDataFlag.None,
                    };
                }
                else if (type == "message")
                {
                    var aud = this.MessageCasting.Text?.Trim();
                    PostedItem = new PropItem()
                    {
                        EntryGuid = Guid.NewGuid().ToString(),
                        ProposalType = type,
                        ProposalTitle = title,
                        ProposalEntry = this.MessageTitle.Text?.Trim(),
                        ProposedSolution = this.MessageEntry.Text?.Trim(),
                        MemberId = !aud.IsBlank() ? aud : "D41D8CD98F00B204E9800998ECF8427E",
                        ProposalRemarks = this.MessageDetails.Text?.Trim(),
                        Email = hash,
                        UpdatedAt = now,
                        SortingDateTime = DateTime.UtcNow.ToString("yy-MM-dd HH:mm:ss.fff"),
                        DataFlags = (int)PropDataFlag.LocalMsg,
                        IsDeleted = true,
                    };
                }
                else
                {
                    // Unknown types reuse the item read from the database, which is null when
                    // boundData was not set.
                    PostedItem = dbPosted;
                }
                if (currentData != null)
                {
                    // A rename of the loaded item deletes the old unsubmitted row; an unchanged
                    // title reuses its DbId so the save updates that row instead of inserting.
                    if (currentData.ProposalTitle == title || !isNewEntry)
                    {
                        if (currentData.ProposalTitle != title)
                        {
                            PropItem curItem = await MyItemDatabase.Instance.GetItemByIdAsync(currentData.DbId);
                            if (curItem?.IsSubmitted != true) await MyItemDatabase.Instance.DeleteItemAsync(currentData);
                        }
                        else
                        {
                            PostedItem.DbId = currentData.DbId;
                        }
                    }
                }
                // SaveItemAsync returns -1 on failure, 0 when an entry with the same key exists,
                // otherwise the new row id.
                var saveAs = await MyItemDatabase.Instance.SaveItemAsync(PostedItem);
                var replaceItem = -1; //no
                switch (saveAs)
                {
                    case -1:
                        await DisplayAlert(App.Name, AppStrings.UnexpectedSaveError, AppStrings.OK);
                        break;
                    case 0:
                        var doUpdate = await DisplayAlert(App.Name, AppStrings.UpdateEntryMessage, AppStrings.UpdateEntryButton, AppStrings.Cancel);
                        replaceItem = doUpdate ? 1 : -1;
                        break;
                    default:
                        DisplayStatusMessage($"entry has been saved.");
                        break;
                }
                if (replaceItem == 1)
                {
                    // On confirmed replace, the existing row is looked up by title and updated
                    // field by field, unless it has already been submitted.
                    var params1 = await MyItemDatabase.Instance.GetItemByEmailAsync(PostedItem.ProposalTitle);
                    var dbexists = params1.FirstOrDefault();
                    if (dbexists != null && dbexists.IsSubmitted)
                    {
                        var since = dbexists.SubmittedAt == null ? string.Empty : dbexists.SubmittedAt.Value.Date.ToShortDateString();
                        await DisplayAlert(App.Name, string.Format(AppStrings.AlreadySubmitted, since), AppStrings.OK);
                        return;
                    }
                    else if (dbexists != null)
                    {
                        dbexists.ProposalEntry = PostedItem.ProposalEntry;
                        dbexists.ProposedSolution = PostedItem.ProposedSolution;
                        dbexists.ProposalRemarks = PostedItem.ProposalRemarks;
                        dbexists.MemberId = PostedItem.MemberId;
                        dbexists.UpdatedAt = DateTimeOffset.UtcNow;
                        var updated = await MyItemDatabase.Instance.SaveItemAsync(dbexists);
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
                else if (saveAs > 0)
                {
                    // After a fresh save the stored row becomes currentData, so a second press
                    // with the same title updates it instead of duplicating.
                    var saved = await MyItemDatabase.Instance.GetItemByIdAsync(saveAs);
                    currentData = saved;
                }
                // The save-as-new buttons are hidden after any save attempt that reaches this
                // point.
                this.SaveAsNewLexicon.IsVisible = false;
                this.SaveAsNewGrammar.IsVisible = false;
            }
        }
    }
}
