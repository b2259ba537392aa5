/*
 * Implements the shared IAuthentication contract on Android with the Google client plugin. Both
 * login methods turn the plugin's result data into a JObject, or return null on failure, and
 * Logout signs out through the same manager.
 */
using System.Threading.Tasks;
using WelsaLin.Com.QUAVITO.Contract;
using Newtonsoft.Json.Linq;
using Plugin.GoogleClient;
using Plugin.GoogleClient.Shared;
using WelsaLin.Com.QUAVITO.Droid;
using WelsaLin.Com.QUAVITO.Settings;


[assembly: Xamarin.Forms.Dependency(typeof(DroidAuthentication))]
namespace WelsaLin.Com.QUAVITO.Droid
{
    public class DroidAuthentication : IAuthentication
    {
        public DroidAuthentication()
        {
            GoogleClientManager = CrossGoogleClient.Current;
        }

        public async Task<JObject> GetAuthTokenSilent()
        {
            try
            {
                return JToken.FromObject((await CrossGoogleClient.Current.SilentLoginAsync())?.Data) as JObject;
            }
            catch
            {
                // Every exception from the login or the conversion is swallowed, so callers must
                // treat null as not signed in.
                return null;
            }
        }

        public async Task<JObject> GetAuthTokenInteractive()
        {
            try
            {
                // Unlike the silent path, this goes through the GoogleClientManager property, so a
                // manager assigned after construction is used here.
                return JToken.FromObject((await GoogleClientManager.LoginAsync())?.Data) as JObject;
            }
            catch
            {
                return null;
            }
        }

        public void CreatePublicClientApplication()
        {
            
        }

        public IGoogleClientManager GoogleClientManager { get; set; }

        public async Task Logout()
        {
            GoogleClientManager.Logout();
        }
    }
}
