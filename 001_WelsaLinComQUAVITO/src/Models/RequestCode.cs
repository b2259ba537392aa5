using System.ComponentModel;

namespace WelsaLin.Com.QUAVITO.Models
{
    public enum RequestCode
    {
        /// <summary>
        /// Implicit values are Unknown 0, AppSettings 1 and Notifications 2.
        /// </summary>
        [Description("Unknown")]
        Unknown,

        [Description("Get app settings from QUAVITO-server")]
        AppSettings,

        [Description("Get notifications from QUAVITO-server")]
        Notifications,

        /// <summary>
        /// Explicitly 9, leaving 3 to 8 unused.
        /// </summary>
        [Description("Forgot password")]
        ForgotPassword = 9,

        /// <summary>
        /// Implicitly 10, 11 and 12, after ForgotPassword; code 3 stays the admin-only code that
        /// Notification.OnReceived checks first.
        /// </summary>
        [Description("Test notification")]
        Test,

        [Description("Self-test log of this user")]
        SelfTestLog,

        [Description("Get member id by nickname")]
        GetMemberId,
    }
}
