/*
 * Lets a signed-in user write a reply or comment on a proposal item, or edit an earlier one, and
 * submits it to the cloud lexicon store. The constructor keeps the target and mode flags and fills
 * the header, placeholder and quoted text. In edit mode, OnAppearing replaces the quoted text with
 * the solution of the item the target relates to. The submit handler checks for text, sign-in and
 * a nickname, then either resubmits the edited target or builds a new item linked to the target,
 * reports the count and returns home.
 */
using System;
using WelsaLin.Com.QUAVITO.Models;
using WelsaLin.Com.QUAVITO.CloudData;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Plugin.LatestVersion;
using Plugin.Connectivity;
using Plugin.Share.Abstractions;

using WelsaLin.Com.QUAVITO.Utilities;
using WelsaLin.Com.QUAVITO.Services;
using WelsaLin.Com.QUAVITO.Strings;
using WelsaLin.Com.QUAVITO.Settings;
using WelsaLin.Com.QUAVITO.Extensions;
using WelsaLin.Com.QUAVITO.CustomControls;

using Newtonsoft.Json;

namespace WelsaLin.Com.QUAVITO.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ReplyAndCommentPage : ContentPage
	{
		private PropItem targetItem;
		private bool isReply;
		private bool isEditPrevious;
		/// <summary>
		/// target is the item answered or edited, asReply picks reply over comment, and isPrevious edits
		/// target itself. A null target only shows the info label.
		/// </summary>
		public ReplyAndCommentPage(PropItem target = null, bool asReply = false, bool isPrevious = false)
		{
			InitializeComponent();
			Activity.Stack.Push(new ActivityInfo("ReplyAndCommentPage", DateTime.UtcNow));

			targetItem = target;
			isReply = asReply;
			isEditPrevious = isPrevious;

			// With no target, only the info label is shown and the header and editor keep their
			// XAML defaults.
			if (targetItem is null)
				PageInfoLabel.IsVisible = true;
			else
			{
				if (isReply)
				{
					CommentReplyHeaderTitle.Text = "Reply to a question";
					CommentReplyEditor.Placeholder = "Write your reply as concise and clear as possible.";
				}
				else
				{
					// A "lexicon" proposal is named a word translation; every other type is named
					// a grammar suggestion.
					CommentReplyHeaderTitle.Text = "Comment on " + (targetItem.ProposalType == "lexicon" ? "word translation" : "grammar suggestion");
					CommentReplyEditor.Placeholder = "Write your comment as concise and clear as possible.";
				}
				CommentReplyEntryTitle.Text = targetItem.ProposalEntry;
				// Editing prefills the editor with the text being changed; the quoted text set
				// here is replaced in OnAppearing.
				if (isEditPrevious)
				{
					ItemforCommentReply.Text = targetItem.ProposedSolution;
					CommentReplyEditor.Text = targetItem.ProposedSolution;
				}
				else
				{
					ItemforCommentReply.Text = targetItem.ProposedSolution;
				}
			}
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();
			App.CurrentPageName = "ReplyAndCommentPage";

			if (isEditPrevious)
			{
				// Edit mode needs a target, whose RelatedGuid points to the item it answered; if
				// that item is not found, the quoted text is cleared.
				var previousItem = await CloudLexiconManager.DefaultManager.GetLexiconItemByGuidAsync(targetItem.RelatedGuid);
				ItemforCommentReply.Text = previousItem is null ? null : previousItem.ProposedSolution;
			}
		}

		private async void SubmitButon_Clicked(object sender, EventArgs e)
		{
			Activity.Stack.Push(new ActivityInfo("ReplyAndCommentPage", DateTime.UtcNow));

			int submittedCount = 0;
			PropItem replyItem = null;

			// Blank text stops the submission before any sign-in check or cloud call.
			if (CommentReplyEditor.Text.IsBlank())
			{
				if (isReply)
					await DisplayAlert(App.Name, "Please fill in the reply text", AppStrings.OK);
				else
					await DisplayAlert(App.Name, "Please fill in the comment text", AppStrings.OK);
				return;
			}

			if (!await User.Current.IsAuthenticated())
				return;

			if (isEditPrevious)
			{
				// The edit changes the target object itself, so the caller's instance also holds
				// the new text.
				targetItem.ProposedSolution = CommentReplyEditor.Text.Trim();
				submittedCount = await CloudLexiconManager.DefaultManager.SubmitLexiconItemAsync(targetItem, true, true);
			}
			else
			{
				// A nickname is needed only for new items; the submission ends whether or not the
				// user opens settings.
				if (string.IsNullOrEmpty(AppSettings.NickName))
				{
					if (await Application.Current.MainPage.DisplayAlert(App.Name, AppStrings.SetYourNickName, AppStrings.GoToSettings, AppStrings.Cancel))
						await Application.Current.MainPage.Navigation.PushAsync(new SettingsPage(true));

					return;
				}

				var utcNow = DateTimeOffset.UtcNow;
				// Lowercasing before hashing makes differently cased forms of the same address
				// give one hash.
				var emailMD5 = AppSettings.UserIdEmail.ToLower().MD5Hash();

				// RelatedGuid ties the new item to the target's EntryGuid, and SortingDateTime's
				// fixed-width UTC format sorts by time as plain text.
				replyItem = new PropItem()
				{
					EntryGuid = Guid.NewGuid().ToString(),
					ProposalType = isReply ? "reply" : "comment",
					NickName = AppSettings.NickName,
					ProposalTitle = targetItem.ProposalTitle,
					ProposalEntry = targetItem.ProposalEntry,
					ProposedSolution = CommentReplyEditor.Text.Trim(),
					MemberId = AppSettings.EmailAddress,
					ProposalRemarks = string.Empty,
					RelatedGuid = targetItem.EntryGuid,
					Email = emailMD5,
					IsSubmitted = true,
					SubmittedAt = utcNow,
					CreatedAt = utcNow,
					SortingDateTime = utcNow.UtcDateTime.ToString("yy-MM-dd HH:mm:ss.fff")
				};
				submittedCount = await CloudLexiconManager.DefaultManager.SubmitLexiconItemAsync(replyItem, false, true);
			}

			string msg;
			// A count of 1 gets the singular message; any other count, 0 included, is formatted
			// into the plural one.
			if (submittedCount == 1)
				msg = isEditPrevious ? AppStrings.Submited1Item : AppStrings.Submited1ItemWithThanks;
			else
				msg = isEditPrevious ? string.Format(AppStrings.SubmitedNItems, submittedCount) : string.Format(AppStrings.SubmitedNItemsWithThanks, submittedCount);

			// An edit is resubmitted without a notification, as edits from the contribution page
			// are.
			if (replyItem != null)
				await Notification.SendAndLog(new List<PropItem>(){ replyItem });
			await DisplayAlert(App.Name, msg, AppStrings.OK);

			// Clearing navigation keeps the submitted form off the back stack.
			App.Instance.GoHomeWithClearedNavigation("activity");
		}

	}
}
