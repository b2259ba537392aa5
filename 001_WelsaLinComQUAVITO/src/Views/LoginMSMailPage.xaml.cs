/*
 * Sets up the login page with its view model and title, logs its activity once when built,
 * publishes its name to App on each appearance, and marks authentication cancelled on back press.
 */
using WelsaLin.Com.QUAVITO.Utilities;
using static WelsaLin.Com.QUAVITO.Utilities.Activity;
using WelsaLin.Com.QUAVITO.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelsaLin.Com.QUAVITO.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginMSmailPage : ContentPage
    {
        public LoginMSmailPage()
        {
            InitializeComponent();
            BindingContext = new LoginMSMailPageViewModel();

            this.Title = "Login";
            // Records this page's activity under its own name, matching the name OnAppearing
            // stores.
            Stack.Push(new ActivityInfo("LoginMSmailPage", DateTime.UtcNow));
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, so returning to this page resets App.CurrentPageName.
            App.CurrentPageName = "LoginMSmailPage";
        }

        protected override bool OnBackButtonPressed()
        {
            App.Instance.HasCancelledAuthentication = 1;
            // False lets the default back navigation go ahead after the cancel flag is set.
            return false;
        }
    }
}
