/*
 * Declares an authentication contract: silent and interactive token requests returning JSON
 * objects, client-application creation, and asynchronous logout.
 */
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace WelsaLin.Com.QUAVITO.Contract
{
    public interface IAuthentication
    {
        // methods
        Task<JObject> GetAuthTokenSilent();
        Task<JObject> GetAuthTokenInteractive();
        void CreatePublicClientApplication();

        Task Logout();
    }
}
