using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelsaLin.Com.Q2A.Utilities;
using WelsaLin.Com.Q2A.ViewModels;
using Xamarin.Forms;

namespace WelsaLin.Com.Q2A.Views {

	/// <summary>
	/// The code half of the help page: the constructor, the handlers the built tabs name, and the
	/// row templates of the Letters and Glossary lists.
	/// </summary>
	public partial class HelpAboutTabbedPage {

		private HelpAboutPageViewModel ViewModel;
		private ToolbarItem ToolbarHome;
		private ListView GraphemesListView;
		private ListView GlossaryListView;

		/// <summary>
		/// True when the page was opened from the document list, so the List button goes back to it
		/// instead of opening another one.
		/// </summary>
		private readonly bool isOpenedFromList;

		private List<KeyValuePair<string, string>> glossary;

		public HelpAboutTabbedPage (bool isOpenedFromList) {
			this.isOpenedFromList = isOpenedFromList;
			InitializeComponent ();
			Title = Localize ("HelpAndAbout");
		}

		private void ToolbarHome_Clicked (object sender, EventArgs e) {
			App.Instance.RestartHomeNavigation (false);
		}

		private async void ToolbarList_Clicked (object sender, EventArgs e) {
			if (isOpenedFromList)
				await Navigation.PopAsync ();
			else
				await Navigation.PushAsync (new DocSaveListViewPage (null));
		}

		/// <summary>
		/// A list is filled the first time its tab shows: the Letters tab lists each Latin letter and
		/// mark with the Ethiopic one written for it, the Glossary tab the glossary sorted by its Oromo
		/// terms.
		/// </summary>
		private void ContentPage_Appearing (object sender, EventArgs e) {
			var content = (sender as ContentPage)?.Content;

			if (content == GraphemesListView.Parent && GraphemesListView.ItemsSource == null)
				GraphemesListView.ItemsSource = Trans.Instance.LiteralDictionary.ToList ();
			else if (content == GlossaryListView.Parent && GlossaryListView.ItemsSource == null)
				SortGlossary ("oromo");
		}

		/// <summary>
		/// The glossary list is centred in its grid; giving it the grid's width keeps its two columns
		/// under the two headers.
		/// </summary>
		private void ContentGrid_SizeChanged (object sender, EventArgs e) {
			if (sender is Grid grid && grid.Width > 0)
				GlossaryListView.WidthRequest = grid.Width;
		}

		private void SortBy_Tapped (object sender, EventArgs e) {
			SortGlossary ((e as TappedEventArgs)?.Parameter as string);
		}

		/// <summary>
		/// "english" sorts by the English column; anything else by the Oromo one.
		/// </summary>
		private void SortGlossary (string sortKey) {
			glossary = glossary ?? LoadGlossary ();
			GlossaryListView.ItemsSource = sortKey == "english"
				? glossary.OrderBy (term => term.Value, StringComparer.OrdinalIgnoreCase).ToList ()
				: glossary.OrderBy (term => term.Key, StringComparer.OrdinalIgnoreCase).ToList ();
		}

		/// <summary>
		/// Reads the glossary shipped with the app: one term a line, Oromo and English separated by
		/// a tab.
		/// </summary>
		private static List<KeyValuePair<string, string>> LoadGlossary () {
			using (var stream = typeof (HelpAboutTabbedPage).Assembly.GetManifestResourceStream ("WelsaLin.Com.Q2A.Data.Glossary.txt"))
			using (var reader = new StreamReader (stream)) {
				return reader.ReadToEnd ().Split ('\n')
					.Select (line => line.Trim ().Split ('\t'))
					.Where (parts => parts.Length == 2)
					.Select (parts => new KeyValuePair<string, string> (parts [0], parts [1]))
					.ToList ();
			}
		}

		/// <summary>
		/// A row of two equal columns bound to the item's Key and Value, coloured by its place in
		/// the list; isLargeValue sets the Value in the Large label size.
		/// </summary>
		private static ViewCell NewTwoColumnRow (ListView list, HelpAboutTabbedPage root, bool isLargeValue) {
			var grid = new Grid {
				Padding = new Thickness (9, 3),
				ColumnSpacing = 6
			};
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (0.5, GridUnitType.Star) });
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (0.5, GridUnitType.Star) });
			grid.SetBinding (VisualElement.BackgroundColorProperty, new Binding (".", converter: (IValueConverter) root.Resources ["AlternatingListBackColor"], converterParameter: list));

			var key = new Label { Style = FindStyle ("SmallTextFontStyle"), TextColor = Color.Black, VerticalOptions = LayoutOptions.Center };
			key.SetBinding (Label.TextProperty, "Key");
			grid.Children.Add (key);

			var value = new Label { Style = FindStyle ("SmallTextFontStyle"), TextColor = Color.Black, VerticalOptions = LayoutOptions.Center };
			if (isLargeValue)
				value.FontSize = Device.GetNamedSize (NamedSize.Large, typeof (Label));
			value.SetBinding (Label.TextProperty, "Value");
			Grid.SetColumn (value, 1);
			grid.Children.Add (value);

			return new ViewCell { View = grid };
		}

		/// <summary>
		/// Grapheme row: the Latin letters, then their Ethiopic character in a larger size.
		/// </summary>
		private sealed class GraphemeRowLoader {
			internal object[] parentValues;
			internal HelpAboutTabbedPage root;

			internal object LoadDataTemplate () {
				return NewTwoColumnRow ((ListView) parentValues [1], root, true);
			}
		}

		/// <summary>
		/// Glossary row: the Oromo term, then its English meaning.
		/// </summary>
		private sealed class GlossaryRowLoader {
			internal object[] parentValues;
			internal HelpAboutTabbedPage root;

			internal object LoadDataTemplate () {
				return NewTwoColumnRow ((ListView) parentValues [1], root, false);
			}
		}
	}
}
