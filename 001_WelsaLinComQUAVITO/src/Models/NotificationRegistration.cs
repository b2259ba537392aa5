/*
 * Holds a notification registration: an ETag, an optional expiry, the registration id and format,
 * tags, push variables, channel and handle details, and WNS headers.
 */
using System;
using System.Collections.Generic; // IDictionary //

namespace WelsaLin.Com.QUAVITO.Models
{
  public class NotificationRegistration
  {
    public string ETag { get; set; }
    public DateTime? ExpirationTime { get; set; }

    public string RegistrationId { get; set; }

    public string NotificationFormat { get; set; }

    public ISet<string> Tags { get; set; }

    public IDictionary<string, string> PushVariables { get; set; }

    public string PnsHandle { get; set; }

    public Uri ChannelUri { get; set; }

    public string SecondaryTileName { get; set; }

    public string FcmRegistrationId { get; set; }            //Only for FCM!!

    public string TemplateName { get; set; }            //Only for templates !!

    public SortedDictionary<string, string> WnsHeaders { get; set; }

    /// <summary>
    /// Returns RegistrationId, so string formatting and list displays show the id, or null when it
    /// is unset.
    /// </summary>
    public override string ToString()
    {
      return RegistrationId;
    }
  }
}
