/*
 * Shows a popup that asks for one line of text, optionally masked and optionally confirmed by
 * retyping it, and passes the trimmed result back through App.Instance.PopUpInputText. The
 * constructor only stores the options. OnAppearing applies them to the controls. The two animation
 * overrides first set a hidden start state and then animate the controls in. OK and Cancel write
 * the shared property and then pop every open popup, not just this one.
 */
using WelsaLin.Com.QUAVITO.Extensions;
using WelsaLin.Com.QUAVITO.Strings;
using WelsaLin.Com.Popup.Pages;
using WelsaLin.Com.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelsaLin.Com.QUAVITO.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpPage : PopupPage
    {
        /// <summary>
        /// Default placeholder, kept when the constructor receives null.
        /// </summary>
        private string _placeHolder = "enter input text";
        private bool _isPassword;
        private bool _isValidateMatchAndStrength;
        private bool _isToShowIncorrectPwd;
        private string _headerText;

        /// <summary>
        /// A null or empty HeaderText hides the header label in OnAppearing.
        /// </summary>
        public PopUpPage(string placeHolder, bool isPwd, bool isToShowIncorrectPwd, bool isValidate, string HeaderText = null)
        {
            InitializeComponent();
            if (placeHolder != null)
                _placeHolder = placeHolder;
            _isPassword = isPwd;
            _isToShowIncorrectPwd = isToShowIncorrectPwd;
            _isValidateMatchAndStrength = isValidate;
            _headerText = HeaderText;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            InputTextEntry.IsPassword = _isPassword;
            InputTextEntry.Placeholder = _placeHolder;
            PasswordIncorrectLabel.IsVisible = _isToShowIncorrectPwd;
            CompareTextEntry.IsVisible = _isValidateMatchAndStrength;
            // The retype entry gets this placeholder even when it is hidden.
            CompareTextEntry.Placeholder = AppStrings.RetypeToConfirm;
            HeaderTextLabel.IsVisible = !string.IsNullOrEmpty(_headerText);
            HeaderTextLabel.Text = _headerText;
        }

        protected override void OnAppearingAnimationBegin()
        {
            base.OnAppearingAnimationBegin();
            // Setting -1 clears any fixed height, so the layout sizes the frame again.
            FrameContainer.HeightRequest = -1;
            // With animation off, the end handler returns early and would never reveal the
            // controls, so they are set to their final state here.
            if (!IsAnimationEnabled)
            {
                OkButton.Scale = 1;
                OkButton.Opacity = 1;
                CancelButton.Scale = 1;
                CancelButton.Opacity = 1;
                this.InputTextEntry.TranslationX = 0;
                this.InputTextEntry.Opacity = 1;
                return;
            }
            // Start state for the end animation: buttons at 30% scale and invisible, entry shifted
            // 10 units left and transparent.
            OkButton.Scale = 0.3;
            OkButton.Opacity = 0;
            CancelButton.Scale = 0.3;
            CancelButton.Opacity = 0;
            InputTextEntry.TranslationX = -10;
            InputTextEntry.Opacity = 0;
        }

        protected override async Task OnAppearingAnimationEndAsync()
        {
            if (!IsAnimationEnabled)
                return;

            uint duration = 400;
            // The slide (400 ms), the fade (250 ms) and a 200 ms delay run together, so this step
            // ends after about 400 ms. The buttons then grow and fade in over 250 ms.
            await Task.WhenAll(InputTextEntry.TranslateTo(0, 0, duration, Easing.SpringOut), InputTextEntry.FadeTo(1, 250), new Func<Task>(async () =>
           {
               await Task.Delay(200);
           })());
            await Task.WhenAll(OkButton.ScaleTo(1, 250), OkButton.FadeTo(1, 250), CancelButton.ScaleTo(1, 250), CancelButton.FadeTo(1, 250));
        }

        // OnCancelClicked
        private async void OnCancel(object sender, EventArgs e)
        {
            // An empty string tells whoever reads PopUpInputText that the input was cancelled.
            App.Instance.PopUpInputText = string.Empty;
            CloseAllPopup();
        }

        //OnOkClicked
        private async void OnOk(object sender, EventArgs e)
        {
            if (_isValidateMatchAndStrength)
            {
                // Trimming before the checks makes whitespace-only input count as blank, and makes
                // " abc" match "abc".
                InputTextEntry.Text = InputTextEntry.Text?.Trim();
                CompareTextEntry.Text = CompareTextEntry.Text?.Trim();
                if (InputTextEntry.Text.IsBlank() || CompareTextEntry.Text.IsBlank())
                {
                    InfoLabelText.Text = AppStrings.TypeRetypePassword;
                    InfoLabelText.IsVisible = true;
                    return;
                }
                else if (InputTextEntry.Text != CompareTextEntry.Text)
                {
                    InfoLabelText.Text = AppStrings.PasswordMismatch;
                    InfoLabelText.IsVisible = true;
                    return;
                }
            }
            // Without validation, an untouched entry can hold null, and the Trim call below would
            // then throw.
            if (InputTextEntry.Text == null)
            {
                InputTextEntry.Text = string.Empty;
            }
            App.Instance.PopUpInputText = InputTextEntry.Text.Trim();
            this.CloseAllPopup();
        }

        protected override bool OnBackgroundClicked()
        {
            this.CloseAllPopup();
            // Closes all popups but leaves PopUpInputText unchanged, unlike OK and Cancel.
            return false;
        }

        private async void CloseAllPopup()
        {
             await PopupNavigation.Instance.PopAllAsync(true);
        }

        //Password field Focused
        private void CompareTextEntry_Focused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            // Hides the last validation message when the user returns to the retype field.
            InfoLabelText.IsVisible = false;
        }
    }
}
