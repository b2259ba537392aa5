/*
 * Contract for local notifications: show a titled message or a toast, check notification access
 * asynchronously, and subscribe.
 */
using System.Threading.Tasks;

namespace WelsaLin.Com.QUAVITO.Contract
{
    public interface ILocalNotification
    {
        void Show(string title, string message);
        void ShowToast(string message, string title = "", bool isLongDuration = false);
        Task<bool> UserGrantedPushNotificationAccess();
        Task SubscribeNotifications();
    }
}
