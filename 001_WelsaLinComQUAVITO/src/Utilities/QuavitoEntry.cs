/*
 * Acts on a single PropItem from the UI: Edit opens the matching editor page for an authenticated
 * user with permission, and Copy formats the entry as labelled plain text and puts it on the
 * clipboard. Both choose their behaviour from ProposalType and report to the user through alerts
 * on the main page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using WelsaLin.Com.QUAVITO.Extensions;
using WelsaLin.Com.QUAVITO.Settings;
using WelsaLin.Com.QUAVITO.Strings;
using WelsaLin.Com.QUAVITO.Models;
using WelsaLin.Com.QUAVITO.Views;

namespace WelsaLin.Com.QUAVITO.Utilities
{
    class QuavitoEntry
    {
        public static async Task Edit(PropItem item)
        {
            // Unauthenticated users are turned away with no message.
            if (!await User.Current.IsAuthenticated()) return;
            var me = QuavitoExtensions.MD5Hash(AppSettings.UserIdEmail.ToLower());
            // Editing is refused when the item's Email differs from the hash of the user's
            // lowercased email, unless that hash equals one of the two fixed values; it is also
            // refused whenever the bit with value 2 is set in UserAccessFlags, even for the owner.
            // Example: flags 3 gives 3 & 2 = 2, so the alert shows.
            if ((item.Email != me && me != "F4F2DC466999BF0492BE86F06C1376C6" && me != "3B264F4D44B2235861F677ADF903DD9F") || (AppSettings.UserAccessFlags & 2) > 0)
            {
                await Application.Current.MainPage.DisplayAlert(App.Name, "Goccha kanaaf hayyama hin qabdu. Dhiifama.", AppStrings.OK);
                return;
            }

            // This is a substring test on the literal, so both "comment" and "reply" reach
            // ReplyAndCommentPage, with the second argument true only for replies.
            if ("comment reply".Contains(item.ProposalType))
            {
                await Application.Current.MainPage.Navigation.PushAsync(new ReplyAndCommentPage(item, item.ProposalType == "reply", true));
                return;
            }
            else
            {
                // Every other type opens ContributionPage for that type, with the item itself as
                // binding context.
                var contributionPage = new ContributionPage(item.ProposalType)
                {
                    BindingContext = item,
                };
                await Application.Current.MainPage.Navigation.PushAsync(contributionPage);
            }
        }

        public static async Task Copy(PropItem item)
        {
            // Each part ends in a newline and unused parts stay empty, so they add nothing to the
            // joined text.
            var entryType = string.Empty;
            var entryTitle = string.Empty;
            var entryDetail = string.Empty;
            var entryExtra = string.Empty;
            var entryRemarks = string.Empty;
            // Lexicon, grammar and OroNotes entries add a category from MemberId and remarks when
            // those are not blank; comment, question and reply carry only title and detail.
            switch (item.ProposalType)
            {
                case "lexicon":
                    entryType = "Entry type: Word Translation\n";
                    entryTitle = $"English: {item.ProposalEntry}\n";
                    entryDetail = $"Oromo: {item.ProposedSolution}\n";
                    if (!string.IsNullOrWhiteSpace(item.MemberId))
                        entryExtra = $"Word category: {item.MemberId}\n";
                    if (!string.IsNullOrWhiteSpace(item.ProposalRemarks))
                        entryRemarks = $"\nRemarks: {item.ProposalRemarks}\n";
                    break;
                case "grammar":
                    entryType = "Entry type: Grammar Proposal\n";
                    entryTitle = $"Entry title: {item.ProposalEntry}\n";
                    entryDetail = $"\nEntry detail: {item.ProposedSolution}\n";
                    if (!string.IsNullOrWhiteSpace(item.MemberId))
                        entryExtra = $"Grammar category: {item.MemberId}\n";
                    if (!string.IsNullOrWhiteSpace(item.ProposalRemarks))
                        entryRemarks = $"\nRemarks: {item.ProposalRemarks}\n";
                    break;
                case "oronotes":
                    entryType = "Entry type: OroNotes\n";
                    entryTitle = $"OroNotes title: {item.ProposalEntry}\n";
                    entryDetail = $"\nOroNotes detail: {item.ProposedSolution}\n";
                    if (!string.IsNullOrWhiteSpace(item.MemberId))
                        entryExtra = $"OroNotes category: {item.MemberId}\n";
                    if (!string.IsNullOrWhiteSpace(item.ProposalRemarks))
                        entryRemarks = $"\nRemarks: {item.ProposalRemarks}\n";
                    break;
                case "comment":
                    entryType = "Entry type: Comment\n";
                    entryTitle = $"Comment title: {item.ProposalEntry}\n";
                    entryDetail = $"\nComment detail: {item.ProposedSolution}\n";
                    break;
                case "question":
                    entryType = "Entry type: Question\n";
                    entryTitle = $"Question title: {item.ProposalEntry}\n";
                    entryDetail = $"\nQuestion detail: {item.ProposedSolution}\n";
                    break;
                case "reply":
                    entryType = "Entry type: Reply\n";
                    entryTitle = $"Reply title: {item.ProposalEntry}\n";
                    entryDetail = $"\nReply detail: {item.ProposedSolution}\n";
                    break;
                // Unknown types leave the clipboard untouched and show no alert.
                default:
                    return;
            }
            // Example: a lexicon item with ProposalEntry "A", ProposedSolution "B" and blank
            // extras copies "Entry type: Word Translation\nEnglish: A\nOromo: B\n".
            await Xamarin.Essentials.Clipboard.SetTextAsync(entryType + entryTitle + entryDetail + entryExtra + entryRemarks);
            await Application.Current.MainPage.DisplayAlert(App.Name, $"Entry is copied to Clipboard.", AppStrings.OK);
        }
    }
}
