using Xamarin.Forms;

namespace WelsaLin.Com.QUAVITO.Views
{
    public partial class MainPage : TabbedPage
    {
        private ViewCell CreateAuthorCell()
        {
            var grid = new Grid
            {
                Margin = new Thickness(0, 1),
                Padding = new Thickness(12),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0
            };
            // Row colour comes from EntryType through the StringToColorConverter resource, so that
            // key must resolve to an IValueConverter or the cast throws while building the cell.
            grid.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("EntryType", BindingMode.OneWay, (IValueConverter)FindResource("StringToColorConverter")));
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(200) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });

            var nameLabel = new Label
            {
                LineBreakMode = LineBreakMode.NoWrap,
                Style = (Style)FindResource("SmallTextFontStyle"),
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(nameLabel, 0);
            nameLabel.SetBinding(Label.TextProperty, "AuthorName");
            grid.Children.Add(nameLabel);

            // EndAndExpand pushes the count to the right edge of its fixed 100-unit column.
            var countLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                LineBreakMode = LineBreakMode.NoWrap,
                Style = (Style)FindResource("SmallTextFontStyle"),
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(countLabel, 1);
            countLabel.SetBinding(Label.TextProperty, "ContribCount");
            grid.Children.Add(countLabel);

            // The grid's vertical margin of 1 lets this grey backing show as a thin line between
            // rows.
            var stack = new StackLayout
            {
                BackgroundColor = Color.FromHex("#EEEEEE")
            };
            stack.Children.Add(grid);

            return new ViewCell { View = stack };
        }

        /// <summary>
        /// A key on this page wins over the application-wide one; a key in neither dictionary makes
        /// the indexer throw.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }

    public class AuthorInfo
    {
        public string AuthorName { get; set; }
        public string ContribCount { get; set; } 
        public override string ToString()
        {
            return AuthorName + " => " + ContribCount;
        }

        /// <summary>
        /// Defaults to "author", so rows colour consistently even when no type is set.
        /// </summary>
        public string EntryType { get; set; } = "author";
    }
}
