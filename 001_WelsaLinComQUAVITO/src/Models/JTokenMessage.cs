/*
 * A plain data holder with no behaviour. It groups an app name, channel and registration identity,
 * target tags, a title, text and parameter payload, success and registration flags, request and
 * response codes with response info, and lists of registrations and strings.
 */
using System.Collections.Generic;

namespace WelsaLin.Com.QUAVITO.Models
{
  public class JTokenMessage
  {
    public string AppName { get; set; }
    public string ChannelUri { get; set; }
    public string NotificationFormat { get; set; }
    public string RegistrationId { get; set; }
    public string[] TargetTags { get; set; }
    public string WnsType { get; set; }
    public string ErrorMessage { get; set; }
    public string TokenTitle { get; set; }
    public string TokenMessage { get; set; }
    public string TokenParams { get; set; }
    public bool IsSuccess { get; set; }
    public bool IsRegistration { get; set; }
    public RequestCode RequestCode { get; set; }
    public ResponseCode ResponseCode { get; set; }
    public string ResponseInfo { get; set; }
    /// <summary>
    /// Each entry's ToString gives its RegistrationId, so the list displays as ids.
    /// </summary>
    public List<NotificationRegistration> RegistrationList { get; set; }
    public string ExcludeRegsDelete { get; set; }
    public List<string> ItemsList { get; set; }
  }
}
