using System.Collections.Generic;
using System.Linq;
using Android.App;
using Plugin.Share;
using WelsaLin.Com.Q2A;
using WelsaLin.Com.Q2A.CustomControls;
using WelsaLin.Com.Q2A.Settings;
using WelsaLin.Com.Q2A.Strings;
using WelsaLin.Com.Q2A.Utilities;
using WelsaLin.Com.Q2A.ViewModels;
using WelsaLin.Com.Q2A.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace WelsaLin.Com.Tests
{
    /// <summary>
    /// Q2A's jobs as a user does them: the app is started as tapping its icon does (the head's
    /// MainActivity loads the App) and driven through its pages.
    /// </summary>
    public class Q2AJobsTests
    {
        #region Driving the app

        /// <summary>Starts Q2A with one document, the default one, holding the text; returns the main
        /// page once it shows the text converted.</summary>
        static MainPage Start(string text = "")
        {
            // UseQ2A comes first so that the documents and settings reset below are Q2A's own
            // rather than another head's.
            UseQ2A();
            // The running Q2A is left first, as it keeps its typed text when it pauses.
            Host.Home();
            // Both calls block with Wait, so the documents are reduced to one default holding the
            // text before the app starts and loads it.
            Q2ASharedTests.OneDefaultDocument().Wait();
            TextDoc.Current.Save(text).Wait();
            Host.Start("q2a");
            var main = Shows<MainPage>();
            // The text is shown converted, after which the header is cleared.
            Assert.True(Host.WaitUntil(() => Host.Run(() => Sabean(main).Text != null && main.FindByName<Label>("HeaderMessageLabel").Text == string.Empty)));
            return main;
        }

        /// <summary>Makes Q2A the app the device runs, so its settings and documents are the ones set up.</summary>
        internal static void UseQ2A()
        {
            // This compares the name of the loaded head's assembly. A null Head, before anything
            // has started, also differs, so Q2A is started then, and an already running Q2A is not
            // restarted.
            if (Launcher.Head?.GetName().Name != "WelsaLin.Com.Q2A.Droid")
                Host.Start("q2a");
        }

        /// <summary>
        /// The cast fails if the app's main page is not a NavigationPage, which every helper that
        /// finds the top page relies on.
        /// </summary>
        static NavigationPage Navigation => Host.Run(() => (NavigationPage)Application.Current.MainPage);

        /// <summary>Waits until a page of the type is on top and returns it.</summary>
        static T Shows<T>() where T : Page
        {
            // Polls until the page on top is a T, then reads it again to return it.
            Assert.True(Host.WaitUntil(() => Navigation.CurrentPage is T));
            return (T)Navigation.CurrentPage;
        }

        /// <summary>
        /// Single throws when no toolbar item, or more than one, has that text, so a changed string
        /// fails loudly; Activate runs the item as a tap does.
        /// </summary>
        static void Press(Page page, string toolbarItem) =>
            Host.Run(() => ((IMenuItemController)page.ToolbarItems.Single(t => t.Text == toolbarItem)).Activate());

        static CustomEditor Latin(MainPage main) => main.FindByName<CustomEditor>("LatinTextEditor");

        static CustomEditor Sabean(MainPage main) => main.FindByName<CustomEditor>("SabeanTextEditor");

        /// <summary>Types the text into the Latin editor and waits until the Ethiopic one shows it converted.</summary>
        static void Type(MainPage main, string text, string ethiopic)
        {
            Host.Run(() => Latin(main).Text = text);
            // The failure message reads the Ethiopic editor's current text so that a mismatch
            // shows both sides.
            Assert.True(Host.WaitUntil(() => Host.Run(() => Sabean(main).Text) == ethiopic), $"[{Sabean(main).Text}] is not [{ethiopic}]");
        }

        /// <summary>The text of the default document.</summary>
        static string Stored => TextDoc.Current.Get().Result;

        /// <summary>Whether the main page's header shows the status message.</summary>
        static bool Status(MainPage main, string message) =>
            Host.WaitUntil(() => Host.Run(() => main.FindByName<Label>("HeaderMessageLabel").Text) == message);

        /// <summary>The alert shown after the first <paramref name="seen"/> ones.</summary>
        static Dialog Alert(int seen)
        {
            // Dialogs.Shown keeps every dialog of the run, so with seen taken before the action,
            // index seen is the first dialog that action raised.
            Assert.True(Host.WaitUntil(() => Dialogs.Shown.Count > seen));
            return Dialogs.Shown[seen];
        }

        /// <summary>
        /// Fires the first gesture recognizer of the span with exactly that text, as a user tapping
        /// that word of a formatted label.
        /// </summary>
        static void Tap(Label label, string spanText) => Host.Run(() =>
            ((TapGestureRecognizer)label.FormattedText.Spans.Single(s => s.Text == spanText).GestureRecognizers[0]).SendTapped(label));

        /// <summary>
        /// Assumes that the page's Content is a Grid holding exactly one ListView.
        /// </summary>
        static ListView List(Page page) => ((Grid)((ContentPage)page).Content).Children.OfType<ListView>().Single();

        static List<ListViewModel> Rows(DocSaveListViewPage page) => Host.Run(() => ((IEnumerable<ListViewModel>)List(page).ItemsSource).ToList());

        /// <summary>Taps the row of the document list.</summary>
        static void Tap(DocSaveListViewPage page, ListViewModel row) => Host.Run(() =>
        {
            // Finds the row's index in the current ItemsSource, then NotifyRowTapped with the
            // templated cell at that index goes through the ListView's own tap handling, which
            // also selects the row.
            int index = Rows(page).IndexOf(row);
            List(page).NotifyRowTapped(index, List(page).TemplatedItems[index]);
        });

        #endregion

        [Fact]
        public void Start_ShowsTheDefaultDocumentInEthiopicOnTheDevicesScreen()
        {
            var main = Start("nagaa");

            Assert.Equal("Q2A", main.Title);
            Assert.Equal("nagaa", Latin(main).Text);
            // The converted word is followed by a space in the Ethiopic editor.
            Assert.Equal("ነጋ ", Sabean(main).Text);
            // These are the App's screen size fields; the keyboard tests reuse 731 for the height
            // of the Latin row.
            Assert.Equal((411, 731), (App.ScreenWidth, App.ScreenHeight));
        }

        [Fact]
        public void Typing_ShowsWordsLinesQuotesDigitsAndUnderscoredLettersInEthiopic()
        {
            var main = Start();

            // Checks that the line break, question mark, quotes, apostrophe and digit come
            // through; the second string shows underscored _nagaa_ converting differently from the
            // plain nagaa beside it.
            Type(main, "nagaa\nakkam jirta? \"dhugaa\" ba'e 2ffaa", "ነጋ \nአከም ጂርተ፧ \"ዹጋ\" በ' ኤ 2ፋ ");
            Type(main, "_nagaa_ nagaa lakk 10.", "ንአግአአ ነጋ ለክ 10.");
        }

        [Fact]
        public void Typing_MovesTheNativeCaretWhereTheTextChanged()
        {
            var main = Start();
            // The renderer's Control is the native EditText under the Latin CustomEditor, so its
            // SelectionStart is the caret the user sees.
            var native = ((EditorRenderer)Platform.GetRenderer(Latin(main))).Control;

            Type(main, "n", "ን ");
            Type(main, "na", "ነ ");
            Assert.Equal(2, native.SelectionStart);

            // Going from "na" to "nga" is one replacement whose first change is at index 1; the
            // native SelectionStart and the Forms CursorPosition must both end at 1, so the two
            // carets agree.
            Type(main, "nga", "ንገ ");
            Assert.Equal(1, native.SelectionStart);
            Assert.Equal(1, Latin(main).CursorPosition);
        }

        [Fact]
        public void Typing_EthiopicTextIsWarnedAgainstOnce()
        {
            var main = Start();
            int seen = Dialogs.Shown.Count;

            // Ethiopic typed into the Latin editor passes through unchanged with a trailing space
            // and raises the InputIsForLatin alert.
            Type(main, "ሰላም ነው ወንድሜ እንዴት ነህ ዛሬ", "ሰላም ነው ወንድሜ እንዴት ነህ ዛሬ ");

            Assert.Equal(AppStrings.InputIsForLatin, Alert(seen).Message);
            Type(main, "ሰላም ነው ወንድሜ እንዴት ነህ ዛሬ ደህና", "ሰላም ነው ወንድሜ እንዴት ነህ ዛሬ ደህና ");
            // Typing more Ethiopic raises no second alert, so the count stays at seen + 1.
            Assert.Equal(seen + 1, Dialogs.Shown.Count);
        }

        [Fact]
        public void Copy_PutsTheEthiopicTextOnTheClipboardOrSaysThereIsNothing()
        {
            var main = Start();

            Press(main, AppStrings.Copy);
            // With empty editors, Copy only sets the header status; after typing, the clipboard
            // gets the Ethiopic side with its trailing space, not the Latin text.
            Assert.True(Status(main, AppStrings.NothingToCopy));

            Type(main, "bishaan dubbii", "ቢሻን ዱቢ ");
            Press(main, AppStrings.Copy);
            Assert.True(Status(main, AppStrings.CopiedForPasting));
            Assert.Equal("ቢሻን ዱቢ ", Xamarin.Essentials.Clipboard.Text);
        }

        [Fact]
        public void Save_KeepsTheTypedTextInTheDefaultDocumentOrSaysThereIsNothing()
        {
            var main = Start();

            Press(main, AppStrings.Save);
            Assert.True(Status(main, AppStrings.NothingToSave));

            Type(main, " beekumsa haddhaa ", "ቤኩምሰ ሀዻ ");
            Press(main, AppStrings.Save);
            Assert.True(Status(main, AppStrings.TypedTextSaved));
            // The typed text had a space at each end, and the stored document holds it trimmed.
            Assert.Equal("beekumsa haddhaa", Stored);
        }

        [Fact]
        public void Delete_ClearsTheTextAskingFirstWhenItIsLong()
        {
            var main = Start();
            Press(main, AppStrings.MenuDelete);
            Assert.True(Status(main, AppStrings.NothingToDelete));

            int seen = Dialogs.Shown.Count;
            Type(main, "nagaa", "ነጋ ");
            Press(main, AppStrings.MenuDelete);
            Assert.True(Host.WaitUntil(() => Host.Run(() => Latin(main).Text) == string.Empty));
            // Five letters are cleared without any dialog, since the count is still seen.
            Assert.Equal(seen, Dialogs.Shown.Count);

            // Fifteen six-letter words joined by single spaces make 104 characters, long enough
            // that Delete asks first.
            var longText = string.Join(" ", Enumerable.Repeat("oromoo", 15));
            Type(main, longText, string.Concat(Enumerable.Repeat("ኦሮሞ ", 15)));
            // The preset Cancel answers only the first confirmation, so the text survives it; the
            // second press gets the default reply and clears the Ethiopic editor and the stored
            // document.
            Dialogs.Answer(AppStrings.Cancel);
            Press(main, AppStrings.MenuDelete);
            Assert.Equal(AppStrings.CannotUndoDelete, Alert(seen).Message);
            Press(main, AppStrings.MenuDelete);
            Assert.Equal(AppStrings.CannotUndoDelete, Alert(seen + 1).Message);
            Assert.True(Host.WaitUntil(() => Host.Run(() => Sabean(main).Text) == string.Empty));
            Assert.Equal(string.Empty, Stored);
        }

        [Fact]
        public void DocumentList_AddsADocumentAndMakesItTheOneTheMainPageEdits()
        {
            var main = Start();
            Type(main, "tokko", "ቶኮ ");

            Press(main, AppStrings.List);
            var list = Shows<DocSaveListViewPage>();
            // Opening the list has already saved the typed text into the default document, with no
            // Save press.
            Assert.Equal("tokko", Stored);
            Assert.Equal("default", Rows(list).Single().DocumentType);

            Press(list, AppStrings.MenuAddNew);
            Assert.True(Host.WaitUntil(() => Rows(list).Count == 2));
            // After Add New there are two rows, and the added one is the row that is not the
            // default.
            var added = Rows(list).Single(r => r.DocumentType != "default");
            Tap(list, added);
            Assert.True(added.IsSelected);
            Assert.True(list.ToolbarItems.Single(t => t.Text == AppStrings.MenuSaveHere).IsEnabled);

            Press(list, AppStrings.MenuSaveHere);
            // Matches the row by document Id and waits until that document has become the default
            // one.
            Assert.True(Host.WaitUntil(() => Rows(list).Single(r => r.MyItem.Id == added.MyItem.Id).DocumentType == "default"));
            Press(list, AppStrings.MenuHome);
            main = Shows<MainPage>();
            Type(main, "lama", "ለመ ");
            Press(main, AppStrings.Save);
            // Ordering by type puts lama, now in the default document, before tokko, so the former
            // default keeps its text under a type that sorts after "default".
            Assert.Equal(new[] { "lama", "tokko" }, TextDoc.Current.GetList().OrderBy(d => d.DocumentType).Select(d => d.DocumentText));
        }

        [Fact]
        public void DocumentList_DeletesTheSelectedDocumentsAfterWhichSavingAsksForADefaultOne()
        {
            var main = Start("sadii");
            Press(main, AppStrings.List);
            var list = Shows<DocSaveListViewPage>();
            Press(list, AppStrings.MenuAddNew);
            Assert.True(Host.WaitUntil(() => Rows(list).Count == 2));

            foreach (var row in Rows(list))
                Tap(list, row);
            Assert.True(list.ToolbarItems.Single(t => t.Text == AppStrings.MenuDelete).IsEnabled);
            Press(list, AppStrings.MenuDelete);
            Assert.True(Host.WaitUntil(() => Rows(list).Count == 0));
            // With nothing selected, neither Delete nor Save Here can act on a deleted row.
            Assert.False(list.ToolbarItems.Single(t => t.Text == AppStrings.MenuDelete).IsEnabled);
            Assert.False(list.ToolbarItems.Single(t => t.Text == AppStrings.MenuSaveHere).IsEnabled);

            Press(list, AppStrings.MenuHome);
            main = Shows<MainPage>();
            int seen = Dialogs.Shown.Count;
            Type(main, "afur", "አፉር ");
            Press(main, AppStrings.Save);
            // With no default document left, Save on the main page cannot store the text and asks
            // for a default to be set.
            Assert.Equal(AppStrings.NeedSetDefaultContainer, Alert(seen).Message);
        }

        [Fact]
        public void DocumentList_RenamesADocumentButNotToABlankName()
        {
            var main = Start();
            Press(main, AppStrings.List);
            var list = Shows<DocSaveListViewPage>();
            var row = Rows(list).Single();
            // DocumentName is the editable name entry of the first row's cell, fetched on the UI
            // thread.
            var name = Host.Run(() => ((DocSaveListViewPage.CustomCell)List(list).TemplatedItems[0]).DocumentName);

            // SendCompleted commits the name as finishing the edit does, and the stored list is
            // polled until it shows the new name.
            Host.Run(() => { name.Text = "Xalayaa"; name.SendCompleted(); });
            Assert.True(Host.WaitUntil(() => TextDoc.Current.GetList().Single().DocumentName == "Xalayaa"));

            int seen = Dialogs.Shown.Count;
            // A name of only spaces is refused with an alert, the entry shows the previous name
            // again, and the stored name is unchanged.
            Host.Run(() => { name.Text = "  "; name.SendCompleted(); });
            Assert.Equal(AppStrings.DocNameCantBeBlank, Alert(seen).Message);
            Assert.Equal("Xalayaa", Host.Run(() => name.Text));
            Assert.Equal("Xalayaa", TextDoc.Current.GetList().Single().DocumentName);
        }

        [Fact]
        public void DocumentList_HelpOpensHelpWhoseListButtonComesBack()
        {
            var main = Start();
            Press(main, AppStrings.List);
            var list = Shows<DocSaveListViewPage>();

            Press(list, AppStrings.Help);
            var help = Shows<HelpAboutTabbedPage>();
            Press(help, AppStrings.List);

            // Help's List button returns to the existing list page, not a new one.
            Assert.Same(list, Shows<DocSaveListViewPage>());
        }

        [Fact]
        public void Settings_RestoredTipsShowOnTheDocumentListOneAfterAnotherUntilHidden()
        {
            UseQ2A();
            // All three flags are true before the app starts, so a false rename flag at the end
            // can only come from the restore command.
            AppSettings.IsAddNewDocTipMessageShown = AppSettings.IsDefaultDocTipMessageShown = AppSettings.IsRenameDocTipMessageShown = true;
            var main = Start();
            Press(main, AppStrings.Settings);
            var settings = Shows<SettingsPage>();
            int seen = Dialogs.Shown.Count;

            // The restore command is in the Grid that holds UserInterfacePanel, and it is the only
            // label there with formatted text.
            var restore = (Grid)settings.FindByName<StackLayout>("UserInterfacePanel").Parent;
            Tap(restore.Children.OfType<Label>().Single(l => l.FormattedText != null), AppStrings.RestoreHiddenTipsCommand);
            Assert.Equal(AppStrings.DoneIt, Alert(seen).Message);
            // After the DoneIt alert the app is back on the main page.
            main = Shows<MainPage>();

            Press(main, AppStrings.List);
            var list = Shows<DocSaveListViewPage>();
            var panel = (ScrollView)((Grid)list.Content).Children[0];
            var tip = (Label)panel.Content;
            // The tip panel is the first child of the list page's Grid, a ScrollView holding the
            // tip label, and it gets up to 8000 ms to show the new-document tip.
            Assert.True(Host.WaitUntil(() => panel.IsVisible && tip.FormattedText.Spans[0].Text == AppStrings.TipOnNewDoc, 8000));
            Tap(tip, AppStrings.TipMessageNext);
            Assert.True(Host.WaitUntil(() => tip.FormattedText.Spans[0].Text == AppStrings.TipOnDefaultDoc));
            Tap(tip, AppStrings.TipMessageHide);
            Assert.True(Host.WaitUntil(() => !panel.IsVisible));
            // The two tips that were seen end up true, while the rename tip, never reached, stays
            // false.
            Assert.Equal((true, true, false), (AppSettings.IsAddNewDocTipMessageShown, AppSettings.IsDefaultDocTipMessageShown, AppSettings.IsRenameDocTipMessageShown));
        }

        [Fact]
        public void Settings_FontSizeChangesTheEditorsFont()
        {
            var main = Start();

            // Index 4 gives size 20 and index 0 gives size 12; going large and then back to the
            // smallest shows that each choice takes effect.
            foreach (var (index, size) in new[] { (4, 20), (0, 12) })
            {
                Press(main, AppStrings.Settings);
                var settings = Shows<SettingsPage>();
                Host.Run(() => settings.FindByName<Picker>("FontSizePicker").SelectedIndex = index);
                Press(settings, AppStrings.MenuHome);
                // Home returns to the same main page instance, whose Latin editor now has the
                // chosen size.
                Assert.Same(main, Shows<MainPage>());
                Assert.Equal(size, Latin(main).FontSize);
            }
        }

        [Fact]
        public void Settings_LanguageSwitchIsOffWithoutACouponAndAWrongCodeIsRefused()
        {
            var main = Start();
            Press(main, AppStrings.Settings);
            var settings = Shows<SettingsPage>();
            var panel = settings.FindByName<StackLayout>("UserInterfacePanel");
            var code = settings.FindByName<Entry>("ValidationCode");
            var save = settings.FindByName<Button>("SettingSaveButton");

            // Without a coupon the switch in the interface panel is disabled, and its only label
            // names the language.
            Assert.False(panel.Children.OfType<Switch>().Single().IsEnabled);
            Assert.Equal("Afaan Oromo", panel.Children.OfType<Label>().Single().Text);

            Host.Run(() => code.Text = "short");
            // A short code keeps Save hidden; the longer wrong code is then submitted with
            // SendClicked.
            Assert.False(save.IsVisible);
            int seen = Dialogs.Shown.Count;
            Host.Run(() => { code.Text = "not-the-phrase"; save.SendClicked(); });
            Assert.Equal(AppStrings.PassCodeIncorrect, Alert(seen).Message);
            // The refused code leaves the coupon off and the settings page on top.
            Assert.False(AppSettings.IsEngUiCouponEnabled);
            Assert.Same(settings, Shows<SettingsPage>());
        }

        [Fact]
        public void HelpAbout_ShowsTheAppTheScreenAndTheCommandsAndItsListButtonOpensTheList()
        {
            var main = Start();
            Press(main, AppStrings.HelpAndAbout);
            var help = Shows<HelpAboutTabbedPage>();
            // Tab 0 holds the about labels and tab 1 the command labels, read from each tab's
            // Grid.
            var about = ((Grid)((ContentPage)help.Children[0]).Content).Children.OfType<Label>().Select(l => l.Text).ToList();
            var commands = ((Grid)((ContentPage)help.Children[1]).Content).Children.OfType<Label>().Select(l => l.Text);

            Assert.Contains("Q2A", about);
            // The about tab describes the device's screen in inches and pixels.
            Assert.Contains(about, t => t != null && t.Contains("5.2\" (1920 x 1080 pixels)"));
            Assert.Equal(new[] { AppStrings.HelpCommandCopy, AppStrings.HelpCommandSave, AppStrings.HelpCommandDeleteAll, AppStrings.HelpCommandHelpAbout }, commands);

            Press(help, AppStrings.List);
            Shows<DocSaveListViewPage>();
        }

        [Fact]
        public void HelpAbout_ListsTheLettersAndSortsTheGlossaryByTheTappedColumn()
        {
            var main = Start();
            Press(main, AppStrings.HelpAndAbout);
            var help = Shows<HelpAboutTabbedPage>();
            List<KeyValuePair<string, string>> Items(int tab) => Host.Run(() => ((IEnumerable<KeyValuePair<string, string>>)List(help.Children[tab]).ItemsSource).ToList());

            Host.Run(() => help.CurrentPage = help.Children[2]);
            // The letters tab, index 2, pairs each letter with its entry in
            // Trans.Instance.LiteralDictionary, checked here for "b".
            Assert.Contains(new KeyValuePair<string, string>("b", Trans.Instance.LiteralDictionary["b"]), Items(2));
            Host.Run(() => help.CurrentPage = help.Children[3]);
            var glossary = Items(3);
            Assert.True(glossary.Count > 30);
            // The glossary, tab 3, has more than 30 entries and opens sorted by key, ignoring
            // case.
            Assert.Equal(glossary.OrderBy(t => t.Key, System.StringComparer.OrdinalIgnoreCase), glossary);

            // The second label in the glossary's Grid is the English header, and tapping its first
            // span sorts the list by value, ignoring case.
            var englishHeader = ((Grid)((ContentPage)help.Children[3]).Content).Children.OfType<Label>().ElementAt(1);
            Host.Run(() => ((TapGestureRecognizer)englishHeader.FormattedText.Spans[0].GestureRecognizers[0]).SendTapped(englishHeader));
            Assert.Equal(glossary.OrderBy(t => t.Value, System.StringComparer.OrdinalIgnoreCase), Items(3));
        }

        [Fact]
        public void Share_SharesTheAppsStoreLink()
        {
            var main = Start();
            // CrossShare.Shared keeps every share of the run, so the new entry is at the old
            // count.
            int shared = CrossShare.Shared.Count;

            Press(main, AppStrings.ShareThisApp);

            Assert.True(Host.WaitUntil(() => CrossShare.Shared.Count > shared));
            Assert.Equal("Q2A App", CrossShare.Shared[shared].Title);
            // The share carries the app's title and the link to its store page for this package.
            Assert.Equal("https://play.google.com/store/apps/details?id=com.companyname.WelsaLin.Com.Q2A", CrossShare.Shared[shared].Url);
        }

        [Fact]
        public void CheckForUpdate_SaysTheAppIsTheLatest()
        {
            var main = Start();
            int seen = Dialogs.Shown.Count;

            Press(main, AppStrings.CheckForUpdate);

            // The header shows the wait message while the check runs, then an alert reports that
            // this is the latest app.
            Assert.True(Status(main, AppStrings.PleaseWaitWhileCheckingUpdate));
            Assert.Equal(AppStrings.YouAreUsingLatestApp, Alert(seen).Message);
        }

        [Fact]
        public void Back_AsksBeforeLeavingTheAppAndKeepsTheTypedText()
        {
            var main = Start();
            Type(main, "torba", "ቶርበ ");
            var activity = Launcher.Current;
            int seen = Dialogs.Shown.Count;

            // No answers only the first exit question, so the activity must still be running after
            // 300 ms; the second press gets Yes, as that dialog's Answer shows, and the activity
            // finishes.
            Dialogs.Answer(AppStrings.No);
            Launcher.PressBack();
            Assert.Equal(AppStrings.AreYouSureToExit, Alert(seen).Message);
            Assert.False(Host.WaitUntil(() => activity.IsFinishing, 300));

            Launcher.PressBack();
            Assert.Equal(AppStrings.Yes, Alert(seen + 1).Answer);
            Assert.True(Host.WaitUntil(() => activity.IsFinishing));
            // Leaving the app saves the text that was typed but not saved.
            Assert.True(Host.WaitUntil(() => Stored == "torba"));
        }

        [Fact]
        public void Keyboard_GivesTheLatinEditorRoomWhileItShowsAndTheEthiopicEditorTakesNoFocus()
        {
            var main = Start();
            var latinRow = main.FindByName<RowDefinition>("EditorRow1");

            Host.Run(() => Latin(main).Focus());
            // While the keyboard shows, the Latin row gets an absolute height of 0.125 × 731 =
            // 91.375, and its scroll view asks for 80.
            Assert.True(Host.WaitUntil(() => latinRow.Height.Value == 0.125 * 731));
            Assert.Equal(80, main.FindByName<ScrollView>("LatinScrollView").HeightRequest);

            Host.Run(() => Sabean(main).Focus());
            // Focusing the Ethiopic editor gives the row back its 0.3 star height, and the
            // Ethiopic editor does not keep the focus.
            Assert.True(Host.WaitUntil(() => latinRow.Height.Equals(new GridLength(0.3, GridUnitType.Star))));
            Assert.False(Sabean(main).IsFocused);
        }

        [Fact]
        public void Keyboard_HiddenByTheUserGivesTheEditorsTheirRoomBackThoughTheLatinEditorKeepsTheFocus()
        {
            var main = Start();
            var latinRow = main.FindByName<RowDefinition>("EditorRow1");
            Host.Run(() => Latin(main).Focus());
            Assert.True(Host.WaitUntil(() => latinRow.Height.Value == 0.125 * 731));

            // Hides the keyboard from the device side without unfocusing the editor.
            Launcher.HideKeyboard();

            Assert.True(Host.WaitUntil(() => latinRow.Height.Equals(new GridLength(0.3, GridUnitType.Star))));
            // A HeightRequest of -1 is the Forms value for no request, while the Latin editor
            // still has the focus.
            Assert.Equal(-1, main.FindByName<ScrollView>("LatinScrollView").HeightRequest);
            Assert.True(Latin(main).IsFocused);
        }
    }
}
