using Xamarin.Forms;

namespace WelsaLin.Com.QUAVITO.Views
{
	public partial class MainPage : TabbedPage
	{
        private sealed partial class cu
        {
            /// <summary>
            /// Builds one list cell: a tap-and-hold menu of proposal actions over a four-row grid
            /// with a coloured header and three captioned detail lines.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();

                string[] actions =
                {
                    "Add to Favorites",
                    "Add to Tentatives",
                    "___________",
                    "Comment",
                    "Copy",
                    "Delete",
                    "Edit",
                    "Like",
                    "___________",
                    "List All",
                    "List Favorites",
                    "List Tentatives"
                };
                // Every menu item shares one Clicked handler, so the handler can only tell items
                // apart by Text; renaming an entry here changes what it must match, including the
                // two identical separator entries.
                foreach (var text in actions)
                {
                    var item = new MenuItem();
                    item.Clicked += root.PropList_Clicked;
                    // Binding "." passes the cell's own proposal object as CommandParameter, so
                    // the shared handler knows which row was pressed.
                    item.SetBinding(MenuItem.CommandParameterProperty, ".");
                    item.Text = text;
                    cell.ContextActions.Add(item);
                }

                var grid = new Grid
                {
                    Margin = new Thickness(1, 12, 1, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                for (int i = 0; i < 4; i++)
                {
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                }

                var header = new Grid { Margin = new Thickness(0, 3) };
                Grid.SetRow(header, 0);
                // The header colour comes from ProposalType through a converter looked up by key;
                // a missing key throws when the template is built.
                header.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("ProposalType", BindingMode.OneWay, (IValueConverter)FindResource("StringToColorConverter")));
                header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // Fixed widths keep the like count and its 16-wide icon at the right edge, while
                // the star column gives the title all remaining width.
                header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(28) });
                header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(16) });

                var titleLabel = new Label
                {
                    Margin = new Thickness(3, 2),
                    Style = (Style)FindResource("SmallTextFontStyle"),
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(titleLabel, 0);
                titleLabel.SetBinding(Label.TextProperty, "BindingH1Text");
                header.Children.Add(titleLabel);

                var likeCountLabel = new Label
                {
                    Margin = new Thickness(0, 3),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    LineBreakMode = LineBreakMode.NoWrap,
                    Style = (Style)FindResource("TinyTextFontStyle"),
                    TextColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(likeCountLabel, 1);
                likeCountLabel.SetBinding(Label.TextProperty, "BindingLikeCountLabel");
                header.Children.Add(likeCountLabel);

                var likeImage = new Image
                {
                    Margin = new Thickness(0, 3, 2, 0),
                    MinimumHeightRequest = 16d
                };
                Grid.SetColumn(likeImage, 2);
                likeImage.SetBinding(Image.SourceProperty, "BindingLikeImageSource");
                header.Children.Add(likeImage);

                grid.Children.Add(header);

                grid.Children.Add(CreateDetailLabel(1, "Entry:  ", "ProposalEntry"));
                grid.Children.Add(CreateDetailLabel(2, "Proposed:  ", "ProposedSolution"));
                grid.Children.Add(CreateDetailLabel(3, "Remarks:  ", "ProposalRemarks"));

                cell.View = grid;
                return cell;
            }

            /// <summary>
            /// Row must be 1 to 3; row 0 holds the header. The caption is a fixed dark red span and
            /// the value span is bound to path.
            /// </summary>
            private Label CreateDetailLabel(int row, string caption, string path)
            {
                var label = new Label
                {
                    Margin = new Thickness(3, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    Style = (Style)FindResource("SmallTextFontStyle"),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetRow(label, row);

                var formattedText = new FormattedString();
                formattedText.Spans.Add(new Span { Text = caption, TextColor = Color.DarkRed });
                var valueSpan = new Span();
                valueSpan.SetBinding(Span.TextProperty, path);
                formattedText.Spans.Add(valueSpan);
                label.FormattedText = formattedText;

                return label;
            }

            /// <summary>
            /// Page resources take precedence over application resources. If neither has the key,
            /// the application dictionary indexer throws rather than returning null.
            /// </summary>
            private object FindResource(string key)
            {
                if (root.Resources != null && root.Resources.TryGetValue(key, out var value))
                    return value;
                return Application.Current.Resources[key];
            }
        }
    }
}
