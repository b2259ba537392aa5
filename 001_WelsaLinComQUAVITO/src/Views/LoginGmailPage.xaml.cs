/*
 * Sets up the login page with its view model, logs its creation on a shared activity stack, names
 * itself the current page when shown, and flags cancelled authentication on back press.
 */
using Plugin.Share;
using Plugin.Share.Abstractions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelsaLin.Com.QUAVITO.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginGmailPage : ContentPage
    {
        public LoginGmailPage()
        {
            InitializeComponent();
            BindingContext = new ViewModels.LoginGMailPageViewModel();
            Title = "Login";
            // Each construction pushes a new entry stamped with UTC time.
            Utilities.Activity.Stack.Push(new Utilities.ActivityInfo(nameof(LoginGmailPage), DateTime.UtcNow));
        }


        protected override async void OnAppearing()
        {
            base.OnAppearing();
            App.CurrentPageName = nameof(LoginGmailPage);
        }

        protected override bool OnBackButtonPressed()
        {
            App.Instance.HasCancelledAuthentication = 1;
            // Returning false keeps the default back navigation after setting the flag.
            return false;
        }
    }
}
