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

namespace WelsaLin.Com.QUAVITO.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContributionPage : TabbedPage
    {
        PropItem boundData;

        PropItem currentData;
        /// <summary>
        /// The constructor sets this to 1, so the first ContentPage_Appearing only resets it to 0
        /// and returns early. That keeps the first tab appearance from clearing boundData and
        /// currentData.
        /// </summary>
        int tabbedSwitch; // need to prevent OnAppear to become aggressive and fire automatically
        bool isEditSubmitted;
        bool isEditSaved;
        string editSubmittedItemType;
        readonly int standardTabCount = 5;

        ContentPage adminTabbedPage;

        Dictionary<string, string> dictEntries;
        string lexiconTitle;

        /// <summary>
        /// This is a placeholder that LexiconTitle_Unfocused checks with Contains. Once the user
        /// adds a word to the tentative list, it is replaced with that word's guid, so the same
        /// entry does not prompt again.
        /// </summary>
        string doneUid = "*****random**non-Uid-string****";

        public ContributionPage(string arg = null)
        {
            InitializeComponent();
            // The argument is compared with the lower-cased tab titles ("lexicon", "grammar",
            // "oronotes", "question", "message") to find the one tab being edited.
            editSubmittedItemType = arg;
            // Any non-null argument puts the page in edit mode. Edit mode skips the duplicate
            // checks on save and labels the edited tab's button "Submit".
            isEditSubmitted = arg != null;
            tabbedSwitch++;
            // Push one activity record each time a page is created. CustomEditor_Focused pushes
            // another each time an editor gains focus.
            Activity.Stack.Push(new ActivityInfo(GetType().Name, DateTime.UtcNow)); 
        }

        StackLayout statusStackLayout;
        Label statusBarLabel;



        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                if (App.IsServiceOffline)
                {
                    throw new ApiException(ErrorType.NoService);
                }
                // This task is discarded, not awaited. Its failures do not reach the catch below,
                // and it does not hold up loading the tab.
                _ = GotoTest();
                // Titles are lower-cased so they match the case labels below.
                var currPage = CurrentPage?.Title?.ToLower();
                // Return quietly when there is no current tab yet, but only after the
                // offline-service check above has run.
                if (currPage == null) return;
                if (App.Connectivity == false) throw new ApiException(ErrorType.NoNetwork);
                PropItem item;
                switch (currPage)
                {
                    case "lexicon":
                    {
                        // lexiconTitle is the trimmed, lower-cased title kept by
                        // LexiconTitle_TextChanged. It is not read straight from the editor.
                        item = await CloudLexiconManager.DefaultManager.GetLexiconTitleAsync(lexiconTitle);
                        var isTitleExist = (item != null);
                        // A gold title background marks a word that is already in the dictionary.
                        LexiconTitle.BackgroundColor = isTitleExist ? Color.Gold : Color.White;
                        if (isTitleExist)
                        {
                            LexiconEntry.Text = item.ProposalEntry;
                            LexiconCategories.Text = string.Join(",", item.Categories);
                            StatusLabel1.Text =
                                $"ERROR: [{lexiconTitle}] is in the Dictionary. Make correction or comment on the existing record.";
                            // Show the wait panel for 4 seconds with the duplicate message, then
                            // collapse it back to zero height.
                            LexiconPleaseWaitPanel.HeightRequest = 32;
                            LexiconPleaseWaitPanel.IsVisible = true;
                            await Task.Delay(4000);
                            LexiconPleaseWaitPanel.HeightRequest = 0;
                            LexiconPleaseWaitPanel.IsVisible = false;
                        }

                        if (boundData != null)
                        {
                            // ??= only fills the fields boundData leaves null with the server's
                            // values, so anything the user has already bound wins.
                            boundData.ProposalTitle ??= item.ProposalTitle;
                            boundData.ProposalEntry ??= item.ProposalEntry;
                            boundData.Categories ??= item.Categories;
                            boundData.ProposalRemarks ??= item.ProposalRemarks;
                        }
                        // Bound data takes priority. The fetched record is used only when nothing
                        // is bound, and currentData stays null if neither exists.
                        currentData = boundData ?? item;

                        if (boundData != null)
                        {
                            LexiconTitle.Text = boundData.ProposalTitle;
                            LexiconEntry.Text = boundData.ProposalEntry;
                            LexiconCategories.Text = string.Join(",", boundData.Categories);
                            LexiconRemarks.Text = boundData.ProposalRemarks;
                            // When an existing title is loaded, a "Submit" button is relabelled
                            // "Save".
                            if (SaveAsNewLexicon.IsVisible && LexiconSaveButton.Text == "Submit")
                            {
                                LexiconSaveButton.Text = "Save";
                            }
                        }

                        // Offer "save as new" only when a record is loaded and its title already
                        // exists on the server.
                        SaveAsNewLexicon.IsVisible = currentData != null && isTitleExist;
                        break;
                    }

                    case "grammar":
                        item = await CloudLexiconManager.DefaultManager.GetGrammarRuleAsync(GrammarTitle.Text);
                        if (boundData != null)
                        {
                            boundData.ProposalTitle ??= item.ProposalTitle;
                            boundData.ProposalEntry ??= item.ProposalEntry;
                            boundData.ProposalRemarks ??= item.ProposalRemarks;
                        }
                        currentData = boundData ?? item;
                        if (boundData != null)
                        {
                            GrammarTitle.Text = boundData.ProposalTitle;
                            GrammarEntry.Text = boundData.ProposalEntry;
                            GrammarRemarks.Text = boundData.ProposalRemarks;
                        }

                        SaveAsNewGrammar.IsVisible = currentData != null;
                        break;

                    case "oronotes":
                        item = await CloudLexiconManager.DefaultManager.GetOroNoteAsync(OroNotesTitle.Text);
                        if (boundData != null)
                        {
                            boundData.ProposalTitle ??= item.ProposalTitle;
                            boundData.ProposalEntry ??= item.ProposalEntry;
                        }
                        currentData = boundData ?? item;
                        if (boundData != null)
                        {
                            OroNotesTitle.Text = boundData.ProposalTitle;
                            OroNotesEntry.Text = boundData.ProposalEntry;
                        }

                        SaveAsNewOroNotes.IsVisible = currentData != null;
                        break;

                    case "question":
                        item = await CloudLexiconManager.DefaultManager.GetQuestionAsync(QuestionTitle.Text);
                        if (boundData != null)
                        {
                            boundData.ProposalTitle ??= item.ProposalTitle;
                            boundData.ProposalEntry ??= item.ProposalEntry;
                        }
                        currentData = boundData ?? item;
                        if (boundData != null)
                        {
                            QuestionTitle.Text = boundData.ProposalTitle;
                            QuestionEntry.Text = boundData.ProposalEntry;
                        }

                        SaveAsNewQuestion.IsVisible = currentData != null;
                        break;

                    case "message":
                        item = await CloudLexiconManager.DefaultManager.GetMessageAsync(MessageTitle.Text);
                        if (boundData != null)
                        {
                            boundData.ProposalTitle ??= item.ProposalTitle;
                            boundData.ProposalEntry ??= item.ProposalEntry;
                            boundData.ProposalRemarks ??= item.ProposalRemarks;
                        }
                        currentData = boundData ?? item;
                        if (boundData != null)
                        {
                            MessageTitle.Text = boundData.ProposalTitle;
                            MessageEntry.Text = boundData.ProposalEntry;
                            MessageDetails.Text = boundData.ProposalRemarks;
                        }

                        SaveAsNewMessage.IsVisible = currentData != null;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Plain exceptions are wrapped so that every failure can be sorted by Kind. Only
                // network and service errors get a specific message.
                var apiException = ex is ApiException ? ex as ApiException : new ApiException(ex);
                if (apiException.Kind == ErrorType.NoNetwork || apiException.Kind == ErrorType.NoService)
                {
                    await DisplayAlert(App.Name, App.StringsResource.GetCallApiError(apiException.Kind), AppStrings.Close);
                }
                else
                {
                    await DisplayAlert(App.Name, AppStrings.Sorry, AppStrings.Close);
                }

                // setControls must run first, because ClearStatusMessage writes to the status
                // panel and label fields that setControls assigns.
                setControls();
                ClearStatusMessage();
            }
        }

        void SetAdminTab(bool isDemote=false)
        {
            switch (isDemote)
            {
                // The admin tab is the fifth child (index 4). Demoting removes it but keeps a
                // reference so it can be inserted again later.
                case true when Children.Count > standardTabCount:
                    adminTabbedPage = Children[4] as ContentPage;
                    Children.Remove(adminTabbedPage);
                    break;
                // Re-insert only when the admin tab is not already present and was captured
                // earlier. The literal 5 matches standardTabCount.
                case false when Children.Count <= 5 && adminTabbedPage is not null:
                    Children.Insert(4, adminTabbedPage);
                    break;
            }
        }
        protected override void OnDisappearing()
        {
            // After the page has been shown once, the OroNotes tip stays hidden on later visits.
            AppSettings.IsOroNotesTipMessageShown = true;

        }
        async Task GotoTest()
        {
            await CloudLexiconManager.DefaultManager.GetMessagesAsync("", false);
            "".MD5Hash();
        }
        async void SaveButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (App.Connectivity == false) throw new ApiException(ErrorType.NoNetwork);
                var btn = ((Button)sender);
                var pageName = btn.ClassId;
                var loginId = AppSettings.UserProfile?.GUID;

                var isAdmin = AppSettings.IsAdmin;
                PropItem lexiconItem;
                switch (pageName)
                {
                    case "Lexicon":
                        {
                            // The Lexicon case discards this task, while the other tabs call
                            // SaveButton without the discard.
                            _ = ((Button)sender).SaveButton("Lexicon");
                            var titleTerm = LexiconTitle.Text;

                            // currentData must already have been loaded by OnAppearing. Without it
                            // the save is rejected with the "specify word" message.
                            if (titleTerm == null || titleTerm == "" || currentData == null)
                                throw new Exception(AppStrings.SpecifyTargetWord);

                            var lexiconTitle = titleTerm;
                            // Only new saves check for an existing title. Edits and submits of an
                            // existing entry skip the check.
                            if (isEditSubmitted == false) // 'Save'
                            {
                                var existedEntry = CloudLexiconManager.DefaultManager.GetLexiconTitleExistAsync(lexiconTitle).Result;
                                if (existedEntry != null)
                                {
                                    await DisplayAlert(App.Name, $"'{lexiconTitle}' already exists in the Dictionary.\nUpdate the entry instead, or check with the Administrator if you really want to create another.", AppStrings.Close);
                                    // Returning here skips the navigation pop, so the user stays
                                    // on the form; the finally block still resets the status bar.
                                    return;
                                }
                            }

                            currentData.ProposalType = pageName.ToLower();
                            currentData.ProposalTitle = lexiconTitle;
                            currentData.ProposalEntry = LexiconEntry.Text;
                            // Each token overwrites Categories, so the last token decides. For
                            // example, "n,v" gives {"verb"}, while "n,foo" gives the raw split
                            // {"n","foo"}.
                            var ctgs = LexiconCategories.Text.Split(',');
                            foreach (var item in ctgs)
                            {
                                switch (item)
                                {
                                    case "n":
                                        currentData.Categories = new[] { "noun" };
                                        break;
                                    case "v":
                                        currentData.Categories = new[] { "verb" };
                                        break;
                                    case "adj":
                                        currentData.Categories = new[] { "adjective" };
                                        break;
                                    case "adv":
                                        currentData.Categories = new[] { "adverb" };
                                        break;
                                    case "pro":
                                        currentData.Categories = new[] { "pronoun" };
                                        break;
                                    default:
                                        currentData.Categories = LexiconCategories.Text.Split(',');
                                        break;
                                }
                            }

                            currentData.ProposalRemarks = LexiconRemarks.Text;
                            // The poster guid is cleared and then set only for a logged-in user,
                            // so anonymous proposals carry a null guid.
                            currentData.ProposalPosterGuid = null;
                            currentData.ProposalSubmitted = DateTime.UtcNow;
                            currentData.ReferType = Enums.RefereeDecisions.None;

                            if (!string.IsNullOrEmpty(loginId))
                            {
                                currentData.ProposalPosterName = AppSettings.UserProfile.Name;
                                currentData.ProposalPosterGuid = loginId;
                            }

                            PropItem resultX;
                            //this means a submission request waiting to be reviewed by Admin
                            bool isProposalTypeStatusNew = currentData.ProposalStatus == Enums.ProposalStatusTypes.New;
                            switch(isAdmin)
                            {
                                // Administrator saves are marked approved and upserted directly,
                                // with no review step.
                                case true:
                                    currentData.ReferType = Enums.RefereeDecisions.Approved;
                                    resultX = await CloudLexiconManager.DefaultManager.UpsertLexiconItemAsync(currentData);
                                    break;
                                default:
                                    switch(isEditSubmitted)
                                    {
                                        case true:
                                            // An edit of a proposal still awaiting review keeps
                                            // the New status and is sent as a submit. An edit of
                                            // any other record is marked approved.
                                            if (isProposalTypeStatusNew)
                                            {
                                                currentData.ProposalStatus = Enums.ProposalStatusTypes.New;
                                                resultX = await CloudLexiconManager.DefaultManager.UpdateLexiconItemAsync(currentData); //i.e. Submit
                                            }
                                            else
                                            {
                                                currentData.ReferType = Enums.RefereeDecisions.Approved;
                                                resultX = await CloudLexiconManager.DefaultManager.UpdateLexiconItemAsync(currentData);
                                            }

                                            break;
                                        // A new proposal from a non-admin is stored as New so that
                                        // it waits for review.
                                        case false:
                                            currentData.ProposalStatus = Enums.ProposalStatusTypes.New;
                                            resultX = await CloudLexiconManager.DefaultManager.UpsertLexiconItemAsync(currentData);
                                            break;
                                    }

                                    break;
                            }
                            
                            // Re-read the saved record to thank its original poster by name,
                            // falling back to the current user when none is found.
                            if (resultX != null)
                            {
                                var validLexiconRecord = CloudLexiconManager.DefaultManager.GetLexiconTitleExistAsync(lexiconTitle).Result;
                                await DisplayAlert("", string.Format(AppStrings.ThankYou, validLexiconRecord?.ProposalPosterName ?? AppSettings.UserProfile.Name), AppStrings.Close, AppStrings.ViewList);
                            }

                            break;
                        }
                    case "Grammar":
                        {
                            btn.SaveButton("Grammar");
                            // Grammar titles are trimmed, and unlike the other tabs, Grammar has
                            // no duplicate-title check before saving.
                            var titleTerm = GrammarTitle.Text?.Trim();
                            if (titleTerm == null || titleTerm == "" || currentData == null)
                                throw new Exception(AppStrings.SpecifyGrammaticalPatternTitle);
                            currentData.ProposalType = pageName.ToLower();
                            currentData.ProposalPosterGuid = null;
                            currentData.ProposalSubmitted = DateTime.UtcNow;
                            currentData.ReferType = Enums.RefereeDecisions.None;

                            currentData.ProposalTitle = titleTerm;

                            // The entry text is trimmed without a null check, while the remarks
                            // use ?. and may stay null.
                            currentData.ProposalEntry = GrammarEntry.Text.Trim();
                            currentData.ProposalRemarks = GrammarRemarks.Text?.Trim();
                            if (!string.IsNullOrEmpty(loginId))
                            {
                                currentData.ProposalPosterName = AppSettings.UserProfile.Name;
                                currentData.ProposalPosterGuid = loginId;
                            }

                            PropItem resultG;
                            switch(isAdmin)
                            {
                                case true:
                                    currentData.ReferType = Enums.RefereeDecisions.Approved;
                                    resultG = await CloudLexiconManager.DefaultManager.UpsertGrammarItemAsync(currentData);
                                    break;
                                default:
                                    switch(isEditSubmitted)
                                    {
                                        case true:
                                            currentData.ReferType = Enums.RefereeDecisions.Approved;
                                            resultG = await CloudLexiconManager.DefaultManager.UpdateGrammarItemAsync(currentData);
                                            break;
                                        case false:
                                            currentData.ProposalStatus = Enums.ProposalStatusTypes.New;
                                            resultG = await CloudLexiconManager.DefaultManager.UpsertGrammarItemAsync(currentData);
                                            break;
                                    }

                                    break;
                            }
                            if (resultG != null)
                            {
                                var validGrammarRecord = CloudLexiconManager.DefaultManager.GetGrammarRuleExistAsync(titleTerm).Result;
                                await DisplayAlert("", string.Format(AppStrings.ThankYou, validGrammarRecord?.ProposalPosterName ?? AppSettings.UserProfile.Name), AppStrings.Close, AppStrings.ViewList);
                            }

                            break;
                        }

                    case "OroNotes":
                        {
                            btn.SaveButton("OroNotes");
                            var titleTerm = OroNotesTitle.Text?.Trim();
                            if (titleTerm == null || titleTerm == "" || currentData == null)
                                throw new Exception(AppStrings.SpecifyOroNoteTitle);

                            var pageTitle = titleTerm;
                            if (isEditSubmitted == false) // 'Save'
                            {
                                if (CloudLexiconManager.DefaultManager.GetOroNoteExistAsync(pageTitle).Result != null)
                                {
                                    await DisplayAlert(App.Name, $"'{pageTitle}' already exists in the Dictionary.\nUpdate the entry instead, or check with the Administrator if you really want to create another.", AppStrings.Close);
                                    return;
                                }
                            }
                            currentData.ProposalTitle = pageTitle;
                            currentData.ProposalEntry = OroNotesEntry.Text.Trim();
                            currentData.ProposalType = pageName.ToLower();
                            currentData.ProposalPosterGuid = null;
                            currentData.ProposalSubmitted = DateTime.UtcNow;
                            currentData.ReferType = Enums.RefereeDecisions.None;
                            if (!string.IsNullOrEmpty(loginId))
                            {
                                currentData.ProposalPosterName = AppSettings.UserProfile.Name;
                                currentData.ProposalPosterGuid = loginId;
                            }

                            PropItem resultO;
                            switch(isAdmin)
                            {
                                case true:
                                    currentData.ReferType = Enums.RefereeDecisions.Approved;
                                    // OroNotes, Messages and Questions also set ProposalStatus to
                                    // Approved for administrators, which Lexicon and Grammar leave
                                    // unchanged.
                                    currentData.ProposalStatus = Enums.ProposalStatusTypes.Approved;
                                    resultO = await CloudLexiconManager.DefaultManager.UpsertOroItemAsync(currentData);
                                    break;
                                default:
                                    switch(isEditSubmitted)
                                    {
                                        case true:
                                            currentData.ReferType = Enums.RefereeDecisions.Approved;
                                            // Non-admin edits here are marked approved as a
                                            // referee decision but stay New in status.
                                            currentData.ProposalStatus = Enums.ProposalStatusTypes.New;
                                            resultO = await CloudLexiconManager.DefaultManager.UpdateOroItemAsync(currentData);
                                            break;
                                        case false:
                                            currentData.ProposalStatus = Enums.ProposalStatusTypes.New;
                                            resultO = await CloudLexiconManager.DefaultManager.UpsertOroItemAsync(currentData);
                                            break;
                                    }

                                    break;
                            }
                            if (resultO != null)
                            {
                                var validOronotesRecord = CloudLexiconManager.DefaultManager.GetOroNoteExistAsync(pageTitle).Result;
                                await DisplayAlert("", string.Format(AppStrings.ThankYou, validOronotesRecord?.ProposalPosterName ?? AppSettings.UserProfile.Name), AppStrings.Close, AppStrings.ViewList);
                            }

                            break;
                        }

                    case "Messages":
                        {
                            btn.SaveButton("Message");
                            var titleTerm = MessageTitle.Text?.Trim();
                            if (titleTerm == null || titleTerm == "" || currentData == null)
                                throw new Exception(AppStrings.SpecifyTargetWord);

                            var pageTitle = titleTerm;
                            if (isEditSubmitted == false) // 'Save'
                            {
                                if(CloudLexiconManager.DefaultManager.GetMessageExistAsync(pageTitle).Result != null)
                                {
                                    await DisplayAlert(App.Name, $"'{pageTitle}' already exists in the Dictionary.\nUpdate the entry, or check with the Administrator if you really want to create another.", AppStrings.Close);
                                    return;
                                }
                            }
                            currentData.ProposalTitle = pageTitle;
                            currentData.ProposalEntry = MessageEntry.Text.Trim();
                            currentData.ProposalRemarks = MessageDetails.Text?.Trim();
                            currentData.ProposalType = pageName.ToLower();
                            currentData.ProposalPosterGuid = null;
                            currentData.ProposalSubmitted = DateTime.UtcNow;
                            currentData.ReferType = Enums.RefereeDecisions.None;
                            if (!string.IsNullOrEmpty(loginId))
                            {
                                currentData.ProposalPosterName = AppSettings.UserProfile.Name;
                                currentData.ProposalPosterGuid = loginId;
                            }

                            PropItem resultM;
                            switch(isAdmin)
                            {
                                case true:
                                    currentData.ReferType = Enums.RefereeDecisions.Approved;
                                    currentData.ProposalStatus = Enums.ProposalStatusTypes.Approved;
                                    resultM = await CloudLexiconManager.DefaultManager.UpsertMessageItemAsync(currentData);
                                    break;
                                default:
                                    switch(isEditSubmitted)
                                    {
                                        case true:
                                            currentData.ReferType = Enums.RefereeDecisions.Approved;
                                            currentData.ProposalStatus = Enums.ProposalStatusTypes.New;
                                            resultM = await CloudLexiconManager.DefaultManager.UpdateMessageItemAsync(currentData);
                                            break;
                                        case false:
                                            currentData.ProposalStatus = Enums.ProposalStatusTypes.New;
                                            resultM = await CloudLexiconManager.DefaultManager.UpsertMessageItemAsync(currentData);
                                            break;
                                    }

                                    break;
                            }
                            if (resultM != null)
                            {
                                var validMessageRecord =
                                    CloudLexiconManager.DefaultManager.GetMessageExistAsync(pageTitle).Result;
                                await DisplayAlert("", string.Format(AppStrings.ThankYou, validMessageRecord?.ProposalPosterName ?? AppSettings.UserProfile.Name), AppStrings.Close, AppStrings.ViewList);
                            }

                            break;
                        }

                    case "Questions":
                        {
                            btn.SaveButton("Question");
                            var titleTerm = QuestionTitle.Text?.Trim();
                            if (titleTerm == null || titleTerm == "" || currentData == null)
                                throw new Exception(AppStrings.SpecifyQueryTitle);

                            var pageTitle = titleTerm;
                            if (isEditSubmitted == false) // 'Save'
                            {
                                if (CloudLexiconManager.DefaultManager.GetQuestionExistAsync(pageTitle).Result != null)
                                {
                                    await DisplayAlert(App.Name, $"'{pageTitle}' already exists in the Dictionary.\nUpdate the entry instead, or check with the Administrator if you really want to create another.", AppStrings.Close);
                                    return;
                                }
                            }

                            currentData.ProposalTitle = pageTitle;
                            currentData.ProposalEntry = QuestionEntry.Text.Trim();
                            currentData.ProposalType = pageName.ToLower();
                            currentData.ProposalPosterGuid = null;
                            currentData.ProposalSubmitted = DateTime.UtcNow;
                            currentData.ReferType = Enums.RefereeDecisions.None;
                            if (!string.IsNullOrEmpty(loginId))
                            {
                                currentData.ProposalPosterName = AppSettings.UserProfile.Name;
                                currentData.ProposalPosterGuid = loginId;
                            }

                            PropItem resultH;
                            switch(isAdmin)
                            {
                                case true:
                                    currentData.ReferType = Enums.RefereeDecisions.Approved;
                                    currentData.ProposalStatus = Enums.ProposalStatusTypes.Approved;
                                    resultH = await CloudLexiconManager.DefaultManager.UpsertHelpItemAsync(currentData);
                                    break;
                                default:
                                    switch(isEditSubmitted)
                                    {
                                        case true:
                                            currentData.ReferType = Enums.RefereeDecisions.Approved;
                                            currentData.ProposalStatus = Enums.ProposalStatusTypes.New;
                                            resultH = await CloudLexiconManager.DefaultManager.UpdateHelpItemAsync(currentData);
                                            break;
                                        case false:
                                            currentData.ProposalStatus = Enums.ProposalStatusTypes.New;
                                            resultH = await CloudLexiconManager.DefaultManager.UpsertHelpItemAsync(currentData);
                                            break;
                                    }
                                    break;
                            }
                            // Copy the server-assigned id back, so a later save on the same data
                            // targets that record. The id becomes null if the save returned
                            // nothing.
                            currentData.PoId = resultH?.PoId;
                            if (resultH != null)
                            {
                                // Questions thank the current user directly instead of re-reading
                                // the record.
                                await DisplayAlert("", string.Format(AppStrings.ThankYou, AppSettings.UserProfile.Name), AppStrings.Close, AppStrings.ViewList);
                            }

                            break;
                        }
                }

                // Leave the page after every tab's save path that reaches here, whether or not the
                // result was null.
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                var apiException = ex is ApiException ? ex as ApiException : new ApiException(ex);
                if (apiException.Kind == ErrorType.NoNetwork || apiException.Kind == ErrorType.NoService)
                {
                    await DisplayAlert(App.Name, App.StringsResource.GetCallApiError(apiException.Kind), AppStrings.Close);
                }
                else
                {
                    await DisplayAlert(App.Name, ex.Message, AppStrings.Close);
                }
            }
            finally
            {
                // This runs after early returns and errors too, so the status bar is always
                // collapsed on exit.
                setControls();
                ClearStatusMessage();
            }
        }

        async void ToolbarList_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SendDelListviewPage());
        }

        void ToolbarHome_Clicked(object sender, EventArgs e)
        {
            App.Instance.GoHomeWithClearedNavigation();
        }

        void CustomEditor_Focused(object sender, FocusEventArgs e)
        {
            Activity.Stack.Push(new ActivityInfo(GetType().Name, DateTime.UtcNow));
        }

        async void LexiconTitle_Unfocused(object sender, FocusEventArgs e)
        {
            // lexiconTitle comes from LexiconTitle_TextChanged, so it is already lower-cased. It
            // is null or blank until the user types.
            if (String.IsNullOrWhiteSpace(lexiconTitle)) return;

            // A match is stored as "term|guid". An empty string means the word was not found.
            var entryWithUuid = IsEntryExists(lexiconTitle.Trim());
            if (!string.IsNullOrEmpty(entryWithUuid) && entryWithUuid.Contains(doneUid) == false)
            {
                var termAndGuid = entryWithUuid.Split('|');
                var addingTentative = await DisplayAlert(App.Name,
                    $"The word '{termAndGuid[0]}' already exists in the dictionary.\n\nYou can improve that entry by commenting on it so that the contributor can amend it.\n\nGalatoomi!",
                    "Add to Tentative List", AppStrings.OK);
                if (addingTentative)
                {
                    // Without a guid part there is nothing to record, so the tentative list is
                    // left as it is.
                    if (termAndGuid.Length > 1)
                    {
                        doneUid = termAndGuid[1];
                        // This replaces the saved tentative entries with a dictionary holding only
                        // this guid, used as both key and value.
                        AppSettings.TentativeEntries = new Dictionary<string, string>() { [termAndGuid[1]] = termAndGuid[1] };
                    }
                }
            }
        }

        string IsEntryExists(string entry)
        {
            // This trims a part-of-speech suffix from the field itself, for example "word (n)"
            // becomes "word". It only applies when "(" is not the first character.
            if(entry.IndexOf("(") > 0)
                lexiconTitle = lexiconTitle.Split('(')[0]?.Trim();
            // Look up the bare title first, then the " (n)" and " (v)" forms. dictEntries must be
            // filled before this runs.
            if (dictEntries.ContainsKey(lexiconTitle))
                return dictEntries[lexiconTitle];
            if (dictEntries.ContainsKey(lexiconTitle + " (n)"))
                return dictEntries[lexiconTitle + " (n)"];
            if (dictEntries.ContainsKey(lexiconTitle + " (v)"))
                return dictEntries[lexiconTitle + " (v)"];

            return string.Empty;
        }

        void LexiconTitle_TextChanged(object sender, TextChangedEventArgs e)
        {
            // While this tab's own item is being edited, the title is not tracked and "save as
            // new" is not toggled.
            if(editSubmittedItemType == "lexicon")
                return;

            lexiconTitle = (sender as Editor)?.Text?.Trim()?.ToLower();
            if(currentData?.ProposalTitle == null || QuavitoExtensions.IsBlank(currentData.ProposalTitle)) return;
            if(QuavitoExtensions.IsBlank(lexiconTitle)) return;

                // Show "save as new" once the typed title differs from the loaded title. The typed
                // text has already been lower-cased and trimmed, so a differently cased stored
                // title also counts as different.
                SaveAsNewLexicon.IsVisible = currentData?.ProposalTitle != lexiconTitle;

        }

        void GrammarEntryEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(editSubmittedItemType == "grammar")
                return;
            if (currentData?.ProposalTitle == null || QuavitoExtensions.IsBlank(currentData.ProposalTitle)) return;
            var grammarTitle = (sender as Editor)?.Text;
            if (QuavitoExtensions.IsBlank(grammarTitle)) return;
            // The editor text is lower-cased and trimmed before comparing, while the stored title
            // is compared exactly as it is.
            SaveAsNewGrammar.IsVisible = currentData?.ProposalTitle != grammarTitle.ToLower().Trim();
        }

        void OroNotesEntryEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (editSubmittedItemType == "oronotes")
                return;
            if (currentData?.ProposalTitle == null || QuavitoExtensions.IsBlank(currentData.ProposalTitle)) return;
            var oroNotesTitle = (sender as Editor)?.Text;
            if (QuavitoExtensions.IsBlank(oroNotesTitle)) return;
            SaveAsNewOroNotes.IsVisible = currentData?.ProposalTitle != oroNotesTitle.ToLower().Trim();
        }

        void QuestionEntryEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(editSubmittedItemType == "question")
                return;
            if (currentData?.ProposalTitle == null || QuavitoExtensions.IsBlank(currentData.ProposalTitle)) return;
            var questionTitle = (sender as Editor)?.Text;
            if (QuavitoExtensions.IsBlank(questionTitle)) return;
            SaveAsNewQuestion.IsVisible = currentData?.ProposalTitle != questionTitle.ToLower().Trim();
        }

        void MessageEntryEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (editSubmittedItemType == "message")
                return;
            if (currentData?.ProposalTitle == null || QuavitoExtensions.IsBlank(currentData.ProposalTitle)) return;
            var messageTitle = (sender as Editor)?.Text;
            if (QuavitoExtensions.IsBlank(messageTitle)) return;
            SaveAsNewMessage.IsVisible = currentData?.ProposalTitle != messageTitle.ToLower().Trim();
        }

        void ContentPage_Appearing(object sender, EventArgs e)
        {
            
            var contentPage = (sender as ContentPage)?.Title?.ToLower();

            // In edit mode only the edited tab's button changes, reading "Submit" instead of
            // "Save".
            string saveStr = isEditSubmitted ? "Submit" : "Save";
            switch (contentPage)
            {
                case "lexicon":
                {
                    if (editSubmittedItemType == contentPage)
                        LexiconSaveButton.Text = saveStr;
                    break;
                }

                case "grammar":
                {
                    if (editSubmittedItemType == contentPage)
                        GrammarSaveButton.Text =  saveStr;
                    break;
                }

                case "oronotes":
                {
                    if (editSubmittedItemType == contentPage)
                        OroNotesSaveButton.Text =  saveStr;
                    // The tip shows until OnDisappearing marks it as seen.
                    OroNotesTipTextLabel.IsVisible = !AppSettings.IsOroNotesTipMessageShown;
                    break;
                }

                case "question":
                {
                    if (editSubmittedItemType == contentPage)
                        QuestionSaveButton.Text = saveStr;
                    break;
                }

                case "message":
                {
                    if (editSubmittedItemType == contentPage)
                        MessageSaveButton.Text = saveStr;
                    break;
                }
            }

            // Skip the clearing below on the first appearance after construction, so that the
            // initial tab's data survives.
            if (tabbedSwitch > 0)
            {
                tabbedSwitch = 0;
                return;
            }

            // On later tab switches outside edit mode, drop the loaded data so each tab starts
            // fresh.
            if(!isEditSubmitted && !isEditSaved)
            {
                boundData = null;
                currentData = null;
            }
        }

        async void ToolbarDictionary_Clicked(object sender, EventArgs e)
        {

            // Only local entries of type "lexicon" are handed to the dictionary view.
            DictPageViewModel.DictionaryWords = (await CloudLexiconManager.DefaultManager.GetLocalSyncLexiconAsync()).Where(x => x.ProposalType == "lexicon").ToList();
            await Navigation.PushAsync(new DictionaryPage(false));
        }

        void setControls()
        {
            // The tab order maps to status panels 1 to 4. Any other page, including a fifth admin
            // tab, uses panel 5.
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

        void DisplayStatusMessage(string msg)
        {
            setControls();

            // A height of 32 opens the bar. ClearStatusMessage collapses it back to 0.
            statusStackLayout.HeightRequest = 32;
            statusBarLabel.Text = msg;
            AnimateStatusLabel();
        }


        void ClearStatusMessage()
        {
            statusBarLabel.Text = string.Empty;
            statusStackLayout.HeightRequest = 0;
            // Stop any running status animation so that it cannot clear a later message.
            statusBarLabel.CancelAnimations();
        }

        void AnimateStatusLabel()
        {
            var width = Application.Current.MainPage.Width;
            // The whole animation lasts 3500 ms, stepping every 16 ms.
            const uint length = 3500;

            var rot1 = new Animation(v => statusBarLabel.Rotation = v, statusBarLabel.Rotation, statusBarLabel.Rotation + 360, Easing.SpringOut,
                ClearStatusMessage);
            var yAxisExt = new Animation(v => statusBarLabel.TranslationX = v, 0, width, Easing.SpringIn, null);
            var xExpand = new Animation(v => statusBarLabel.TranslationX = v, width / 2, 0, Easing.Linear, null);
            var xExpand1 = new Animation(v => statusBarLabel.TranslationX = v, 0, 0, Easing.Linear,
                ClearStatusMessage);
            var yWave = new Animation(v => statusBarLabel.TranslationY = v, 10, 0, Easing.BounceOut, null);

            var animShow = new Animation();
            // For the first 10% (350 ms) the label slides in from half the screen width. It then
            // holds at 0, and when that segment finishes ClearStatusMessage runs.
            animShow.Add(0, 0.1, xExpand);
            animShow.Add(0.1, 1, xExpand1);

            animShow.Commit(statusBarLabel, "StatusMessage", 16, length);
        }

    }
}
