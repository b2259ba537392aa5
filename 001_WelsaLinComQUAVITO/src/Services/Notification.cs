/*
 * Handles push notifications in both directions. OnReceived reads the payload's
 * semicolon-separated params, whose first part is a request code, to decide whether to show and
 * log an incoming message. Send posts a template notification to the cloud "Notification" API.
 * SendAndLog composes a submission notice, sends it through Send and records it in the message
 * database. Outgoing params take the form "code;emailHash;platform", the same layout OnReceived
 * parses, so a device can recognise notices that carry its own user's hash.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Essentials;

using Newtonsoft.Json.Linq;

using WelsaLin.Com.QUAVITO.Contract;
using WelsaLin.Com.QUAVITO.Extensions;
using WelsaLin.Com.QUAVITO.Models;
using System.Collections.Generic;
using System.Globalization;
using WelsaLin.Com.QUAVITO.CloudData;

namespace WelsaLin.Com.QUAVITO.Services
{
    public static class Notification
    {
        public static async Task OnReceived(Dictionary<string, string> payload)
        {
            // A payload without "message", or with blank params, is ignored entirely.
            string parms = payload.ContainsKey("params") ? payload["params"].Trim() : string.Empty;
            if (payload.ContainsKey("message") && !string.IsNullOrEmpty(parms))
            {
                string[] paramParts = parms.Split(';');
                int reqCode = 0;
                // The code is read only when params has at least two parts, so a lone "5" leaves
                // reqCode at 0; a non-numeric code also leaves 0.
                if (paramParts.Length > 1)
                {
                    int.TryParse(paramParts[0], out reqCode);
                }

                bool allowMessage = false;
                string emailHash = string.Empty;
                // In admin mode or under an attached debugger, request code 3 is shown whatever
                // its other parts hold.
                if (Settings.AppSettings.IsAdminModeEnabled || Debugger.IsAttached)
                {
                    if (reqCode == 3)
                    {
                        allowMessage = true;
                    }
                }
                if (allowMessage == false)
                {
                    if (reqCode == (int)(RequestCode.Test))
                    {
                        allowMessage = true;
                    }
                    else if (reqCode == (int)(RequestCode.Notifications))
                    {
                        // Shown when the sender's hash differs from this user's or the platform
                        // differs, so a notice this user sent from this same platform is not shown
                        // back to them. A missing or malformed hash part suppresses it.
                        emailHash = Settings.AppSettings.UserIdEmail.ToLower().MD5Hash();
                        if (paramParts.Length > 2 && Regex.IsMatch(paramParts[1], @"^[A-F0-9]{32}$"))
                        {
                            if (paramParts[1] != emailHash || paramParts[2] != Device.RuntimePlatform)
                            {
                                allowMessage = true;
                            }
                        }
                    }
                    else if (reqCode == (int)(RequestCode.SelfTestLog))
                    {
                        // Self-test logs work the other way round: they are shown only when the
                        // hash matches this user's own.
                        emailHash = Settings.AppSettings.UserIdEmail.ToLower().MD5Hash();
                        if (paramParts.Length > 2 && Regex.IsMatch(paramParts[1], @"^[A-F0-9]{32}$"))
                        {
                            if (paramParts[1] == emailHash)
                            {
                                allowMessage = true;
                            }
                        }
                    }
                    else if (reqCode == (int)(RequestCode.GetMemberId))
                    {
                        // Needs a nickname longer than three characters, whose lowercased MD5 hash
                        // must equal the second part.
                        if (Settings.AppSettings.NickName.Length > 3)
                        {
                            emailHash = Settings.AppSettings.NickName.ToLower().MD5Hash();
                            if (paramParts.Length > 1 && Regex.IsMatch(paramParts[1], @"^[A-F0-9]{32}$"))
                            {
                                if (paramParts[1] == emailHash)
                                {
                                    allowMessage = true;
                                }
                            }
                        }
                    }
                }

                if (allowMessage)
                {
                    // Falls back to a fixed title when the payload has no title or an empty one.
                    string title = payload.ContainsKey("title") ? payload["title"] : string.Empty;
                    if (string.IsNullOrEmpty(title))
                    {
                        title = "A Worldwide Collaborative Project";
                    }
                    DependencyService.Get<ILocalNotification>().Show(title, payload["message"]);

                    // Logs the raw, untrimmed params with the title and message as a received
                    // entry.
                    await Data.MessageDatabase.Instance.LogMessage(title, payload["message"], payload["params"], MessageType.RxPNS);
                }
            }
        }

        /// <summary>
        /// Wraps the title, message and params in a JTokenMessage aimed at the "Lexicon" tag with
        /// the Notifications request code, and posts it as JSON. True means the call returned and
        /// its reply converted; any exception gives false.
        /// </summary>
        public async static Task<bool> Send(string tokenTitle, string tokenMessage, string tokenParams, bool isTest = false)
        {
            JTokenMessage tokenMsg = new JTokenMessage
            {
                AppName = AppInfo.Name,
                RequestCode = RequestCode.Notifications,
                NotificationFormat = "template",
                TargetTags = new string[] { "Lexicon" },
                TokenTitle = tokenTitle,
                TokenMessage = tokenMessage,
                TokenParams = tokenParams
            };

            var templateParams = (JObject)(JToken.FromObject(tokenMsg));

            try
            {
                (await CloudLexiconManager.DefaultManager.CurrentClient.InvokeApiAsync(
                    "Notification",
                    templateParams,
                    HttpMethod.Post,
                    new Dictionary<string, string>()
                    {
                        { "key", "value" },
                    })).ToObject<JTokenMessage>();
                return true;
            }
            catch (Exception)
            {

            }

            return false;
        }

        public async static Task SendAndLog(List<PropItem> sendItems)
        {
            // "Use Full Name instead" names the sender by the full name when one is set.
            string userName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(Settings.AppSettings.UseFullNameInsteadOfNickname && !Settings.AppSettings.FullName.IsBlank() ? Settings.AppSettings.FullName : Settings.AppSettings.NickName);
            string title = $"Test message";
            string message = $"Test message";

            string emailHash = Settings.AppSettings.UserIdEmail.ToLower().MD5Hash();
            // Only "N", the stored default, sends a push. Any other value skips the send and keeps
            // the "Test message" text for the log.
            if (Settings.AppSettings.TestNormalSubmitOption == "N")
            {
                // The first item's type decides the text for the whole list, so the list must not
                // be empty. Example: two items of type "x" from nickname "blue fox" give "x
                // submission" and "Blue Fox submitted 2 item(s)."
                title = $"{sendItems[0].ProposalType} submission";
                message = $"{userName} submitted {sendItems.Count} item(s).";
                switch (sendItems[0].ProposalType)
                {
                    case "comment":
                        title = $"User comment";
                        message = $"{userName} commented on Oromo Lexicon submission.";
                        break;
                }

                // The push goes out with an empty title; the composed title is used only in the
                // local log entry below.
                await Notification.Send(string.Empty, message, $"{(int)(RequestCode.Notifications)};{emailHash};{Device.RuntimePlatform}");
            }

            // Messages are logged as one sent summary plus one entry per item, holding the item's
            // entry and proposed text. Other types get a single sent entry.
            if (sendItems[0].ProposalType == "message")
            {
                await Data.MessageDatabase.Instance.LogMessage($"User message", $"{userName} posted {sendItems.Count} message(s) on Oromo Lexicon.", $"{(int)(RequestCode.Notifications)};{emailHash};{Device.RuntimePlatform}", MessageType.TxPNS);
                foreach (PropItem item in sendItems)
                {
                    await Data.MessageDatabase.Instance.LogMessage(item.ProposalEntry, item.ProposedSolution, $"{(int)(RequestCode.Notifications)};{emailHash};{Device.RuntimePlatform}", MessageType.QuavitoMsg);
                }
            }
            else
            {
                await Data.MessageDatabase.Instance.LogMessage(title, message, $"{(int)(RequestCode.Notifications)};{emailHash};{Device.RuntimePlatform}", MessageType.TxPNS);
            }
        }
    }
}
