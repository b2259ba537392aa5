/*
 * A tabbed page that pushes a creation record onto an activity stack, sets the app's current page
 * name whenever it appears, and goes home from a toolbar click handler.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using WelsaLin.Com.QUAVITO.ViewModels;

namespace WelsaLin.Com.QUAVITO.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpAboutTabbedPage : TabbedPage
    {
        public HelpAboutTabbedPage()
        {
            InitializeComponent();

            // Each new instance pushes another entry, stamped in UTC.
            Utilities.Activity.Stack.Push(new Utilities.ActivityInfo("HelpAboutTabbedPage", DateTime.UtcNow));
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            App.CurrentPageName = "HelpAboutTabbedPage";
        }

        private void ToolbarHome_Clicked(object sender, EventArgs e)
        {
            App.Instance.GoHomeWithClearedNavigation("");
        }
    }
}
