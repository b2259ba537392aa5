namespace WelsaLin.Com.QUAVITO.Constants
{
    /// <summary>
    /// Service endpoints and fixed names. The mobile service and the notification hub are the ones on
    /// this machine (stubs/MobileServices, stubs/Android); no real keys are kept here.
    /// </summary>
    public static class CONSTANT
    {
        /// <summary>
        /// Base URL of the mobile service backend (tables PropItem, Member, Message and the
        /// "Notification" API).
        /// </summary>
        public const string ApplicationURL = "http://localhost:5280";

        public const string NotificationHubName = "LexiconNotificationHub";

        /// <summary>
        /// Listen-only access to the notification hub, which is all a device needs to register.
        /// </summary>
        public const string ListenSharedConnectionString = "Endpoint=sb://localhost/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=local";

        /// <summary>
        /// MessagingCenter message name for push registration news (e.g. "PnsFail").
        /// </summary>
        public const string MessagingCenterNotificationKey = "PushNotificationRegistration";
    }
}
