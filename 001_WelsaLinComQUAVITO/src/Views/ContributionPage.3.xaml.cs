using WelsaLin.Com.QUAVITO.Services;
using WelsaLin.Com.QUAVITO.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelsaLin.Com.QUAVITO.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ContributionPage : TabbedPage
	{
		/// <summary>
		/// Pauses background audio on every sync request, even when sync is ignored because of
		/// "ALL_OFF".
		/// </summary>
		void OnSync(object sender, System.EventArgs e)
		{
			SimpleAudioPlayerService.APLS.Pause();
			var status = Preferences.Get("ALL_OFF", false);
			// When "ALL_OFF" was never set, the default false lets execution continue.
			if (status)
				return;
		}
	}
}
