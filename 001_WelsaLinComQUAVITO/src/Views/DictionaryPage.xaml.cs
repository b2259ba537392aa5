/*
 * Shows lexicon entries in two tabs, English-Oromo and Oromo-English, filtered by a starting
 * letter and sorted either alphabetically or grouped by MemberId. Each time a tab appears, the
 * page builds its A–Z index labels if they are missing. It then either restores the tab and letter
 * saved in App.Instance.WhereAt, once, when constructed with checkWhereAt true, or shows that
 * tab's full list. Letter clicks, sort taps and deletions all end in ShowWords, which rebuilds the
 * list from DictPageViewModel.DictionaryWords and writes the current language and letter back into
 * WhereAt for later restoring.
 */
using WelsaLin.Com.QUAVITO.CloudData;
using WelsaLin.Com.QUAVITO.CustomControls;
using WelsaLin.Com.QUAVITO.Extensions;
using WelsaLin.Com.QUAVITO.Models;
using WelsaLin.Com.QUAVITO.Utilities;
using WelsaLin.Com.QUAVITO.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelsaLin.Com.QUAVITO.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DictionaryPage : TabbedPage
    {
        /// <summary>
        /// One-shot flag: it is cleared on the first tab appearance, so later tab switches show the
        /// tab's own unfiltered list instead of the saved position.
        /// </summary>
        private bool isToCheckWhereAt;
        /// <summary>
        /// Title of the tab that last appeared; ShowWords picks the English-Oromo branch when this
        /// starts with "E".
        /// </summary>
        private string tabTitle;
        /// <summary>
        /// Result of the most recent filter, replaced on every ShowWords call.
        /// </summary>
        private List<PropItem> items;

        public DictionaryPage(bool checkWhereAt = false)
        {
            InitializeComponent();

            // Both header counts are set once, here, from the word list as it is at construction.
            EngDictHeaderMessage.Text = $"{DictPageViewModel.DictionaryWords.Count} WORDS";
            OromoDictHeaderMessage.Text = $"JECHOOTA {DictPageViewModel.DictionaryWords.Count}";

            Activity.Stack.Push(new ActivityInfo("DictionaryPage", DateTime.UtcNow));
            this.isToCheckWhereAt = checkWhereAt;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            App.CurrentPageName = "DictionaryPage";
        }

        protected override void OnDisappearing()
        {
        }

        private async void ToolbarHome_Clicked(object sender, EventArgs e)
        {
            App.Instance.GoHomeWithClearedNavigation(string.Empty);
        }

        /// <summary>
        /// Raised by each child tab; the sender is the tab's ContentPage, and any other sender is
        /// ignored after the labels are hidden.
        /// </summary>
        private void DictionaryPage_Appearing(object sender, EventArgs e)
        {
            // Hides "no entries" messages left over from an earlier letter filter.
            this.EngOromoNoEntryLabel.IsVisible = false;
            this.OromoEngNoEntryLabel.IsVisible = false;

            if (!(sender is ContentPage tabPage))
                return;

            this.tabTitle = tabPage.Title;

            AddIndexingLetters();

            if (this.isToCheckWhereAt)
            {
                this.isToCheckWhereAt = false;

                ShowDicWords(false, false);
            }
            else
            {
                ShowWords(this.tabTitle);
            }
        }

        private void ShowDicWords(bool isSortByCat = false, bool isEnglishOromo = false)
        {
            // Only the third ';'-separated part of WhereAt is used. ShowWords writes the index
            // letter there.
            var (_, _, letter) = App.Instance.WhereAt.To3TupleValues(";");

            string sort = isSortByCat ? "cat" : string.Empty;

            // Passing isEnglishOromo true forces the first tab. Otherwise any WhereAt not
            // containing "English-Oromo" selects the second tab, Children[1].
            if (isEnglishOromo || App.Instance.WhereAt.Contains("English-Oromo"))
            {
                this.CurrentPage = this.Children[0];
                ShowWords("English-Oromo", letter, sort);
            }
            else
            {
                this.CurrentPage = this.Children[1];
                ShowWords("Oromo-English", letter, sort);
            }
        }

        private void A2ZIndex_Clicked(object sender, EventArgs e)
        {
            this.EngOromoNoEntryLabel.IsVisible = false;
            this.OromoEngNoEntryLabel.IsVisible = false;

            // If the sender is not a Button, index becomes null, and ShowWords treats null as an
            // empty prefix.
            string index = (sender as Button)?.Text?.ToLower();

            // An empty prefix matches every entry, so "A-Z" shows the whole list.
            if (index == "a-z")
                index = "";

            ShowWords(this.tabTitle, index);
        }

        private void ShowWords(string language, string indexBy = "", string sortBy = "")
        {
            // StartsWith throws on a null argument, so null is normalised to an empty string
            // first.
            indexBy = indexBy ?? string.Empty;

            if (language.StartsWith("E"))
            {
                if (sortBy == "cat")
                {
                    // The "cat" sort lists entries with a MemberId first, because false orders
                    // before true, then by MemberId, then by entry. For example, MemberIds "b",
                    // null and "a" come out as "a", "b", then the blank one.
                    items = DictPageViewModel.DictionaryWords.Where(x => x.ProposalType == "lexicon" && x.ProposalEntry.StartsWith(indexBy, StringComparison.InvariantCultureIgnoreCase)).OrderBy(x => string.IsNullOrWhiteSpace(x.MemberId)).ThenBy(x => x.MemberId).ThenBy(x => x.ProposalEntry).ToList();
                }
                else
                {
                    items = DictPageViewModel.DictionaryWords.Where(x => x.ProposalType == "lexicon" && x.ProposalEntry.StartsWith(indexBy, StringComparison.InvariantCultureIgnoreCase)).OrderBy(x => x.ProposalEntry).ToList();
                }

                // The message appears only for a single-letter filter. An empty result under "A-Z"
                // just shows an empty list.
                if (items.Count == 0 && indexBy.Length == 1)
                {
                    this.EngOromoNoEntryLabel.Text = $"There are no entries yet under {indexBy.ToUpper()}.";
                    this.EngOromoNoEntryLabel.IsVisible = true;
                }

                this.EnglishOromoListView.ItemsSource = new ObservableCollection<PropItem>(items);
            }
            else
            {
                if (sortBy == "cat")
                {
                    // ProposedSolution may be null; it is coalesced to empty, so such entries
                    // match only the empty "A-Z" prefix.
                    items = DictPageViewModel.DictionaryWords.Where(x => x.ProposalType == "lexicon" && (x.ProposedSolution ?? string.Empty).StartsWith(indexBy, StringComparison.InvariantCultureIgnoreCase)).OrderBy(x => string.IsNullOrWhiteSpace(x.MemberId)).ThenBy(x => x.MemberId).ThenBy(x => x.ProposedSolution).ToList();
                }
                else
                {
                    items = DictPageViewModel.DictionaryWords.Where(x => x.ProposalType == "lexicon" && (x.ProposedSolution ?? string.Empty).StartsWith(indexBy, StringComparison.InvariantCultureIgnoreCase)).OrderBy(x => x.ProposedSolution).ToList();
                }

                if (items.Count == 0 && indexBy.Length == 1)
                {
                    OromoEngNoEntryLabel.Text = $"Haga amaatitti {indexBy.ToUpper()} jala homtuu hin jiru.";
                    OromoEngNoEntryLabel.IsVisible = true;
                }

                this.OromoEnglishListView.ItemsSource = new ObservableCollection<PropItem>(items);
            }

            // Saved so that ShowDicWords can later reselect the tab and letter. The language part
            // follows "; " and is found with Contains, so the extra space does no harm.
            App.Instance.WhereAt = $"DictionaryPage; {language};{indexBy}";
        }

        private void AddIndexingLetters()
        {
            // The labels are built only while the panel is empty, so repeated Appearing events
            // never add duplicates. Each panel gets 27 labels: "A-Z" plus A through Z.
            if (EngOromoIndexPanel.Children.Count == 0)
            {
                ClickableLabel lbl = new ClickableLabel { Text = "A-Z", FontSize = 11, HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(0, 6) };
                lbl.LabelClicked += LabelClicked;
                EngOromoIndexPanel.Children.Add(lbl);

                for (char ch = 'A'; ch <= 'Z'; ch++)
                {
                    lbl = new ClickableLabel { Text = ch.ToString(), FontSize = 12, HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(0, 4) };
                    lbl.LabelClicked += LabelClicked;

                    EngOromoIndexPanel.Children.Add(lbl);
                }
            }

            if (OromoEngIndexPanel.Children.Count == 0)
            {
                ClickableLabel lbl = new ClickableLabel { Text = "A-Z", FontSize = 11, HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(0, 6) };
                lbl.LabelClicked += LabelClicked;
                OromoEngIndexPanel.Children.Add(lbl);

                for (char ch = 'A'; ch <= 'Z'; ch++)
                {
                    lbl = new ClickableLabel { Text = ch.ToString(), FontSize = 12, HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(0, 4) };
                    lbl.LabelClicked += LabelClicked;

                    OromoEngIndexPanel.Children.Add(lbl);
                }
            }
        }

        /// <summary>
        /// Same filtering as A2ZIndex_Clicked, but triggered by the generated index labels, read
        /// through Label.Text.
        /// </summary>
        private void LabelClicked(object sender, EventArgs e)
        {
            this.EngOromoNoEntryLabel.IsVisible = false;
            this.OromoEngNoEntryLabel.IsVisible = false;

            string index = (sender as Label)?.Text?.ToLower();

            if (index == "a-z")
                index = "";

            ShowWords(this.tabTitle, index);
        }

        /// <summary>
        /// Context-menu handler. The entry comes from CommandParameter and the action is chosen by
        /// the menu item's text.
        /// </summary>
        private async void DictionaryEntry_Clicked(object sender, EventArgs e)
        {
            var menuItem = ((MenuItem)sender);
            PropItem lexItem = menuItem.CommandParameter as PropItem;
            string action = menuItem.Text;

            if (action == "Edit")
            {
                await QuavitoEntry.Edit(lexItem);

            }
            else if (action == "Delete")
            {
                await CloudLexiconManager.DefaultManager.DeleteLexiconItemAsync(lexItem);

                // The list is reloaded from the local sync store after deleting, keeping only
                // "lexicon" entries, so that ShowWords filters current data.
                DictPageViewModel.DictionaryWords = (await CloudLexiconManager.DefaultManager.GetLocalSyncLexiconAsync()).Where(x => x.ProposalType == "lexicon").ToList();

                // Uses the defaults, so the display returns to alphabetical order on the tab and
                // letter stored in WhereAt.
                ShowDicWords();
            }
        }

        private void ContentGrid_SizeChanged(object sender, EventArgs e)
        {
            if (!(sender is Grid grid))
                return;

            // Caps the content width at 720 on wide screens.
            if (grid.Width > 720)
            {
                grid.WidthRequest = 720;
            }
        }

        private void SortBy_Tapped(object sender, EventArgs e)
        {
            if (!(sender is Label lbl))
                return;

            if (!(e is TappedEventArgs tappedArgs))
                return;

            // The sort mode comes from the first span's text, and the tab from the tap parameter
            // containing "eng". Both checks are case-sensitive.
            bool isSortByCat = lbl.FormattedText.Spans[0].Text.Contains("Cat");
            bool isEnglishOromo = tappedArgs.Parameter.ToString().Contains("eng");

            ShowDicWords(isSortByCat, isEnglishOromo);
        }
        private async void ToolbarTeamwork_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ContributionPage());
        }

        private async void ToolbarList_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SendDelListviewPage());
        }
    }
}
