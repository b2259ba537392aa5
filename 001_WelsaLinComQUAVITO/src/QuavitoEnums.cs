/*
 * Defines message and notification type codes. MessageType splits receive codes (0x01 to 0x0F)
 * from post codes (0x11 to 0x1F), so each post code is its receive counterpart plus 0x10, as in
 * RxText 0x01 and TxText 0x11.
 */
using System.ComponentModel;

namespace WelsaLin.Com.QUAVITO
{
    // default (MS) use without values: A = 0, B = 1, C = 2, D = 3

    public enum MessageType
    {
        /// <summary>
        /// Implicitly 0, the default value of an unset MessageType.
        /// </summary>
        [Description("What an application?")]
        UnKnown,

        #region 1 ~ 15 : App from Receive

        [Description("Received a text message.")]
        RxText = 0x01,

        [Description("Received a text message with push notification.")]
        RxPNS = 0x02,

        [Description("Received a short message service.")]
        RxSMS = 0x03,

        [Description("Received a test message.")]
        RxTest = 0x0F,

        #endregion

        #region 17 ~ 31 : Post to API

        [Description("Post a text message.")]
        TxText = 0x11,

        [Description("Post a text message with push notification.")]
        TxPNS = 0x12,

        [Description("Post a short message service.")]
        TxSMS = 0x13,

        [Description("Post a test message.")]
        TxTest = 0x1F,

        #endregion

        /// <summary>
        /// Lies outside both ranges and has no Description attribute.
        /// </summary>
        QuavitoMsg = 0x20,
    }

    public enum NotificationType
    {
        Unknown = 0,
        Broadcast = 1,
        BroadcastButSender = 2,
        Test = 3,
        MulticastByGroup = 4,
        MulticastByTag = 5,
        MulticastBySubscription = 6,
        UnicastByEmail = 10,
        /// <summary>
        /// Implicitly 11, following the explicit 10 above.
        /// </summary>
        UnicastByUsername,
    }
}
