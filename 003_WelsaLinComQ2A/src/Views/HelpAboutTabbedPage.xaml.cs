/*
 * Builds a four-tab help and about screen in code. InitializeComponent creates the shared view
 * model, the home toolbar item and the two list views, then calls one factory per tab, and the
 * order of those calls fixes the tab order. Each factory lays out a Grid on a new ContentPage and
 * hooks its Appearing event to the same handler. The About tab binds labels to the view model, the
 * command tab repeats one icon-and-text row per command, the letters tab pairs a grapheme list
 * with formatted rules text, and the glossary tab puts tappable sort headers above a list. Every
 * factory goes through FindStyle, so the application-level styles must be loaded before this page
 * is built.
 */
using WelsaLin.Com.QUAVITO.Converters;
using WelsaLin.Com.Q2A.Extensions;
using WelsaLin.Com.Q2A.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;


namespace WelsaLin.Com.Q2A.Views {
	
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class HelpAboutTabbedPage : TabbedPage {
		
		/// <summary>
		/// Creates the view model first, because BindingContext and every label binding below name
		/// it as their source. The list views and the home toolbar item are created here rather
		/// than in their factories, so these fields already hold objects when the tabs are built.
		/// </summary>
		private void InitializeComponent () {
			ViewModel = new HelpAboutPageViewModel ();
			ToolbarHome = new ToolbarItem ();
			GraphemesListView = new ListView ();
			GlossaryListView = new ListView ();

			// Registered in this page's resource dictionary before any tab or row template is
			// created, so lookups by this key from within the page can find it.
			Resources.Add ("AlternatingListBackColor", new AlternatingListBackColor ());
			BindingContext = ViewModel;

			// Toolbar
			ToolbarHome.Clicked += ToolbarHome_Clicked;
			// On Android or iOS this yields "home"; only on UWP does it yield the asset path, as
			// OnPlatform returns the second value just for that platform.
			ToolbarHome.Icon = OnPlatform ("home", "Assets/Icons/home.png");
			ToolbarHome.Order = ToolbarItemOrder.Primary;
			ToolbarHome.Text = Localize ("MenuHome");
			ToolbarItems.Add (ToolbarHome);

			// Kept in a local rather than a field, so once added it can only be reached through
			// ToolbarItems.
			var toolbarList = new ToolbarItem ();
			toolbarList.Clicked += ToolbarList_Clicked;
			toolbarList.Icon = OnPlatform ("list", "Assets/Icons/list.png");
			toolbarList.Order = ToolbarItemOrder.Primary;
			toolbarList.Text = Localize ("List");
			ToolbarItems.Add (toolbarList);

			// Tabs appear in the order they are added: About, commands, letters, glossary.
			Children.Add (CreateAboutPage ());
			Children.Add (CreateCommandPage ());
			Children.Add (CreateLettersPage ());
			Children.Add (CreateGlossaryPage ());
		}

		private ContentPage CreateAboutPage () {
			var page = new ContentPage { Title = Localize ("About") };
			page.Appearing += ContentPage_Appearing;

			var grid = new Grid {
				Margin = new Thickness (0),
				BackgroundColor = Color.RoyalBlue,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			grid.RowDefinitions.Add (new RowDefinition { Height = 24 });
			grid.RowDefinitions.Add (new RowDefinition { Height = 32 });
			grid.RowDefinitions.Add (new RowDefinition { Height = 24 });
			grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add (new RowDefinition { Height = 6 });
			grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			// A 144-wide logo column, then a 24-wide column where the text starts, then the rest
			// of the width.
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = 144 });
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = 24 });
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });

			var logo = new Image {
				Margin = new Thickness (0),
				HorizontalOptions = LayoutOptions.Start,
				IsOpaque = true,
				Source = OnPlatform ("logo.png", "Assets/Icons/logo.png"),
				VerticalOptions = LayoutOptions.Start
			};
			// Rows 1 to 3 give the logo 32 + 24 plus the device-info height, beside the three text
			// labels.
			Grid.SetRow (logo, 1);
			Grid.SetRowSpan (logo, 3);
			Grid.SetColumn (logo, 0);
			grid.Children.Add (logo);

			var appName = new Label {
				Margin = new Thickness (0),
				FontAttributes = FontAttributes.Bold,
				FontSize = OnPlatform (24d, 28d),
				TextColor = Color.White,
				VerticalOptions = LayoutOptions.End
			};
			// The explicit source keeps this binding tied to ViewModel even if BindingContext
			// changes later.
			appName.SetBinding (Label.TextProperty, new Binding ("AppName", BindingMode.OneWay, source: ViewModel));
			Grid.SetRow (appName, 1);
			Grid.SetColumn (appName, 1);
			Grid.SetColumnSpan (appName, 2);
			grid.Children.Add (appName);

			var appVersion = new Label {
				Style = FindStyle ("SmallerTextFontStyle"),
				TextColor = Color.White,
				VerticalOptions = LayoutOptions.Start
			};
			appVersion.SetBinding (Label.TextProperty, new Binding ("AppVersion", BindingMode.OneWay, source: ViewModel));
			Grid.SetRow (appVersion, 2);
			Grid.SetColumn (appVersion, 1);
			Grid.SetColumnSpan (appVersion, 2);
			grid.Children.Add (appVersion);

			var deviceInfo = new Label {
				Style = FindStyle ("SmallerTextFontStyle"),
				TextColor = Color.White,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			deviceInfo.SetBinding (Label.TextProperty, new Binding ("AppDeviceInfo", BindingMode.OneWay, source: ViewModel));
			Grid.SetRow (deviceInfo, 3);
			Grid.SetColumn (deviceInfo, 1);
			Grid.SetColumnSpan (deviceInfo, 2);
			grid.Children.Add (deviceInfo);

			var separator = new BoxView {
				BackgroundColor = Color.CornflowerBlue,
				HeightRequest = 1.2,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Start
			};
			// The 1.2-high line sits at the top of the 6-high row 4 and spans all three columns,
			// so it runs under the logo as well.
			Grid.SetRow (separator, 4);
			Grid.SetColumn (separator, 0);
			Grid.SetColumnSpan (separator, 3);
			grid.Children.Add (separator);

			// Unlike the other texts, this is a literal and does not go through Localize.
			var copyright = new Label {
				Margin = new Thickness (6, 0),
				Style = FindStyle ("SmallTextFontStyle"),
				Text = "© 2019 Northwind Studio Co.",
				TextColor = Color.White,
				VerticalOptions = LayoutOptions.Start
			};
			// Rows 5 and 7 hold no children, so as Auto rows they take no height and only the
			// grid's row spacing separates the blocks around them.
			Grid.SetRow (copyright, 6);
			Grid.SetColumn (copyright, 0);
			Grid.SetColumnSpan (copyright, 3);
			grid.Children.Add (copyright);

			var runTimes = new Label {
				Margin = new Thickness (6),
				Style = FindStyle ("SmallerTextFontStyle"),
				TextColor = Color.White
			};
			runTimes.SetBinding (Label.TextProperty, new Binding ("AppRunTimesCount", BindingMode.OneWay, source: ViewModel));
			Grid.SetRow (runTimes, 8);
			Grid.SetColumn (runTimes, 0);
			Grid.SetColumnSpan (runTimes, 3);
			grid.Children.Add (runTimes);

			page.Content = grid;
			return page;
		}

		private ContentPage CreateCommandPage () {
			var page = new ContentPage { Title = Localize ("CommandTab") };
			page.Appearing += ContentPage_Appearing;

			var grid = new Grid {
				Margin = new Thickness (0),
				BackgroundColor = Color.RoyalBlue,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			// Row 0 is a 24 gap, rows 1 to 4 take one command each, row 5 is empty and row 6
			// reserves 100 units at the bottom.
			grid.RowDefinitions.Add (new RowDefinition { Height = 24 });
			grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add (new RowDefinition { Height = 100 });
			// A 12-wide gutter, a 32-wide icon column, then the description text fills the
			// remaining width.
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = 12 });
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = 32 });
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });

			// The row argument must match a row defined above; these four fill rows 1 to 4.
			AddCommandRow (grid, 1, "copy", "HelpCommandCopy");
			AddCommandRow (grid, 2, "save", "HelpCommandSave");
			AddCommandRow (grid, 3, "delete", "HelpCommandDeleteAll");
			AddCommandRow (grid, 4, "help", "HelpCommandHelpAbout");

			page.Content = grid;
			return page;
		}

		/// <summary>
		/// Puts one icon in column 1 and its localized description in column 2 of the given row.
		/// For ("save", row 2), the image source is "save" on non-UWP platforms and
		/// "Assets/Icons/save.png" on UWP.
		/// </summary>
		private static void AddCommandRow (Grid grid, int row, string icon, string textKey) {
			var image = new Image {
				Margin = new Thickness (0, 3),
				HorizontalOptions = LayoutOptions.Start,
				Source = OnPlatform (icon, "Assets/Icons/" + icon + ".png"),
				VerticalOptions = LayoutOptions.Start
			};
			Grid.SetRow (image, row);
			Grid.SetColumn (image, 1);
			grid.Children.Add (image);

			var label = new Label {
				Style = FindStyle ("SmallTextFontStyle"),
				Text = Localize (textKey),
				TextColor = Color.White,
				VerticalOptions = LayoutOptions.Start
			};
			Grid.SetRow (label, row);
			Grid.SetColumn (label, 2);
			grid.Children.Add (label);
		}

		private ContentPage CreateLettersPage () {
			var page = new ContentPage { Title = Localize ("Letters") };
			page.Appearing += ContentPage_Appearing;

			var grid = new Grid {
				Margin = new Thickness (0),
				BackgroundColor = Color.PaleVioletRed,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			// The header row takes only its own height, and the star rows split what remains 0.75
			// to 0.25. If 400 units remain, the grapheme list gets 300 and the rules text 100.
			grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (0.75, GridUnitType.Star) });
			grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (0.25, GridUnitType.Star) });

			// The negative bottom margin lets the header reach one unit into the space below its
			// row.
			var header = new StackLayout {
				Margin = new Thickness (0, 3, 0, -1),
				BackgroundColor = Color.Gold,
				VerticalOptions = LayoutOptions.Fill
			};
			header.Children.Add (new Label {
				Margin = new Thickness (9, 0),
				Text = Localize ("HelpHeaderInfo"),
				VerticalOptions = LayoutOptions.Center
			});
			Grid.SetRow (header, 0);
			grid.Children.Add (header);

			// The negative vertical margin stretches the list two units past its row on each side,
			// into the spacing next to the header and the rules box.
			GraphemesListView.Margin = new Thickness (0, -2);
			GraphemesListView.HasUnevenRows = true;
			GraphemesListView.HorizontalOptions = LayoutOptions.Fill;
			GraphemesListView.IsPullToRefreshEnabled = false;
			GraphemesListView.SelectionMode = ListViewSelectionMode.None;
			GraphemesListView.VerticalOptions = LayoutOptions.StartAndExpand;
			// The DataTemplate calls the loader's LoadDataTemplate whenever it needs a row, and
			// the loader is given the template, list view, grid, page and this page before the
			// template is assigned to the list.
			var graphemesTemplateLoader = new GraphemeRowLoader ();
			var graphemesTemplate = new DataTemplate (graphemesTemplateLoader.LoadDataTemplate);
			graphemesTemplateLoader.parentValues = new object[] { graphemesTemplate, GraphemesListView, grid, page, this };
			graphemesTemplateLoader.root = this;
			GraphemesListView.ItemTemplate = graphemesTemplate;
			Grid.SetRow (GraphemesListView, 1);
			grid.Children.Add (GraphemesListView);

			var rulesScroll = new ScrollView {
				Margin = new Thickness (0, -1, 0, 3),
				BackgroundColor = Color.Cornsilk,
				VerticalOptions = LayoutOptions.Fill
			};
			var rulesLabel = new Label {
				Margin = new Thickness (9, 6),
				HorizontalOptions = LayoutOptions.Start,
				Style = FindStyle ("SmallTextFontStyle"),
				TextColor = Color.Black,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};

			// This font family is set only on the rule 4a to 4e lines, so those lines render in a
			// separate typeface from the rest of the text.
			const string monoFont = "Droid Sans Mono";
			// The rules are one FormattedString. A single NewLine span puts a sub-item such as 4a
			// or 6b on the next line, and two in a row leave a blank line between sections.
			var rules = new FormattedString ();
			rules.Spans.Add (new Span { FontAttributes = FontAttributes.Bold, Text = Localize ("HelpSimpleRules"), TextColor = Color.DarkRed });
			rules.Spans.Add (NewLine ());
			rules.Spans.Add (new Span { Text = Localize ("HelpSimpleRule1"), TextColor = Color.Black });
			rules.Spans.Add (NewLine ());
			rules.Spans.Add (NewLine ());
			rules.Spans.Add (new Span { Text = Localize ("HelpSimpleRule2"), TextColor = Color.Black });
			rules.Spans.Add (NewLine ());
			rules.Spans.Add (NewLine ());
			rules.Spans.Add (new Span { Text = Localize ("HelpSimpleRule3"), TextColor = Color.Black });
			rules.Spans.Add (NewLine ());
			rules.Spans.Add (NewLine ());
			rules.Spans.Add (new Span { Text = Localize ("HelpSimpleRule4"), TextColor = Color.Black });
			rules.Spans.Add (NewLine ());
			rules.Spans.Add (new Span { FontFamily = monoFont, Text = Localize ("HelpSimpleRule4a"), TextColor = Color.Red });
			rules.Spans.Add (NewLine ());
			rules.Spans.Add (new Span { FontFamily = monoFont, Text = Localize ("HelpSimpleRule4b"), TextColor = Color.Blue });
			rules.Spans.Add (NewLine ());
			rules.Spans.Add (new Span { FontFamily = monoFont, Text = Localize ("HelpSimpleRule4c"), TextColor = Color.Blue });
			rules.Spans.Add (NewLine ());
			rules.Spans.Add (new Span { FontFamily = monoFont, Text = Localize ("HelpSimpleRule4d"), TextColor = Color.Blue });
			rules.Spans.Add (NewLine ());
			rules.Spans.Add (new Span { FontFamily = monoFont, Text = Localize ("HelpSimpleRule4e"), TextColor = Color.Blue });
			rules.Spans.Add (NewLine ());
			rules.Spans.Add (NewLine ());
			rules.Spans.Add (new Span { Text = Localize ("HelpSimpleRule5"), TextColor = Color.Black });
			rules.Spans.Add (NewLine ());
			rules.Spans.Add (NewLine ());
			rules.Spans.Add (new Span { Text = Localize ("HelpSimpleRule6"), TextColor = Color.Black });
			rules.Spans.Add (NewLine ());
			rules.Spans.Add (new Span { Text = Localize ("HelpSimpleRule6a"), TextColor = Color.Red });
			rules.Spans.Add (NewLine ());
			rules.Spans.Add (new Span { Text = Localize ("HelpSimpleRule6b"), TextColor = Color.Blue });
			rules.Spans.Add (NewLine ());
			rules.Spans.Add (NewLine ());
			rules.Spans.Add (new Span { Text = Localize ("HelpSimpleRule7"), TextColor = Color.Black });
			rules.Spans.Add (NewLine ());
			rules.Spans.Add (NewLine ());
			rules.Spans.Add (new Span { Text = Localize ("HelpExtrasInfo1"), TextColor = Color.Brown });
			rules.Spans.Add (NewLine ());
			rules.Spans.Add (NewLine ());
			rules.Spans.Add (new Span { Text = Localize ("HelpExtrasInfo2"), TextColor = Color.Brown });
			rules.Spans.Add (NewLine ());
			rules.Spans.Add (new Span { Text = Localize ("HelpExtrasInfo2a"), TextColor = Color.Blue });
			rules.Spans.Add (NewLine ());
			rules.Spans.Add (NewLine ());
			rules.Spans.Add (new Span { Text = Localize ("HelpExtrasInfo3"), TextColor = Color.Brown });
			rules.Spans.Add (NewLine ());
			rules.Spans.Add (new Span { Text = Localize ("HelpExtrasInfo3a"), TextColor = Color.Blue });
			rules.Spans.Add (NewLine ());
			rules.Spans.Add (NewLine ());
			rules.Spans.Add (new Span { Text = Localize ("HelpExtrasInfo4"), TextColor = Color.Brown });
			rules.Spans.Add (NewLine ());
			rules.Spans.Add (NewLine ());
			// Only this last item gets a larger size, taken from the platform's Large size for a
			// Label.
			rules.Spans.Add (new Span {
				FontSize = Device.GetNamedSize (NamedSize.Large, typeof (Label)),
				Text = Localize ("HelpExtrasInfo4a"),
				TextColor = Color.Blue
			});
			rules.Spans.Add (NewLine ());

			// The label goes inside a ScrollView so that text longer than its quarter-height row
			// can be scrolled.
			rulesLabel.FormattedText = rules;
			rulesScroll.Content = rulesLabel;
			Grid.SetRow (rulesScroll, 2);
			grid.Children.Add (rulesScroll);

			page.Content = grid;
			return page;
		}

		private ContentPage CreateGlossaryPage () {
			var page = new ContentPage { Title = Localize ("Glossary") };
			page.Appearing += ContentPage_Appearing;

			// The one-unit padding and one-unit row spacing let the SteelBlue background show as
			// thin lines around and between the rows.
			var grid = new Grid {
				Margin = new Thickness (0, 6),
				Padding = new Thickness (1),
				BackgroundColor = Color.SteelBlue,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				RowSpacing = 1
			};
			// Only this tab's grid reports size changes; the other tabs' grids have no size
			// handler.
			grid.SizeChanged += ContentGrid_SizeChanged;
			grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add (new RowDefinition { Height = 1 });
			grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			// Two 0.5 star columns split the width into equal halves for the two languages.
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (0.5, GridUnitType.Star) });
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (0.5, GridUnitType.Star) });

			// Each header passes a lowercase key to the shared tap handler, so both columns sort
			// through one method.
			AddSortHeader (grid, 0, "Oromo", "oromo");
			AddSortHeader (grid, 1, "English", "english");

			var separator = new BoxView {
				BackgroundColor = Color.Gold,
				HeightRequest = 1
			};
			// Row 1 is one unit high, which matches the separator's HeightRequest, and it spans
			// both columns.
			Grid.SetRow (separator, 1);
			Grid.SetColumn (separator, 0);
			Grid.SetColumnSpan (separator, 2);
			grid.Children.Add (separator);

			GlossaryListView.Margin = new Thickness (0);
			GlossaryListView.HasUnevenRows = true;
			GlossaryListView.HorizontalOptions = LayoutOptions.Center;
			GlossaryListView.IsPullToRefreshEnabled = false;
			GlossaryListView.VerticalScrollBarVisibility = ScrollBarVisibility.Never;
			// Same loader setup as the grapheme list, with this tab's template, list, grid and
			// page in the array.
			var glossaryTemplateLoader = new GlossaryRowLoader ();
			var glossaryTemplate = new DataTemplate (glossaryTemplateLoader.LoadDataTemplate);
			glossaryTemplateLoader.parentValues = new object[] { glossaryTemplate, GlossaryListView, grid, page, this };
			glossaryTemplateLoader.root = this;
			GlossaryListView.ItemTemplate = glossaryTemplate;
			// The list spans both columns so each row template can use the full width under the
			// two headers.
			Grid.SetRow (GlossaryListView, 2);
			Grid.SetColumn (GlossaryListView, 0);
			Grid.SetColumnSpan (GlossaryListView, 2);
			grid.Children.Add (GlossaryListView);

			page.Content = grid;
			return page;
		}

		/// <summary>
		/// Adds a bold, tappable column title in row 0 of the given column, with a width request of
		/// 100.
		/// </summary>
		private void AddSortHeader (Grid grid, int column, string text, string sortKey) {
			var label = new Label {
				Margin = new Thickness (9, 3, 0, 3),
				FontAttributes = FontAttributes.Bold,
				Style = FindStyle ("SmallerTextFontStyle"),
				VerticalTextAlignment = TextAlignment.Center,
				WidthRequest = 100
			};

			// The recognizer sits on the Span, not on the Label, so taps register on the title
			// text, and the sort key travels to SortBy_Tapped as the CommandParameter.
			var tap = new TapGestureRecognizer { CommandParameter = sortKey };
			tap.Tapped += SortBy_Tapped;
			var span = new Span { Text = text, TextColor = Color.Cyan };
			span.GestureRecognizers.Add (tap);

			var formatted = new FormattedString ();
			formatted.Spans.Add (span);
			label.FormattedText = formatted;

			Grid.SetRow (label, 0);
			Grid.SetColumn (label, column);
			grid.Children.Add (label);
		}

		/// <summary>
		/// Returns a new span on each call, since a single span would have to appear more than once
		/// in the rules text.
		/// </summary>
		private static Span NewLine () {
			return new Span { Text = "\n" };
		}

		/// <summary>
		/// Looks up text through the same StringExtension markup extension that XAML would use,
		/// calling ProvideValue with a null service provider and casting the result to string.
		/// </summary>
		private static string Localize (string key) {
			return (string) ((IMarkupExtension) new StringExtension { Text = key }).ProvideValue (null);
		}

		/// <summary>
		/// Returns uwpValue only when the runtime platform is UWP; every other platform gets
		/// defaultValue. For example, OnPlatform(24d, 28d) gives 28 on UWP and 24 elsewhere.
		/// </summary>
		private static T OnPlatform<T> (T defaultValue, T uwpValue) {
			return Device.RuntimePlatform == Device.UWP ? uwpValue : defaultValue;
		}

		/// <summary>
		/// Reads from the application-wide resource dictionary, not this page's, and casts the
		/// entry directly to Style, so the key must exist there and hold a Style.
		/// </summary>
		private static Style FindStyle (string key) {
			return (Style) Application.Current.Resources [key];
		}
	}
}
