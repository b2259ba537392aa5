using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using WelsaLin.Com.QUAVITO.Resources;
using WelsaLin.Com.QUAVITO.CloudData;
using WelsaLin.Com.QUAVITO.Models;
using WelsaLin.Com.QUAVITO.CustomControls;
using WelsaLin.Com.QUAVITO.Settings;

namespace WelsaLin.Com.QUAVITO.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContributionPage : TabbedPage
    {
        /// <summary>
        /// Runs on every appearance, so the counter, the tab selection, the pre-fill and the cloud
        /// load all repeat each time the page is shown.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            App.CurrentPageName = "ContributionPage";
            tabbedSwitch += 1;

            LexiconPleaseWaitPanel.IsVisible = false;
            GrammarPleaseWaitPanel.IsVisible = false;

            // SetAdminTab always receives the opposite of the admin-mode flag.
            if (AppSettings.IsAdminModeEnabled == true)
            {
                SetAdminTab(false);
            }
            else
            {
                SetAdminTab(true);
            }

            // Only a PropItem context counts as an existing proposal; with any other context the
            // fields keep their current text.
            if (this.BindingContext is PropItem viewingBoundItem)
            {
                boundData = viewingBoundItem;
                isEditSaved = true;

                // A lexicon proposal stays on the current tab, which is the lexicon tab when the
                // page first opens; the other types switch tabs first.
                if (viewingBoundItem.ProposalType == "lexicon")
                {
                    LexiconTitle.Text = viewingBoundItem.ProposalEntry;
                    LexiconEntry.Text = viewingBoundItem.ProposedSolution ?? string.Empty;
                    LexiconRemarks.Text = viewingBoundItem.ProposalRemarks ?? string.Empty;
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
                    CurrentPage = Children[standardTabCount - 1];
                    CurrentPage.Focus();
                    MessageTitle.Text = viewingBoundItem.ProposalEntry;
                    MessageEntry.Text = viewingBoundItem.ProposedSolution ?? string.Empty;
                    MessageDetails.Text = viewingBoundItem.ProposalRemarks ?? string.Empty;
                    MessageCasting.Text = viewingBoundItem.MemberId ?? string.Empty;
                }
            }

            // Awaited after the fields are filled, so the form shows before the cloud request
            // finishes.
            dictEntries = await CloudLexiconManager.DefaultManager.GetDictionaryEntriesAsync();
        }
    }
}
