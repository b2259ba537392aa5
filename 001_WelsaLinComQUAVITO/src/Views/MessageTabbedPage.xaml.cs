			using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using WelsaLin.Com.QUAVITO.Data;
using WelsaLin.Com.QUAVITO.Extensions;
using WelsaLin.Com.QUAVITO.Models;
using WelsaLin.Com.QUAVITO.Utilities;
using WelsaLin.Com.QUAVITO.CloudData;
using WelsaLin.Com.QUAVITO.Settings;

namespace WelsaLin.Com.QUAVITO.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MessageTabbedPage : TabbedPage
	{
		ToolbarItem adminToolBarItem;

		/// <summary>
		/// Row shape bound by the message list template; LinkerString is the text placed between
		/// the bold sender and the message text. Message is the stored message the row shows.
		/// </summary>
		public class ServerMessageObject
		{
			public Message Message { get; set; }
			public string MessageTime { get; set; }
			public string MessageOriginator { get; set; }
			public string LinkerString { get; set; }
			public string MessageText { get; set; }
		}

		public MessageTabbedPage()
		{
			InitializeComponent();
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			if (AppSettings.IsAdminModeEnabled)
			{
				// The home button declared in XAML is always item 0, so a count of 1 means the
				// admin button is not yet added; this check keeps repeated appearances from adding
				// a second one.
				if(ToolbarItems.Count == 1)
				{
					adminToolBarItem = new ToolbarItem
					{
						Text = "admin",
						Priority = 1,
						Order = ToolbarItemOrder.Primary,
						Icon = Device.RuntimePlatform == Device.UWP ? "Assets/Icons/admin.png" : "admin"
					};

					adminToolBarItem.Clicked += ToolbarAdmin_Clicked;

					this.ToolbarItems.Add(adminToolBarItem);
				}
			}
			else
			{
				// A count of 2 means the admin button was added earlier; index 1 is that button,
				// since home sits at index 0.
				if (ToolbarItems.Count == 2)
				{
					this.ToolbarItems.RemoveAt(1);

					if(adminToolBarItem != null)
					{
						adminToolBarItem.Clicked -= ToolbarAdmin_Clicked;
					}
					adminToolBarItem = null;
				}
			}

			App.CurrentPageName = "MessageTabbedPage";
			await GetMessages();
			await GetServerMessages();
		}

		private void TabbedPage_Appearing(object sender, EventArgs e)
		{
			
		}

		/// <summary>
		/// A message kept on this device is deleted there; a server message is deleted on the
		/// server when it is addressed to this user or in admin mode, otherwise it only leaves
		/// the list.
		/// </summary>
		private async void ContextMenu_Clicked(object sender, EventArgs e)
		{
			if (!((sender as MenuItem)?.CommandParameter is ServerMessageObject row))
				return;

			if (row.Message.DbId > 0)
				await MessageDatabase.Instance.DeleteItemAsync(row.Message);
			else if (row.Message.MessageCategory != "D41D8CD98F00B204E9800998ECF8427E" || AppSettings.IsAdminModeEnabled)
				await CloudLexiconManager.DefaultManager.DeleteMessageAsync(row.Message);

			(MessagesList.ItemsSource as ObservableCollection<ServerMessageObject>)?.Remove(row);
		}

		/// <summary>
		/// Reads only the local database. SubmittedAt must hold a value for every stored message,
		/// or Value throws. An empty result shows the "no messages" status.
		/// </summary>
		private async Task GetMessages(bool showActivityIndicator = true)
		{
			MessagesList.IsVisible = false;

			List<Message> messages = await MessageDatabase.Instance.GetAllItemsAsync();
			var msgList = new List<ServerMessageObject>();
			for (int i = 0; i < messages.Count; i++)
			{
				msgList.Add(new ServerMessageObject
				{
					Message = messages[i],
					MessageTime = messages[i].SubmittedAt.Value.ToLocalTime().ToString("MM-dd HH:mm:ss"),
					MessageOriginator = messages[i].MessageOriginator,
					LinkerString = " ",
					MessageText = messages[i].MessageText,
				});
			}

			// The two one-second delays mean the list appears at least two seconds after the page
			// does.
			await Task.Delay(1000);

			MessagesList.ItemsSource = new ObservableCollection<ServerMessageObject>(msgList);
			if (msgList.Count == 0)
			{
				StatusLabel.Text = "There are no messages.";
				StatusLabel.IsVisible = true;
			}
			else
			{
				StatusLabel.IsVisible = false;
			}

			await Task.Delay(1000);
			MessagesList.IsVisible = true;
		}

		/// <summary>
		/// Adds the server messages for everyone and those addressed to this user to the rows
		/// already listed.
		/// </summary>
		private async Task GetServerMessages(bool showActivityIndicator = true)
		{
			MessagesList.IsVisible = false;

			using (new ActivityIndicatorScope(BusyIndicator, showActivityIndicator))
			{
				if (showActivityIndicator)
				{
					StatusLabel.IsVisible = true;
					StatusLabel.Text = "Please wait while checking for messages ...";
				}
				
				List<Message> messages = await CloudLexiconManager.DefaultManager.GetMessagesAsync(AppSettings.UserIdEmail.ToLower().MD5Hash(), false);

				var msgList = new List<ServerMessageObject>(MessagesList.ItemsSource as IEnumerable<ServerMessageObject>);
				for (int i = 0; i < messages.Count; i++)
				{
					msgList.Add(new ServerMessageObject
					{
						Message = messages[i],
						MessageTime = messages[i].SubmittedAt.Value.ToLocalTime().ToString("MM-dd HH:mm:ss"),
						MessageOriginator = messages[i].MessageOriginator,
						LinkerString = " ",
						MessageText = messages[i].MessageText,
					});
				}

				await Task.Delay(1000);

				if (msgList.Count == 0)
					StatusLabel.Text = "There are no messages.";
				else
				{
					MessagesList.ItemsSource = new ObservableCollection<ServerMessageObject>(msgList);
					StatusLabel.IsVisible = false;
				}
			}

			await Task.Delay(1000);
			MessagesList.IsVisible = true;
		}


		private async void ToolbarHome_Clicked(object sender, EventArgs e)
		{
			await this.Navigation.PopAsync();
		}

		private async void ToolbarAdmin_Clicked(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new AdminTabbedPage());
		}
	}
}
