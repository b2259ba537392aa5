using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace WelsaLin.Com.QUAVITO.Views
{
    public partial class MainPage : TabbedPage
    {
        private DataTemplate CreateSortHeaderTemplate()
        {
            // The factory runs once per header cell, so every cell gets its own menu items and
            // button, each with its own handler subscriptions.
            return new DataTemplate(() =>
            {
                var cell = new ViewCell();

                // Every item, including this title row and the separator, goes to the shared
                // ContextAction_Clicked handler, which can only tell them apart by
                // CommandParameter.
                var headerItem = new MenuItem { CommandParameter = "header", Text = "            SORT ITEMS BY  ➤ " };
                headerItem.Clicked += ContextAction_Clicked;
                // Context actions appear in the order they are added, so the order of these Add
                // calls is the order the user sees in the menu.
                cell.ContextActions.Add(headerItem);

                var termsItem = new MenuItem { CommandParameter = "terms", Text = "show terms only" };
                termsItem.Clicked += ContextAction_Clicked;
                cell.ContextActions.Add(termsItem);

                var grammarItem = new MenuItem { CommandParameter = "grammar", Text = "show grammar only" };
                grammarItem.Clicked += ContextAction_Clicked;
                cell.ContextActions.Add(grammarItem);

                var authorDateItem = new MenuItem { CommandParameter = "authordate", Text = "sort with authors by date" };
                authorDateItem.Clicked += ContextAction_Clicked;
                cell.ContextActions.Add(authorDateItem);

                var authorTypeItem = new MenuItem { CommandParameter = "authortype", Text = "sort with authors by type" };
                authorTypeItem.Clicked += ContextAction_Clicked;
                cell.ContextActions.Add(authorTypeItem);

                var allItem = new MenuItem { CommandParameter = "all", Text = "show all" };
                allItem.Clicked += ContextAction_Clicked;
                cell.ContextActions.Add(allItem);

                // This row only divides the filter and sort entries from sync, yet it still raises
                // Clicked with "___".
                var separatorItem = new MenuItem { CommandParameter = "___", Text = "___________________________" };
                separatorItem.Clicked += ContextAction_Clicked;
                cell.ContextActions.Add(separatorItem);

                var syncItem = new MenuItem { CommandParameter = "sync", Text = "synchronize data" };
                syncItem.Clicked += ContextAction_Clicked;
                cell.ContextActions.Add(syncItem);

                var panel = new StackLayout
                {
                    Margin = new Thickness(0),
                    HeightRequest = 36,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };
                // Bindings here and on the button carry no explicit source, so they resolve
                // against the cell's BindingContext, which must expose these property names.
                panel.SetBinding(VisualElement.BackgroundColorProperty, new Binding("PanelBackgroundColor"));

                var refreshButton = new Button
                {
                    Margin = new Thickness(0, 3),
                    Padding = new Thickness(3, 0),
                    CornerRadius = 3,
                    HeightRequest = 28,
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.Center
                };
                // The button has no fixed text, so the help text gives screen readers a stable
                // description.
                AutomationProperties.SetHelpText(refreshButton, "Refresh");
                refreshButton.SetBinding(VisualElement.BackgroundColorProperty, new Binding("ButtonBackgroundColor"));
                // The header button and the "sync" menu entry both synchronize, through different
                // handlers.
                refreshButton.Clicked += SyncButton_Clicked;
                refreshButton.SetBinding(Button.FontSizeProperty, new Binding("ButtonFontSize"));
                refreshButton.SetBinding(View.HorizontalOptionsProperty, new Binding("HorizontalAlignment"));
                refreshButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsRefreshButtonVisible"));
                refreshButton.SetBinding(Button.TextProperty, new Binding("RefreshPanelMessage"));

                panel.Children.Add(refreshButton);
                cell.View = panel;
                return cell;
            });
        }
    }
}
