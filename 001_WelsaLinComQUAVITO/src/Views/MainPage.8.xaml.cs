using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelsaLin.Com.QUAVITO.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MainPage : TabbedPage
	{
		public MainPage()
		{
			InitializeComponent();
		}

		private DataTemplate CreatePropListItemTemplate()
		{
			// The factory runs once per cell the list creates, so every cell gets its own grid and
			// menu items.
			return new DataTemplate(CreatePropListCell);
		}

		private ViewCell CreatePropListCell()
		{
			var cell = new ViewCell();
			cell.ContextActions.Add(CreatePropListMenuItem("Copy"));
			cell.ContextActions.Add(CreatePropListMenuItem("Delete"));
			cell.ContextActions.Add(CreatePropListMenuItem("Edit"));
			cell.ContextActions.Add(CreatePropListMenuItem("Like"));

			var grid = new Grid
			{
				Margin = new Thickness(1, 0, 1, 0),
				BackgroundColor = Color.PowderBlue,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			// Column 0 is a 16-unit spacer; the heading, like count and like icon take columns 1,
			// 2 and 3, so the solution below spans columns 1 to 3.
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(16) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(28) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(16) });

			var titleLabel = new Label
			{
				Margin = new Thickness(0, 9, 3, 0),
				LineBreakMode = LineBreakMode.NoWrap,
				Style = FindStyle("SmallTextFontStyle"),
				TextColor = Color.Blue,
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetRow(titleLabel, 0);
			Grid.SetColumn(titleLabel, 1);
			titleLabel.SetBinding(Label.TextProperty, "BindingH1Text");
			grid.Children.Add(titleLabel);

			var likeCountLabel = new Label
			{
				Margin = new Thickness(0, 8, 0, 0),
				HorizontalOptions = LayoutOptions.EndAndExpand,
				LineBreakMode = LineBreakMode.NoWrap,
				Style = FindStyle("TinyTextFontStyle"),
				TextColor = Color.Black,
				VerticalTextAlignment = TextAlignment.Center
			};
			Grid.SetRow(likeCountLabel, 0);
			Grid.SetColumn(likeCountLabel, 2);
			likeCountLabel.SetBinding(Label.TextProperty, "BindingLikeCountLabel");
			grid.Children.Add(likeCountLabel);

			var likeImage = new Image
			{
				Margin = new Thickness(0, 12, 3, 0),
				MinimumHeightRequest = 16
			};
			Grid.SetRow(likeImage, 0);
			Grid.SetColumn(likeImage, 3);
			likeImage.SetBinding(Image.SourceProperty, "BindingLikeImageSource");
			grid.Children.Add(likeImage);

			var solutionLayout = new StackLayout
			{
				Margin = new Thickness(0, 0, 2, 2),
				BackgroundColor = Color.Cornsilk
			};
			Grid.SetRow(solutionLayout, 1);
			Grid.SetColumn(solutionLayout, 1);
			Grid.SetColumnSpan(solutionLayout, 3);

			var solutionLabel = new Label
			{
				Margin = new Thickness(3),
				HorizontalOptions = LayoutOptions.Start,
				Style = FindStyle("SmallTextFontStyle"),
				TextColor = Color.Black,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			// The H2 heading and the solution share one label, so both texts wrap together as one
			// paragraph.
			var headingSpan = new Span { TextColor = Color.DarkRed };
			headingSpan.SetBinding(Span.TextProperty, "BindingH2Text");
			var solutionSpan = new Span();
			solutionSpan.SetBinding(Span.TextProperty, "ProposedSolution");
			var formattedText = new FormattedString();
			formattedText.Spans.Add(headingSpan);
			formattedText.Spans.Add(solutionSpan);
			solutionLabel.FormattedText = formattedText;
			solutionLayout.Children.Add(solutionLabel);
			grid.Children.Add(solutionLayout);

			cell.View = grid;
			return cell;
		}

		private MenuItem CreatePropListMenuItem(string text)
		{
			var item = new MenuItem();
			// All four menu items share one handler, so it has to tell them apart by their Text;
			// renaming a caption here means changing the handler as well.
			item.Clicked += PropList_Clicked;
			// The "." binding makes the command parameter this cell's own BindingContext, so the
			// click handler receives the item that was long-pressed.
			item.SetBinding(MenuItem.CommandParameterProperty, ".");
			item.Text = text;
			return item;
		}

		private Style FindStyle(string key)
		{
			// A style key in the page's own resources takes precedence over the application-wide
			// one; if neither has the key, the application dictionary lookup throws rather than
			// returning null.
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return (Style)value;
			return (Style)Application.Current.Resources[key];
		}
	}
}
