/*
 * Shows the saved text documents as rows under column headers, with toolbar items to go home, add,
 * make a document the default, delete and open help, and a sliding panel of tips. Each time the
 * page appears it rebuilds the rows from TextDoc.Current and attaches the toolbar Clicked
 * handlers, and it detaches them when it disappears. Tapping a row toggles its selection and
 * recomputes which toolbar items are enabled. Every toolbar action except home calls
 * TextDoc.Current and then rebuilds the list. Tips are shown one at a time in a fixed order, and
 * each is flagged in AppSettings once hidden.
 */
using WelsaLin.Com.Q2A.CustomControls;
using WelsaLin.Com.Q2A.Models;
using WelsaLin.Com.Q2A.Settings;
using WelsaLin.Com.Q2A.Strings;
using WelsaLin.Com.Q2A.Utilities;
using WelsaLin.Com.Q2A.ViewModels;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace WelsaLin.Com.Q2A.Views
{
	public class DocSaveListViewPage : ContentPage
	{
		#region UI items
		private ToolbarItem homeToolBarItem;
		private ToolbarItem docNewToolBarItem;
		private ToolbarItem docDefToolBarItem;
		private ToolbarItem docDelToolBarItem;
		private ToolbarItem helpToolBarItem;
		protected ListView DocListView { get; set; }
		private ScrollView HeaderMessagePanel { get; set; }
		private CustomLabel HeaderMessageLabel { get; set; }
		#endregion

		#region Other variables
		private readonly bool IsSubmitShow;
		protected ObservableCollection<ListViewModel> ListItems { get; set; } = new ObservableCollection<ListViewModel>();
		protected TipMessageViewModel TipMessageDataContext = new TipMessageViewModel();
		/// <summary>
		/// Holds the one selected non-default document that the "def" action will make default. It
		/// is null when zero or several non-default rows are selected, and it is cleared on every
		/// rebuild.
		/// </summary>
		private TextDocItem defaultSavedDocItem;
		#endregion

		public DocSaveListViewPage(string mode = null)
		{
			// Toolbar handlers are attached in Appearing and removed in Disappearing, not here.
			// While the two events alternate, each toolbar item keeps at most one subscription
			// across repeated visits.
			this.Appearing += DocSaveListViewPage_Appearing;
			this.Disappearing += DocSaveListViewPage_Disappearing;

			this.IsSubmitShow = mode == "submit";

			this.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
			this.SetValue(AutomationProperties.HelpTextProperty, "Back");

			this.homeToolBarItem = new ToolbarItem
			{
				IconImageSource = Device.RuntimePlatform == Device.UWP ? "Assets/Icons/home.png" : "home",
				Text = AppStrings.MenuHome,
				Priority = 1,
				Order = ToolbarItemOrder.Primary,
				CommandParameter = "home"
			};
			this.ToolbarItems.Add(this.homeToolBarItem);

			this.docNewToolBarItem = new ToolbarItem
			{
				IconImageSource = Device.RuntimePlatform == Device.UWP ? "Assets/Icons/adddoc.png" : "adddoc",
				Text = AppStrings.MenuAddNew,
				Priority = 1,
				Order = ToolbarItemOrder.Primary,
				CommandParameter = "add"
			};
			this.ToolbarItems.Add(this.docNewToolBarItem);

			// Default and delete start disabled because no row is selected yet;
			// UpdateListViewBinding disables them again after every rebuild.
			this.docDefToolBarItem = new ToolbarItem
			{
				IconImageSource = Device.RuntimePlatform == Device.UWP ? "Assets/Icons/defdoc.png" : "defdoc",
				Text = AppStrings.MenuSaveHere,
				Priority = 1,
				Order = ToolbarItemOrder.Primary,
				CommandParameter = "def",
				IsEnabled = false
			};
			this.ToolbarItems.Add(this.docDefToolBarItem);

			this.docDelToolBarItem = new ToolbarItem
			{
				IconImageSource = Device.RuntimePlatform == Device.UWP ? "Assets/Icons/delete.png" : "delete",
				Text = AppStrings.MenuDelete,
				Priority = 1,
				Order = ToolbarItemOrder.Primary,
				CommandParameter = "del",
				IsEnabled = false
			};
			this.ToolbarItems.Add(this.docDelToolBarItem);

			this.helpToolBarItem = new ToolbarItem
			{
				Text = AppStrings.Help,
				Order = ToolbarItemOrder.Secondary,
				CommandParameter = "help"
			};
			this.ToolbarItems.Add(this.helpToolBarItem);

			Title = AppStrings.DocSave;

			DocListView = new ListView
			{
				Margin = new Thickness(0)
			};

			// This must run before the ScrollView below is built, because the panel's Content
			// reads HeaderMessageLabel, which would still be null otherwise.
			this.BuildMessageLabelWithTapEvent();
			this.HeaderMessagePanel = new ScrollView
			{
				Margin = new Thickness(0, 3, 0, 0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				IsVisible = false,
				BackgroundColor = Color.BlueViolet,
				VerticalScrollBarVisibility = ScrollBarVisibility.Never,
				BindingContext = this.TipMessageDataContext,
				Content = this.HeaderMessageLabel
			};
			// Visibility follows TipMessageViewModel.IsMessagePanelVisible, so DisplayMessage
			// shows or hides the panel only by setting that property.
			this.HeaderMessagePanel.SetBinding(VisualElement.IsVisibleProperty, "IsMessagePanelVisible");
			this.HeaderMessagePanel.SetValue(Grid.RowProperty, 0);
			// Row 0 spans all five columns, so the tip panel sits above the headers at full width.
			this.HeaderMessagePanel.SetValue(Grid.ColumnSpanProperty, 5);

			var lastSavedHeaderLabel = new Label
			{
				Text = AppStrings.DocLastSaved,
				Margin = new Thickness(3, 0, 0, 0),
				TextColor = Color.SteelBlue,
				Style = (Style)Application.Current.Resources["SmallerTextFontStyle"]
			};
			// The header labels take columns 1 to 3 of a column layout (32, 0.4*, 0.2*, 0.4*, 24)
			// that CustomCell repeats, so each header lines up over its cell value.
			lastSavedHeaderLabel.SetValue(Grid.RowProperty, 1);
			lastSavedHeaderLabel.SetValue(Grid.ColumnProperty, 1);

			var sizeHeaderLabel = new Label
			{
				Text = AppStrings.DocSize,
				Margin = new Thickness(0, 0, 0, 0),
				TextColor = Color.SteelBlue,
				Style = (Style)Application.Current.Resources["SmallerTextFontStyle"]
			};
			sizeHeaderLabel.SetValue(Grid.RowProperty, 1);
			sizeHeaderLabel.SetValue(Grid.ColumnProperty, 2);

			var nameHeaderLabel = new Label
			{
				Text = AppStrings.DocName,
				Margin = new Thickness(9, 0, 0, 0),
				TextColor = Color.SteelBlue,
				Style = (Style)Application.Current.Resources["SmallerTextFontStyle"]
			};
			nameHeaderLabel.SetValue(Grid.RowProperty, 1);
			nameHeaderLabel.SetValue(Grid.ColumnProperty, 3);

			// Set up the ListView to use the ObservableCollection and DataTemplate
			DocListView.ItemsSource = ListItems;
			// Each ListViewModel in ListItems is rendered by a new CustomCell. Because ListItems
			// is observable, clearing it or adding to it updates the rows.
			DocListView.ItemTemplate = new DataTemplate(typeof(CustomCell));
			DocListView.ItemTapped += ListView_ItemTapped;

			DocListView.SetValue(Grid.RowProperty, 2);
			DocListView.SetValue(Grid.ColumnSpanProperty, 5);

			// Add the ListView to the content page
			Grid panel = new Grid
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Padding = new Thickness(6, 0),
				Margin = new Thickness(0, 1),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(32) },
					new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(24, GridUnitType.Absolute) }
				},
				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
				},
				Children =
				{
					this.HeaderMessagePanel,
					lastSavedHeaderLabel,
					sizeHeaderLabel,
					nameHeaderLabel,
					DocListView //Also grid, with image, labels in need
				}
			};

			this.Content = panel;
		}

		/// <summary>
		/// This runs in addition to the Appearing handler, so every appearance both rebuilds the
		/// list and may schedule a tip.
		/// </summary>
		protected override async void OnAppearing()
		{
			base.OnAppearing();

			await ShowTips();
		}

		/// <summary>
		/// Picks the first tip not yet flagged in AppSettings, in the order addNew, defDoc, renDoc,
		/// together with a panel height of 280, 200 or 170. If all three are flagged, the message
		/// stays null and DisplayMessage hides the panel. The last tip clears the next-link text
		/// because no tip follows it.
		/// </summary>
		private async Task ShowTips(bool isNextTip = false)
		{
			string messageToShow = null, tipId = null, nextTipHypertext = AppStrings.TipMessageNext;
			double panelHeight = 280;

			if (!AppSettings.IsAddNewDocTipMessageShown)
			{
				tipId = "addNew";
				messageToShow = AppStrings.TipOnNewDoc;
			}
			else if (!AppSettings.IsDefaultDocTipMessageShown)
			{
				tipId = "defDoc";
				messageToShow = AppStrings.TipOnDefaultDoc;
				panelHeight = 200;
			}
			else if (!AppSettings.IsRenameDocTipMessageShown)
			{
				tipId = "renDoc";
				messageToShow = AppStrings.TipOnRenameDoc;
				nextTipHypertext = string.Empty;
				panelHeight = 170;
			}

			// isNextTip only shortens the wait before the tip appears; which tip is chosen depends
			// on the AppSettings flags alone.
			await DisplayMessage(messageToShow, tipId, nextTipHypertext, isNextTip, panelHeight);
		}

		/// <summary>
		/// Display message in panel
		/// </summary>
		private async Task DisplayMessage(string msg = null, string id = null, string nextTipHypertext = "", bool isNextTip = false, double panelHeight = 180)
		{
			// A null message means no tip is pending. The panel is hidden, and any running
			// animation is cleared so it cannot reopen the panel.
			if (msg == null)
			{
				TipMessageDataContext.IsMessagePanelVisible = false;
				if (AnimageHeaderMessage.IsAnimationActive) AnimageHeaderMessage.Clear();
			}
			else
			{
				// The first tip waits 4000 ms after the page appears. A tip chained from the
				// "next" link waits only 500 ms.
				await Task.Delay(isNextTip ? 500 : 4000);

				TipMessageDataContext.HeaderMessageLabel = msg;
				TipMessageDataContext.TipMessageId = id;
				TipMessageDataContext.IsMessagePanelVisible = true;
				TipMessageDataContext.NextTipHyperlinkText = nextTipHypertext;
				// The arrow appears only when there is next-link text. For renDoc both are empty,
				// so no "next" link is shown or tappable.
				TipMessageDataContext.NextTipHyperlinkArrow = string.IsNullOrWhiteSpace(nextTipHypertext) ? string.Empty : "  ≫";

				// Starts the panel animation on the panel and label, using the height chosen in
				// ShowTips.
				AnimageHeaderMessage.Start(HeaderMessagePanel, HeaderMessageLabel, true, panelHeight);
			}
		}

		/// <summary>
		/// Called by the two link spans, with "hide" or "next" as param and the label's Tag as
		/// tipId. With "hide", the tip is flagged and the panel closes. With any other value, the
		/// tip is flagged, the panel stays open, and the next tip is shown. For example, tapping
		/// next on addNew sets IsAddNewDocTipMessageShown, and ShowTips then picks defDoc after 500
		/// ms.
		/// </summary>
		public void HideThisTipMessage(object param, string tipId)
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				if (param?.ToString() == "hide")
				{
					await HideTip(tipId);
				}
				else
				{
					await HideTip(tipId, true);
					await ShowTips(true);
				}
			});
		}

		/// <summary>
		/// Sets the AppSettings flag for the given tip so ShowTips skips it from then on. An
		/// unrecognised id changes no flag, but the panel is still hidden unless chaining.
		/// </summary>
		private async Task HideTip(string tipId, bool isToShowNextTip = false)
		{
			switch (tipId)
			{
				case "addNew":
					AppSettings.IsAddNewDocTipMessageShown = true;
					break;

				case "defDoc":
					AppSettings.IsDefaultDocTipMessageShown = true;
					break;

				case "renDoc":
					AppSettings.IsRenameDocTipMessageShown = true;
					break;
			}

			// When chaining, the panel is not hidden here, and the following ShowTips call fills
			// it with the next tip.
			if (!isToShowNextTip) await DisplayMessage();
		}

		private void BuildMessageLabelWithTapEvent()
		{
			this.HeaderMessageLabel = new CustomLabel
			{
				Margin = new Thickness(6),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				TextColor = Color.White,
				LineBreakMode = LineBreakMode.WordWrap,
				VerticalTextAlignment = TextAlignment.Center,
				Style = Device.RuntimePlatform == Device.UWP ? (Style)Application.Current.Resources["SmallTextFontStyle"] : (Style)Application.Current.Resources["SmallerTextFontStyle"]
			};
			// Tag follows TipMessageId, and the tap lambdas read Tag only when they run, so a tap
			// always flags the tip that is currently shown rather than the one present at build
			// time.
			this.HeaderMessageLabel.SetBinding(CustomLabel.TagProperty, "TipMessageId");

			var formattedString = new FormattedString();

			var span1 = new Span { ForegroundColor = Color.White };
			span1.SetBinding(Span.TextProperty, "HeaderMessageLabel");
			formattedString.Spans.Add(span1);

			// The two line breaks put the hide and next links on their own line below the tip
			// text.
			var span2 = new Span { Text = "\n\n≪  " };
			formattedString.Spans.Add(span2);

			// The hide link passes "hide", which HideThisTipMessage treats as closing the panel.
			var span3 = new Span { Text = AppStrings.TipMessageHide, TextColor = Color.Cyan, TextDecorations = TextDecorations.Underline };
			span3.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command((param) => this.HideThisTipMessage(param, this.HeaderMessageLabel.Tag), (param) => true) { },
				CommandParameter = "hide" // pass the parameter here
			});
			formattedString.Spans.Add(span3);

			var span4 = new Span { Text = "     " };
			formattedString.Spans.Add(span4);

			var span5 = new Span { TextColor = Color.Cyan, TextDecorations = TextDecorations.Underline };
			span5.SetBinding(Span.TextProperty, "NextTipHyperlinkText");
			// The next link passes "next", and any value other than "hide" takes the chaining
			// branch. When its bound text is empty, the span has nothing to tap.
			span5.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Xamarin.Forms.Command((param) => this.HideThisTipMessage(param, this.HeaderMessageLabel.Tag), (param) => true) { },
				CommandParameter = "next" // pass the parameter here
			});
			formattedString.Spans.Add(span5);

			var span6 = new Span();
			span6.SetBinding(Span.TextProperty, "NextTipHyperlinkArrow");
			formattedString.Spans.Add(span6);

			this.HeaderMessageLabel.FormattedText = formattedString;
		}

		private async void DocSaveListViewPage_Appearing(object sender, System.EventArgs e)
		{
			// The rows are rebuilt before the handlers are attached, so a toolbar click during
			// this await is not handled.
			await this.UpdateListViewBinding();

			this.homeToolBarItem.Clicked += ToolbarCommand_Clicked;
			this.docNewToolBarItem.Clicked += ToolbarCommand_Clicked;
			this.docDefToolBarItem.Clicked += ToolbarCommand_Clicked;
			this.docDelToolBarItem.Clicked += ToolbarCommand_Clicked;
			this.helpToolBarItem.Clicked += ToolbarCommand_Clicked;
		}

		private void DocSaveListViewPage_Disappearing(object sender, System.EventArgs e)
		{
			this.homeToolBarItem.Clicked -= ToolbarCommand_Clicked;
			this.docNewToolBarItem.Clicked -= ToolbarCommand_Clicked;
			this.docDefToolBarItem.Clicked -= ToolbarCommand_Clicked;
			this.docDelToolBarItem.Clicked -= ToolbarCommand_Clicked;
			this.helpToolBarItem.Clicked -= ToolbarCommand_Clicked;
		}

		/// <summary>
		/// Rebuilds every row from the stored list, which resets any selection and the toolbar items that act on it.
		/// </summary>
		private async Task UpdateListViewBinding()
		{
			var textFileItems = TextDoc.Current.GetList();

			// Populating items for the ListView
			ListItems.Clear();
			// Rows are rebuilt from new ListViewModel instances. DocumentIndex is 1-based ("1.",
			// "2.", …), and LastSaved shows the full month name, a two-digit day and 24-hour time.
			for (int i = 0; i < textFileItems.Count; i++)
			{
				ListItems.Add(new ListViewModel
				{
					DocumentName = textFileItems[i].DocumentName,
					DocumentSize = TextDoc.Current.GetDocSize(textFileItems[i].DocumentSize),
					DocumentType = textFileItems[i].DocumentType,
					LastSaved = textFileItems[i].LastSaved.ToString("MMMM dd, HH:mm"),
					MyItem = textFileItems[i],
					DocumentIndex = $"{i + 1}."
				});
			}

			// Add is allowed only below the limit. With a MaxDocuments of N, N-1 documents still
			// allow add, and N documents do not.
			this.docNewToolBarItem.IsEnabled = textFileItems.Count < TextDoc.MaxDocuments;
			this.docDelToolBarItem.IsEnabled = this.docDefToolBarItem.IsEnabled = false;
			defaultSavedDocItem = null;
		}

		/// <summary>
		/// Selection is tracked through ListViewModel.IsSelected, not the ListView's SelectedItem,
		/// so several rows can be selected. A tap that leaves SelectedItem null is ignored, and the
		/// native highlight is cleared right after.
		/// </summary>
		private async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			if ((sender as ListView).SelectedItem == null) return;
			(sender as ListView).SelectedItem = null; //Disable highlisting

			var curItemModel = e.Item as ListViewModel;
			curItemModel.IsSelected = !curItemModel.IsSelected;

			int countOfSelected = 0;
			int countOfSelectedNonDefault = 0;

			// Counts selected rows and selected non-default rows, remembering the last non-default
			// one seen. The scan stops once a second non-default row is found, because the default
			// action is then ruled out. For example, with A (default), B and C selected, the
			// counts reach 1 and 2 at C, the loop breaks, and "def" stays disabled.
			foreach (var item in this.ListItems)
			{
				if (item.IsSelected) countOfSelected++;
				if (item.IsSelected && item.MyItem.DocumentType != "default") // Not default
				{
					countOfSelectedNonDefault++; 
					defaultSavedDocItem = item.MyItem;
				}
				if (countOfSelectedNonDefault > 1 && countOfSelected > 0)
				{
					break;
				}
			}

			this.docNewToolBarItem.IsEnabled = this.ListItems.Count < TextDoc.MaxDocuments;  // ONLY 10 DOCS ALLOWED, if more, users will have no space to type documentation
			// Delete needs at least one selected row of any type, including the default one.
			this.docDelToolBarItem.IsEnabled = countOfSelected > 0;
			this.docDefToolBarItem.IsEnabled = countOfSelectedNonDefault == 1;

			// This keeps MakeDefault from receiving a document when zero or several non-default
			// rows are selected.
			if (countOfSelectedNonDefault != 1) defaultSavedDocItem = null;
		}

		/// <summary>
		/// Dispatches on the toolbar item's CommandParameter. "home" restarts home navigation and
		/// returns without refreshing. Every other branch, help included, ends with RefreshList,
		/// which rebuilds the rows and clears every selection.
		/// </summary>
		private async void ToolbarCommand_Clicked(object sender, System.EventArgs e)
		{
			if (!(sender is ToolbarItem item)) return;

			// Every toolbar item created in the constructor sets a CommandParameter, so ToString
			// has a value for each of them.
			string param = item.CommandParameter.ToString();
			if (param == "home")
			{
				App.Instance.RestartHomeNavigation(false);
				return;
			}

			if (param == "def")
			{
				if (defaultSavedDocItem != null) // Making sure selected only One
					await TextDoc.Current.MakeDefault(defaultSavedDocItem);
			}
			else if (param == "add")
				await TextDoc.Current.AddOrDelete(null);
			else if (param == "del")
			{
				// Collects the stored TextDocItem behind each selected row. AddOrDelete is called
				// only if at least one row is selected; "add" passes null to the same method.
				List<TextDocItem> selectedDocs = new List<TextDocItem>();
				foreach (var listItem in ListItems)
				{
					if (listItem.IsSelected)
					{
						selectedDocs.Add(listItem.MyItem);
					}
				}

				if (selectedDocs.Count > 0)
					await TextDoc.Current.AddOrDelete(selectedDocs);
			}
			else if (param == "help")
			{
				await this.Navigation.PushAsync(new HelpAboutTabbedPage(true));
			}
			await RefreshList();
		}

		/// <summary>
		/// Rebuilds the rows, then sets App.IsMultiSelectMode to true.
		/// </summary>
		public async Task RefreshList()
		{
			await this.UpdateListViewBinding();
			App.IsMultiSelectMode = true;
		}

		/// <summary>
		/// Row template whose column layout matches the page's header grid. The selection image and
		/// the index label share column 0: the image sits at the start, and the index is pushed to
		/// the end.
		/// </summary>
		public class CustomCell : ViewCell
		{
			public Entry DocumentName { get; set; }
			public Label DocumentSize { get; set; }
			public Label DocumentIndex { get; set; }
			public Label LastSaved { get; set; }
			public Image ItemSelectionImage { get; set; }
			public Image ItemStatusImage { get; set; }

			public CustomCell()
			{
				// Fixed row height of 60 for every document row.
				this.Height = 60;

				this.ItemSelectionImage = new Image
				{
					HeightRequest = 16,
					WidthRequest = 16,
					Margin = new Thickness(6, 0),
					HorizontalOptions = LayoutOptions.Start,
					IsVisible = true
				};
				this.ItemSelectionImage.SetBinding(Image.SourceProperty, "ItemSelectionImage");
				this.ItemSelectionImage.SetValue(Grid.ColumnProperty, 0);

				this.DocumentIndex = new Label
				{
					Margin = new Thickness(0, 0, 9, 0),
					HorizontalOptions = LayoutOptions.EndAndExpand,
					VerticalOptions = LayoutOptions.Center,
					TextColor = Color.Gainsboro,
					Style = (Style)Application.Current.Resources["SmallerTextFontStyle"]
				};
				this.DocumentIndex.SetBinding(Label.TextProperty, "DocumentIndex");
				this.DocumentIndex.SetValue(Grid.ColumnProperty, 0);

				this.LastSaved = new Label
				{
					Margin = new Thickness(0, -3, 9, 0),
					HorizontalOptions = LayoutOptions.StartAndExpand,
					VerticalOptions = LayoutOptions.Center,
					TextColor = Color.Cyan,
					Style = (Style)Application.Current.Resources["SmallerTextFontStyle"]
				};
				this.LastSaved.SetBinding(Label.TextProperty, "LastSaved");
				this.LastSaved.SetValue(Grid.ColumnProperty, 1);

				this.DocumentSize = new Label
				{
					Margin = new Thickness(0, -3, 9, 0),
					HorizontalOptions = LayoutOptions.StartAndExpand,
					VerticalOptions = LayoutOptions.Center,
					TextColor = Color.Cyan,
					Style = (Style)Application.Current.Resources["SmallerTextFontStyle"]
				};
				this.DocumentSize.SetBinding(Label.TextProperty, "DocumentSize");
				this.DocumentSize.SetValue(Grid.ColumnProperty, 2);

				// The property is typed Entry but holds a BorderlessEntry, which the Completed
				// handler relies on when it casts the sender.
				this.DocumentName = new BorderlessEntry
				{
					Margin = new Thickness(0, 3, 0, 0),
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.Center,
					BackgroundColor = Color.Transparent,
					TextColor = Color.Cyan,
					IsSpellCheckEnabled = false,
					Style = (Style)Application.Current.Resources["EntrySmallTextFontStyle"]
				};
				this.DocumentName.SetValue(Grid.ColumnProperty, 3);
				// Entry.Text binds two-way by default in Xamarin.Forms, so the typed name is
				// already in ListViewModel.DocumentName when Completed fires.
				this.DocumentName.SetBinding(Entry.TextProperty, "DocumentName");

				this.ItemStatusImage = new Image
				{
					HeightRequest = 16,
					WidthRequest = 16,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.End
				};
				this.ItemStatusImage.SetBinding(Image.SourceProperty, "ItemStatusImage");
				this.ItemStatusImage.SetValue(Grid.ColumnProperty, 4);

				Grid rowPanel = new Grid
				{
					VerticalOptions = LayoutOptions.CenterAndExpand,
					Padding = new Thickness(0, 0, 0, 0),
					Margin = new Thickness(0, 1),
					BackgroundColor = Color.RoyalBlue,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					ColumnDefinitions =
					{
						new ColumnDefinition { Width = new GridLength(32) },
						new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(24, GridUnitType.Absolute) }
					},
					Children =
					{
						ItemSelectionImage,
						DocumentIndex,
						LastSaved,
						DocumentSize,
						DocumentName,
						ItemStatusImage
					}
				};
				// The colour comes from DocumentType through StringToColorConverter and replaces
				// the RoyalBlue set above once the row is bound.
				rowPanel.SetBinding(VisualElement.BackgroundColorProperty, new Binding("DocumentType", BindingMode.TwoWay, new Converters.StringToColorConverter()));

				this.View = rowPanel;

				// On Return, a blank name is rolled back and reported. Otherwise the new name is
				// passed to TextDoc with the row's stored item.
				DocumentName.Completed += (object sender, System.EventArgs e) =>
				{
					Device.BeginInvokeOnMainThread(async () =>
					{
						//Updating binded object: MyItem => DocSaveListViewPage: List<TextDocItem> ListItems
						var boundViewModel = (sender as BorderlessEntry)?.BindingContext as ListViewModel;
						if (boundViewModel == null) return;

						// Three levels up assumes the cell sits in the ListView, inside the Grid
						// that is the page's Content. If that nesting changes, rootPage becomes
						// null.
						var rootPage = this.Parent?.Parent?.Parent as DocSaveListViewPage;
						var newName = boundViewModel.DocumentName;

						if (string.IsNullOrWhiteSpace(newName))
						{
							// The stored item still holds the previous name, so copying it back
							// undoes the blank entry in the row.
							boundViewModel.DocumentName = boundViewModel.MyItem.DocumentName;
							await rootPage.DisplayAlert(App.Name, AppStrings.DocNameCantBeBlank, AppStrings.OK);

							return;
						}

						await TextDoc.Current.UpdateList(boundViewModel.MyItem, newName);
					});
				};
			}
		}
	}
}
