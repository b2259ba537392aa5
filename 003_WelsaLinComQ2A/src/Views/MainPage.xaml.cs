/*
 * Converts the Latin text typed in one editor into a second editor that cannot be focused,
 * rebuilding the converted copy after every change from the Trans singleton's word cache. Each
 * TextChanged event first repositions the cursor, then queues LiterateText on the main thread,
 * which splits the input into tokens, has unseen words converted into the cache and appends cached
 * results in order before the two scroll views are synced. OnAppearing restores the typed text
 * from TextDoc.Current and OnDisappearing saves it there without prompting. A static backup id
 * recorded on disappearing lets the next appearance clear the buffer when another backup has
 * become current. Toolbar handlers cover saving, deleting, copying the converted text, navigation
 * and update checks, and back presses are consumed until the user confirms exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using WelsaLin.Com.Q2A.Contract;
using WelsaLin.Com.Q2A.CustomControls;
using WelsaLin.Com.QUAVITO.Extensions;
using WelsaLin.Com.Q2A.Models;
using WelsaLin.Com.Q2A.Settings;
using WelsaLin.Com.Q2A.Strings;
using WelsaLin.Com.Q2A.Utilities;
using WelsaLin.Com.Q2A.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelsaLin.Com.Q2A.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Static, so it outlives a page instance; it stays null until the first OnDisappearing, so
        /// the first OnAppearing never clears the buffer.
        /// </summary>
        static string currentBackupIdBefore;

        private double _titleTextTop;

        /// <summary>
        /// Set while an update check runs, so further toolbar taps return at once instead of
        /// starting a second check.
        /// </summary>
        bool isWorking = false;

        /// <summary>
        /// Invoked by PromptForExit after the user confirms exit, once AcceptBack is already true.
        /// </summary>
        public static Action EmulateBackPressed;

        /// <summary>
        /// Stays false until exit is confirmed; while it is false, OnBackButtonPressed consumes
        /// every back press on platforms other than UWP.
        /// </summary>
        private bool AcceptBack = false;

        /// <summary>
        /// Turned off for 180 seconds after the input-language alert is shown, so the alert does
        /// not come back on every keystroke.
        /// </summary>
        bool checkInputLanguage = true;

        private const string doubleQuote = "\"";

        /// <summary>
        /// Zero-width non-joiner and zero-width joiner characters.
        /// </summary>
        private const string transLiteratorOnTag = "\u200C";
        private const string transLiteratorOffTag = "\u200D";

        /// <summary>
        /// Set by GetPressedKey to the removed character, or to the whole old text when it shrank
        /// to empty; reset to empty on every call.
        /// </summary>
        string deletedKey;
        public MainPage(TextDocItem savedDoc = null)
        {
            InitializeComponent(); // Do XAML Components
        }

        /// <summary>
        /// Keyboard events are subscribed before the text is restored, and any buffer clear runs
        /// before the editor is refilled from TextDoc.Current, so the refilled text replaces the
        /// cleared one.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            Title = App.Name;

            // EditorFontSizeIndex picks an entry of EditorFontSizeList; an index outside the list
            // throws here.
            ViewModel.EditorFontSize = ViewModel.EditorFontSizeList[AppSettings.EditorFontSizeIndex];

            SubscribeToEvents();

            // Clear the buffer when another backup became current meanwhile
            if (currentBackupIdBefore != null && currentBackupIdBefore != AppSettings.CurrentBackupId)
                await ClearTextBuffer();
            // Restore text buffer from local storage
            LatinTextEditor.Text = await TextDoc.Current.Get();
        }

        /// <summary>
        /// Removes the same keyboard handlers SubscribeToEvents added, saves the typed text
        /// silently through noPrompt, and then records which backup was current.
        /// </summary>
        protected override async void OnDisappearing()
        {
            base.OnDisappearing();

            if (Device.RuntimePlatform == "iOS" || Device.RuntimePlatform == "Android")
            {
                var keyboardService = DependencyService.Get<IKeyboardVisibility>();
                keyboardService.OnKeyboardIsShown -=
                    KeyboardVisibility_OnKeyboardIsShown;
                keyboardService.OnKeyboardIsHidden -=
                    KeyboardVisibility_OnKeyboardIsHidden;
            }

            await SaveBuffer(true);

            await Task.Delay(50); // Makes the visuals less stuttery

            // Read after the awaited save and delay; OnAppearing compares it with
            // AppSettings.CurrentBackupId to detect a switch.
            currentBackupIdBefore = AppSettings.CurrentBackupId;
        }

        async void ToolbarHelpAbout_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new HelpAboutTabbedPage(false));
        }

        /// <summary>
        /// Copies the converted text, not the typed text; null, empty or whitespace-only text only
        /// shows a status message.
        /// </summary>
        async void ToolbarCopy_Clicked(object sender, EventArgs e)
        {
            if (SabeanTextEditor.Text == null || SabeanTextEditor.Text.Trim().IsBlank())
            {
                DisplayStatusMessage(AppStrings.NothingToCopy);
            }
            else
            {
                await Clipboard.SetTextAsync(SabeanTextEditor.Text);
                DisplayStatusMessage(AppStrings.CopiedForPasting);
            }
        }

        /// <summary>
        /// Loads an embedded resource from the assembly that defines App, named
        /// "WelsaLin.Com.Q2A/Audio/" plus filename; GetManifestResourceStream returns null when no
        /// resource has that name, and the caller owns the returned stream.
        /// </summary>
        System.IO.Stream GetStreamFromFile(string filename)
        {
            var assembly = typeof(App).GetTypeInfo().Assembly;
            return assembly.GetManifestResourceStream("WelsaLin.Com.Q2A/Audio/" + filename);
        }

        /// <summary>
        /// Shows msg in the header label and starts its animation; ClearHeaderMessage undoes both
        /// once a conversion finishes.
        /// </summary>
        void DisplayStatusMessage(String msg)
        {
            HeaderMessageLabel.Text = msg;
            AnimageHeaderMessage.Start(HeaderMessagePanel, HeaderMessageLabel);
        }

        async void ToolbarSave_Clicked(object sender, EventArgs e)
        {
            await SaveBuffer();
        }

        /// <summary>
        /// Save results map to feedback: -2 always shows a blocking alert, even with noPrompt; -1
        /// reports the backup as cleared; any other value reports the text as saved. Blank text
        /// saves nothing and, with noPrompt, shows nothing.
        /// </summary>
        async Task SaveBuffer(bool noPrompt = false)
        {
            if (LatinTextEditor.Text.IsBlank())
            {
                if (!noPrompt)
                    DisplayStatusMessage(AppStrings.NothingToSave);
            }
            else
            {
                // The text is trimmed before saving, so leading and trailing whitespace is not
                // stored.
                int saveStatus = await TextDoc.Current.Save(LatinTextEditor?.Text?.Trim());

                if (saveStatus == -2)
                {
                    await DisplayAlert(App.Name, AppStrings.NeedSetDefaultContainer, AppStrings.OK);
                }
                else if (saveStatus == -1)
                {
                    if (!noPrompt) DisplayStatusMessage(AppStrings.TextBackupCleared);
                }
                else
                {
                    if (!noPrompt) DisplayStatusMessage(AppStrings.TypedTextSaved);
                }
            }
        }

        async void ToolbarSetting_Clicked(object sender, EventArgs e)
        {
            // Records, before the settings page can change anything, whether the UI counts as
            // Oromo: true when App.Name is "Q2A" and the English-UI coupon is off, or when the
            // Oromo UI setting is on.
            App.IsOromoUiBeforeSetting = (App.Name == "Q2A" && !AppSettings.IsEngUiCouponEnabled) || AppSettings.IsOromoUserInterface;

            await Navigation.PushAsync(new SettingsPage());  
        }

        async void ToolbarList_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new DocSaveListViewPage(null));
        }

        async void ToolbarCheckUpdate_Clicked(object sender, EventArgs e)
        {
            if (isWorking) return;

            isWorking = true;

            DisplayStatusMessage(AppStrings.PleaseWaitWhileCheckingUpdate);

            await Check.ForUpdate(true);

            isWorking = false;
        }

        async void ToolbarShare_Clicked(object sender, EventArgs e)
        {
            await TipMessage.ShareAppNews();
        }

        /// <summary>
        /// Short texts are deleted without confirmation, while texts above 100 characters need the
        /// cannot-undo alert accepted; for example, 101 characters prompts and 100 does not.
        /// Deleting also saves an empty string to TextDoc.Current.
        /// </summary>
        async void ToolbarDelete_Clicked(object sender, EventArgs e)
        {
            if (LatinTextEditor.Text == null || LatinTextEditor.Text.Length == 0)
            {
                DisplayStatusMessage(AppStrings.NothingToDelete);
                return;
            }

            if (LatinTextEditor.Text.Length > 100)
            {
                if (!await DisplayAlert(App.Name, AppStrings.CannotUndoDelete, AppStrings.OK, AppStrings.Cancel)) return;
            }

            await ClearTextBuffer(true);
        }

        /// <summary>
        /// Returning true consumes the press and shows the exit prompt; once AcceptBack is true,
        /// the press passes through. UWP never consumes it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (Device.RuntimePlatform == "UWP") return false; // Not need to handle
            if (AcceptBack) return false; // Don't Consume the event

            PromptForExit();

            return true; // Consume the event
        }

        /// <summary>
        /// On Yes, AcceptBack is set before EmulateBackPressed is called, so a back press arriving
        /// through OnBackButtonPressed is let through instead of prompting again; on No nothing
        /// changes.
        /// </summary>
        private async void PromptForExit()
        {
            var answer = await DisplayAlert(App.Name, AppStrings.AreYouSureToExit, AppStrings.Yes, AppStrings.No);

            if (answer)
            {
                AcceptBack = true;
                EmulateBackPressed();
            }
        }

        /// <summary>
        /// Keyboard visibility events are wired only on iOS and Android, through the
        /// IKeyboardVisibility from DependencyService; OnDisappearing removes the same handlers.
        /// </summary>
        private void SubscribeToEvents()
        {
            if (Device.RuntimePlatform == "iOS" || Device.RuntimePlatform == "Android")
            {
                var keyboardService = DependencyService.Get<IKeyboardVisibility>();
                keyboardService.OnKeyboardIsShown +=
                    KeyboardVisibility_OnKeyboardIsShown;
                keyboardService.OnKeyboardIsHidden +=
                    KeyboardVisibility_OnKeyboardIsHidden;
            }
        }

        /// <summary>
        /// Focus is dropped at once, so the converted editor never keeps keyboard input.
        /// </summary>
        private void SabeanTextEditor_Focused(object sender, FocusEventArgs e)
        {
            // Do not allow editing converted text
            SabeanTextEditor.Unfocus();
        }



        /// <summary>
        /// While the keyboard is shown, the lower row takes a fixed eighth of the screen height,
        /// for example 100 units on an 800-unit screen, and the upper row takes the rest.
        /// </summary>
        void KeyboardVisibility_OnKeyboardIsShown(object sender, EventArgs e)
        {
            EditorRow0.Height = new GridLength(1, GridUnitType.Star);
            EditorRow1.Height = new GridLength(0.125 * App.ScreenHeight);
            LatinScrollView.HeightRequest = 80;  // big enough to show at least 3 lines, might be auto resized if not bigger space
        }
        /// <summary>
        /// A HeightRequest of -1 returns the scroll view to default sizing before the rows go back
        /// to a 70/30 split.
        /// </summary>
        void KeyboardVisibility_OnKeyboardIsHidden(object sender, EventArgs e)
        {
            LatinScrollView.HeightRequest = -1;
            EditorRow0.Height = new GridLength(0.7, GridUnitType.Star);
            EditorRow1.Height = new GridLength(0.3, GridUnitType.Star);
        }

        /// <summary>
        /// Counts characters from U+1200 through U+1380 in the trimmed typed text and stops as soon
        /// as the count passes 10, so the result is at most 11; LiterateText only needs to know
        /// whether it exceeds 10.
        /// </summary>
        private int CountEthiopicCharacters()
        {
            var count = 0;

            var testInput = LatinTextEditor.Text.Trim().ToCharArray();

            foreach (var ch in testInput){
                if (Convert.ToUInt16(ch) >= 0x1200 && Convert.ToUInt16(ch) <= 0x1380)
                {
                    count++;
                    if (count > 10) break;
                }
            }

            return count;
        }

        /// <summary>
        /// Compares two versions of the text. It returns the new text when the old one is null or
        /// empty, the added part when exactly one character was appended, "BS" for any shrink
        /// (setting deletedKey), the first differing character when the text grew otherwise, and an
        /// empty string when the lengths match.
        /// </summary>
        string GetPressedKey(string oldTextValue, string newTextValue)
        {
            deletedKey = string.Empty;

            if (oldTextValue == null || oldTextValue == "") return newTextValue;

            var oldLen = oldTextValue.Length;
            var newLen = newTextValue.Length;

            // If one adding just one extra char 
            if (newLen == oldLen + 1 && newTextValue.Contains(oldTextValue))
            {
                // Replace removes every occurrence of the old text; for example, old "abc" and new
                // "abcd" gives "d".
                return newTextValue.Replace(oldTextValue, "");
            }

            if ((newLen + 1 == oldLen) && (oldTextValue.Contains(newTextValue)))
            {
                // For example, old "abc" and new "ab" sets deletedKey to "c"; old "a" and new ""
                // sets it to "a".
                deletedKey = newTextValue == string.Empty ? oldTextValue : oldTextValue.Replace(newTextValue, "");

                return "BS";
            }

            var arrOldTxt = oldTextValue.ToCharArray();
            var arrNewTxt = newTextValue.ToCharArray();

            int longestOld = arrOldTxt.Length;
            int longestNew = arrNewTxt.Length;

            // Text got longer - the first differing char is the pressed key
            if (oldLen < newLen)
            {
                var pressedKey = string.Empty;

                for (int i = 0; i < arrNewTxt.Length; i++)
                {
                    // The i >= longestOld test covers an addition at the very end. For example,
                    // old "ab" and new "axbc" stops at index 1 and returns "x".
                    if (i >= longestOld || arrNewTxt[i] != arrOldTxt[i])
                    {
                        pressedKey = arrNewTxt[i].ToString();
                        break;
                    }
                }

                return pressedKey;
            }

            // Text got shorter - the first differing char is the deleted one
            if (newLen < oldLen)
            {
                for (int i = 0; i < arrOldTxt.Length; i++)
                {
                    // The i >= longestNew test short-circuits before the new array is indexed past
                    // its end.
                    if (i >= longestNew || arrNewTxt[i] != arrOldTxt[i])
                    {
                        deletedKey = arrOldTxt[i].ToString();
                        break;
                    }
                }

                return "BS";
            }

            return string.Empty;
        }

        /// <summary>
        /// Runs on every edit of the typed editor: it updates deletedKey, repositions the cursor
        /// when the change was not a plain append, then queues conversion and scroll syncing. A
        /// null new value exits before any of this.
        /// </summary>
        private void LatinTextEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            string oldInputText = e.OldTextValue;
            string newInputText = e.NewTextValue;

            if (newInputText == null) return;

            GetPressedKey(oldInputText, newInputText);

            var cursorAtEnd = false;

            // New text still holds the old one - move the cursor to the end on a single appended char
            if (oldInputText != null && newInputText.Contains(oldInputText))
            {
                // Only an empty old text or a single appended character moves the cursor to the
                // end; a multi-character append leaves the cursor where it is.
                if (oldInputText == "" || oldInputText.Length == newInputText.Length - 1)
                    LatinTextEditor.CursorPosition = newInputText.Length;
            }
            else if (oldInputText != null)
            {
                var arrOldTxt = oldInputText.ToCharArray();
                var arrNewTxt = newInputText.ToCharArray();

                var startIndex = 0;
                var textBeforeCursor = string.Empty;

                // textBeforeCursor stays empty when the cursor is at or past the end of the old
                // text, which leaves startIndex at 0.
                if (LatinTextEditor.CursorPosition < oldInputText.Length)
                    textBeforeCursor = oldInputText.Substring(0, LatinTextEditor.CursorPosition);

                // If the new text still contains the text before the cursor minus its last
                // character, the cursor steps back by one, and landing at the end of the new text
                // sets cursorAtEnd. For example, old "abcd" with the cursor at 2 and new "acd":
                // "a" is found, so the cursor goes to 1 and scanning starts at index 1.
                if (textBeforeCursor.Length > 0 && LatinTextEditor.CursorPosition > 0 && newInputText.Contains(textBeforeCursor.Substring(0, textBeforeCursor.Length - 1)))
                {
                    LatinTextEditor.CursorPosition--;

                    if (newInputText.Length == LatinTextEditor.CursorPosition)
                        cursorAtEnd = true;
                    else
                        startIndex = LatinTextEditor.CursorPosition;
                }
                else if (textBeforeCursor.Length > 0 && LatinTextEditor.CursorPosition > 0 && newInputText.Contains(textBeforeCursor))
                {
                    startIndex = LatinTextEditor.CursorPosition;
                }

                // Scans from startIndex for the first differing character. The cursor goes to that
                // index, or one before it when startIndex is nonzero, and to the end of the new
                // text when nothing differs.
                if (!cursorAtEnd)
                {
                    int longestOld = arrOldTxt.Length;
                    int longestNew = arrNewTxt.Length;
                    var noChangeFound = true;

                    // Put the cursor at the first char that differs from the old text
                    for (int i = startIndex; i < arrNewTxt.Length; i++)
                    {
                        if (i >= longestOld || arrNewTxt[i] != arrOldTxt[i])
                        {
                            noChangeFound = false;
                            LatinTextEditor.CursorPosition = startIndex == 0 ? i : i - 1;

                            break;
                        }
                    }

                    if (noChangeFound)
                        LatinTextEditor.CursorPosition = longestNew;
                }
            }

            // Skipped entirely when cursorAtEnd was set; otherwise it records the typed view's
            // scroll position, reconverts the text and, when the typed editor is taller than the
            // converted scroll view, scrolls the converted view to match.
            Device.BeginInvokeOnMainThread(async () => {
                if (cursorAtEnd) return;
                await Task.Delay(10);

                _titleTextTop = LatinScrollView.ScrollY;

                await LiterateText();

                await Task.Delay(20);
                // How much taller the converted view is than the typed scroll view; for example,
                // heights 300 and 100 give 200.
                double sabeanBottomOffset = (SabeanScrollView.Height - LatinScrollView.Height);

                // If text is taller than the converted text view, keep both views in sync
                if (LatinTextEditor.Height > SabeanScrollView.Height)
                {
                    // Three cases on the typed view's ScrollY: up to the offset, the converted
                    // view is pinned to the top; between the offset and its height, it scrolls to
                    // ScrollY - offset + typed height (250 gives 250 - 200 + 100 = 150); beyond
                    // that, it scrolls to the editor height minus the converted view height.
                    if (LatinScrollView.ScrollY <= sabeanBottomOffset)
                    {
                        await SabeanScrollView.ScrollToAsync(0, 0, false);
                    }
                    else if (LatinScrollView.ScrollY > sabeanBottomOffset && LatinScrollView.ScrollY < SabeanScrollView.Height)
                    {
                        await SabeanScrollView.ScrollToAsync(0, LatinScrollView.ScrollY - sabeanBottomOffset + LatinScrollView.Height, false);
                    }
                    else
                    {
                        await SabeanScrollView.ScrollToAsync(0, LatinTextEditor.Height - SabeanScrollView.Height, false);
                    }
                }
            });

        }


        /// <summary>
        /// Rebuilds the whole converted text on each call. It splits the typed text into words and
        /// marker tokens ("N" newline, "FS" full stop, "_" toggle), has Trans.Instance convert
        /// every word missing from WordCache, then appends the cached results in order. Tokens
        /// whose lookup throws are dropped without output, and the header message is cleared at the
        /// end.
        /// </summary>
        private async Task LiterateText()
        {
            // Null becomes empty, so the Trim calls below cannot throw.
            if (LatinTextEditor.Text == null)
            {
                LatinTextEditor.Text = string.Empty;
            }

            // The alert fires only when the check is enabled, the trimmed text exceeds 20
            // characters and more than 10 of them are Ethiopic; the timer callback returns false,
            // so it runs once and re-enables the check after 180 seconds.
            if (checkInputLanguage && LatinTextEditor.Text.Trim().Length > 20 && CountEthiopicCharacters() > 10)
            {
                await DisplayAlert(App.Name, AppStrings.InputIsForLatin, AppStrings.OK);

                checkInputLanguage = false;

                Device.StartTimer(TimeSpan.FromSeconds(180), () =>
                {
                    checkInputLanguage = true;

                    return false;
                });
            }

            // Re initialize translator when user cleared the text
            if (LatinTextEditor.Text.Trim().IsBlank())
            {
                Trans.Instance.InitWordCache();
            }

            // Add spaces around words so that they can be distinguished as they exist independently
            string spaceLatinWords = Regex.Replace(LatinTextEditor.Text, @"(?>[a-zA-Z_.:-]+)['’–-—-‘—’-]*(?=[a-zA-Z0-9_.:-])|('-)+", match =>
            {
                // Padding each match with spaces makes the Split(' ') below treat it as its own
                // token; doubled spaces become empty tokens that the later loops skip.
                return " " + match.Value + " ";
            });

            // Mark full stops after digits so that they are written as full stops
            spaceLatinWords = Regex.Replace(spaceLatinWords, @"[0-9]+\.", match =>
            {
                // Drops the period and adds an FS token, so "12." becomes "12 FS ", which is later
                // written as a "." right after the trimmed output.
                return match.Value.Substring(0, match.Value.Length - 1) + " FS ";
            });

            // Both \n and \r become "N" tokens and underscores stand alone; for example,
            // "ab\r\ncd" gives "ab", "N", "", "N", "cd".
            List<string> latinWords = new List<string>(spaceLatinWords.Replace("\n", " N ").Replace("\r", " N ").Replace("_", " _ ").Split(' '));

            var isYieldProc = false;

            // For texts over 1000 characters with fewer than 10 cached words, a "Working ..."
            // status is shown and isYieldProc is passed to each Literate call.
            if (LatinTextEditor.Text.Length > 1000 && Trans.Instance.WordCache.Count < 10)
            {
                DisplayStatusMessage("Working ...");
                isYieldProc = true;
            }

            int count = 0;

            for (int i = 0; i < latinWords.Count; i++)
            {
                // Cache keys are lowercased, so lookups ignore case; empty and N tokens are never
                // sent to Literate.
                if (latinWords[i] != string.Empty && latinWords[i] != "N" && !Trans.Instance.WordCache.ContainsKey(latinWords[i].ToLower()))
                {
                    count++;

                    await Trans.Instance.Literate(latinWords[i], isYieldProc);
                }
            }

            SabeanTextEditor.Text = string.Empty;

            var charShiftCounter = 0;
            var obscuringAllText = false;

            for (int i = 0; i < latinWords.Count; i++)
            {
                // Each "_" token flips letter-by-letter mode for the tokens after it, so an odd
                // count leaves the mode on until the end.
                if (latinWords[i] == "_")
                {
                    obscuringAllText = !obscuringAllText;
                    continue;
                }

                charShiftCounter += latinWords[i].Length;

                if (latinWords[i] == string.Empty)
                {
                    charShiftCounter++;
                    continue;
                }

                if (latinWords[i] == "N")
                {
                    SabeanTextEditor.Text += "\n";
                    continue;
                }

                if (latinWords[i] == "FS")
                {
                    // The trailing space of the previous word is trimmed, so the period sits right
                    // after it.
                    SabeanTextEditor.Text = SabeanTextEditor.Text.Trim() + ".";
                    continue;
                }

                // Text between underscores is converted letter by letter
                if (obscuringAllText && (latinWords[i] == " " || Regex.IsMatch(latinWords[i], "[a-zA-Z_ .,;:'\"]")))   // Latin/English words 
                {
                    // A miss in either dictionary throws and ends this word, dropping its
                    // remaining characters and its trailing space.
                    try
                    {
                        var curWord = latinWords[i];
                        for (int j = 0; j < curWord.Length; j++)
                        {
                            var thisChar = curWord[j];

                            // Letters and the listed punctuation map through LiteralDictionary;
                            // every other character maps through GraphemeDictionary.
                            if (Regex.IsMatch(thisChar.ToString(), "^[a-zA-Z_.,;:'\"]$")) // Letters and punctuation
                            {
                                SabeanTextEditor.Text += Trans.Instance.LiteralDictionary[thisChar.ToString()];
                            }
                            else
                            {
                                SabeanTextEditor.Text += Trans.Instance.GraphemeDictionary[thisChar.ToString()];
                            }
                        }

                        SabeanTextEditor.Text += " ";
                    }
                    catch (System.Exception) {
                    }

                    continue;
                }


                // Words with quotes are cut into pieces at U+200B separators, converted piece by
                // piece and joined without spaces, then followed by one space.
                if (latinWords[i].Contains("'") || latinWords[i].Contains("\""))
                {
                    // Split quotes off the words; digits with quotes stay together
                    if (latinWords[i].Contains("'"))
                    {
                        // A quote after a nonzero digit stays with the digit and a separator
                        // follows it; after a 0, the separator goes between the 0 and the quote; a
                        // lone quote gets separators on both sides.
                        latinWords[i] = Regex.Replace(latinWords[i], "([0-9]'|(?![0-9])*?')", match =>
                        {
                            if (match.Value.Length <= 1) // A lone quote becomes a word of its own
                            {
                                return "\u200B" + match.Value + "\u200B";
                            }

                            if (match.Value.Substring(match.Value.Length - 2, 1) != "0")
                                return match.Value + "\u200B";

                            return match.Value.Substring(0, match.Value.Length - 1) + "\u200B'";
                        });
                    }

                    if (latinWords[i].Contains("\""))
                    {
                        // The same rules apply, except that "10\"" and "100\"" stay joined: "5\""
                        // stays joined, while "20\"" splits into "20" and "\"".
                        latinWords[i] = Regex.Replace(latinWords[i], "([0-9]\"|100?\"|(?![0-9])\")", match =>
                        {
                            if (match.Value.Length <= 1) // A lone quote becomes a word of its own
                            {
                                return "\u200B" + match.Value + "\u200B";
                            }

                            if (match.Value.Length > 3 && match.Value == "100\"")
                                return match.Value + "\u200B";

                            if (match.Value.Length > 2 && match.Value == "10\"")
                                return match.Value + "\u200B";

                            if (match.Value.Substring(match.Value.Length - 2, 1) != "0")
                                return match.Value + "\u200B";

                            return match.Value.Substring(0, match.Value.Length - 1) + "\u200B\"";
                        });
                    }

                    // Empty pieces from adjacent separators are skipped below.
                    var quoteList = latinWords[i].Split(new char[] { '\u200B'});

                    for (int k = 0; k < quoteList.Length; k++)
                    {
                        if (quoteList[k] == "")
                        {
                            continue;
                        }
                        else
                        {
                            try
                            {
                                // Missing pieces are converted on demand; a failure skips only
                                // that piece.
                                if (!Trans.Instance.WordCache.ContainsKey(quoteList[k].ToLower())) await Trans.Instance.Literate(quoteList[k], isYieldProc);
                                SabeanTextEditor.Text += Trans.Instance.WordCache[quoteList[k].ToLower()];
                            }
                            catch (System.Exception)
                            {
                            }
                            continue;
                        }
                    }

                    SabeanTextEditor.Text += " ";

                    continue;
                }



                // Tokens whose first code point is U+FE0F, or U+1F300 and above, are copied
                // unchanged. ConvertToUtf32 throws on a token starting with an unpaired surrogate,
                // and the catch below skips that token.
                try
                {
                    // Emoji are kept as they are
                    if (char.ConvertToUtf32(latinWords[i], 0) == 65039 || char.ConvertToUtf32(latinWords[i], 0) >= 127744)
                    {
                        SabeanTextEditor.Text += latinWords[i];
                        continue;
                    }
                      
                    // "¬" in a cached result is shown as a space; a token missing from the cache
                    // throws KeyNotFoundException and is skipped.
                    SabeanTextEditor.Text += Trans.Instance.WordCache[latinWords[i].ToLower()].Replace("¬", " ") + " ";
                }
                catch (System.Exception)
                {
                }
            }

            ClearHeaderMessage();
        }

        /// <summary>
        /// Collapses the header panel to zero height and stops its animation if it is running.
        /// </summary>
        void ClearHeaderMessage()
        {
            HeaderMessageLabel.Text = string.Empty;
            HeaderMessagePanel.HeightRequest = 0;

            if (AnimageHeaderMessage.IsAnimationActive)
                AnimageHeaderMessage.Clear();
        }

        /// <summary>
        /// Clears both editors and WordCache; only with deleteDefault is the empty text also saved
        /// to TextDoc.Current, so the call from OnAppearing leaves stored text untouched.
        /// </summary>
        async Task ClearTextBuffer(bool deleteDefault = false)
        {
            LatinTextEditor.Text = string.Empty;
            SabeanTextEditor.Text = string.Empty;

            if (deleteDefault) await TextDoc.Current.Save(string.Empty);

            DisplayStatusMessage(AppStrings.AllDeleted);
            Trans.Instance.WordCache.Clear();
        }
    }

}
