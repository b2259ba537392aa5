/*
 * Exposes the app's persisted settings as static properties. Each property reads and writes
 * Xamarin.Essentials Preferences under a key equal to its own name taken with nameof, and returns
 * a default while nothing is stored. Renaming a property therefore changes its key and orphans the
 * saved value, so names such as PushNotyificationUniqueId must be kept as spelt. Scalar values map
 * straight onto Preferences types. SubscribedTags, FavoriteEntries and TentativeEntries are stored
 * as JSON text, and the two dictionaries are written by merging into what is stored rather than
 * replacing it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Xamarin.Essentials;

using Newtonsoft.Json;

namespace WelsaLin.Com.QUAVITO.Settings
{
    public static class AppSettings
    {
        /// <summary>
        /// Starts at 0 on a fresh install. The setter stores whatever count the caller passes, so
        /// incrementing is the caller's job.
        /// </summary>
        public static int AppRunTimesCount
        {
            get => Preferences.Get(nameof(AppSettings.AppRunTimesCount), 0);
            set => Preferences.Set(nameof(AppSettings.AppRunTimesCount), value);
        }

        /// <summary>
        /// DateTime.MinValue marks a date never recorded; the same marker applies to
        /// StartUpDateTime, LastErrorReportEvent and LastNickNameConsolidateAttemped.
        /// </summary>
        public static DateTime DateTimeAppInstalled
        {
            get => Preferences.Get(nameof(AppSettings.DateTimeAppInstalled), DateTime.MinValue);
            set => Preferences.Set(nameof(AppSettings.DateTimeAppInstalled), value);
        }

        public static DateTime StartUpDateTime
        {
            get => Preferences.Get(nameof(AppSettings.StartUpDateTime), DateTime.MinValue);
            set => Preferences.Set(nameof(AppSettings.StartUpDateTime), value);
        }

        /// <summary>
        /// Read by Notification.OnReceived: when true, incoming request code 3 is shown regardless
        /// of sender.
        /// </summary>
        public static bool IsAdminModeEnabled
        {
            get => Preferences.Get(nameof(AppSettings.IsAdminModeEnabled), false);
            set => Preferences.Set(nameof(AppSettings.IsAdminModeEnabled), value);
        }

        /// <summary>
        /// Whether the account is an administrator; the home page switches admin mode to it.
        /// </summary>
        public static bool IsAdmin
        {
            get => Preferences.Get(nameof(AppSettings.IsAdmin), false);
            set => Preferences.Set(nameof(AppSettings.IsAdmin), value);
        }

        public static bool IsDemoDataAdded
        {
            get => Preferences.Get(nameof(AppSettings.IsDemoDataAdded), false);
            set => Preferences.Set(nameof(AppSettings.IsDemoDataAdded), value);
        }

        /// <summary>
        /// Empty text, not null, when nothing has been recorded.
        /// </summary>
        public static string LastUnhandledExceptionInfo
        {
            get => Preferences.Get(nameof(AppSettings.LastUnhandledExceptionInfo), string.Empty);
            set => Preferences.Set(nameof(AppSettings.LastUnhandledExceptionInfo), value);
        }

        public static DateTime LastErrorReportEvent
        {
            get => Preferences.Get(nameof(AppSettings.LastErrorReportEvent), DateTime.MinValue);
            set => Preferences.Set(nameof(AppSettings.LastErrorReportEvent), value);
        }

        /// <summary>
        /// Counts from 0 and, like AppRunTimesCount, changes only when a caller writes the new
        /// total.
        /// </summary>
        public static int UnhandledExceptionCount
        {
            get => Preferences.Get(nameof(AppSettings.UnhandledExceptionCount), 0);
            set => Preferences.Set(nameof(AppSettings.UnhandledExceptionCount), value);
        }

        /// <summary>
        /// This and PushNotificationRegId default to empty text, so callers should test for empty
        /// rather than null.
        /// </summary>
        public static string AppClientId
        {
            get => Preferences.Get(nameof(AppSettings.AppClientId), string.Empty);
            set => Preferences.Set(nameof(AppSettings.AppClientId), value);
        }

        public static string PushNotificationRegId
        {
            get => Preferences.Get(nameof(AppSettings.PushNotificationRegId), string.Empty);
            set => Preferences.Set(nameof(AppSettings.PushNotificationRegId), value);
        }

        /// <summary>
        /// Defaults to 1, not 0.
        /// </summary>
        public static int PushNotyificationUniqueId
        {
            get => Preferences.Get(nameof(AppSettings.PushNotyificationUniqueId), 1);
            set => Preferences.Set(nameof(AppSettings.PushNotyificationUniqueId), value);
        }
        
        /// <summary>
        /// Off by default, while IsAndroidPushNotification below defaults to on.
        /// </summary>
        public static bool IsPushNotificationEnabled
        {
            get => Preferences.Get(nameof(AppSettings.IsPushNotificationEnabled), false);
            set => Preferences.Set(nameof(AppSettings.IsPushNotificationEnabled), value);
        }

        /// <summary>
        /// The only flag here whose default is true.
        /// </summary>
        public static bool IsAndroidPushNotification
        {
            get => Preferences.Get(nameof(AppSettings.IsAndroidPushNotification), true);
            set => Preferences.Set(nameof(AppSettings.IsAndroidPushNotification), value);
        }

        /// <summary>
        /// Held as a JSON array of strings. With nothing stored, the getter parses the default
        /// ["Lexicon"], the same tag Notification.Send targets.
        /// </summary>
        public static HashSet<string> SubscribedTags
        {
            get
            {
                HashSet<string> hashSetValue = null;
                try
                {
                    string strValue = Preferences.Get(nameof(AppSettings.SubscribedTags), "[\"Lexicon\"]");
                    // A stored null comes back as null, and a stored empty string as an empty set.
                    // Text that fails to parse breaks into an attached debugger and also yields
                    // null, so callers must handle null.
                    if (strValue == null)
                    {
                        return null;
                    }
                    else if (string.IsNullOrEmpty(strValue))
                    {
                        return new HashSet<string>();
                    }

                    hashSetValue = JsonConvert.DeserializeObject<HashSet<string>>(strValue);
                }
                catch (Exception ex)
                {
                    string exMsg = ex.Message;
                    Debugger.Break();
                }

                return hashSetValue;
            }
            set
            {
                // Replaces the whole stored set, unlike the merging dictionary setters below.
                // Assigning null stores a null string.
                if (value != null)
                {
                    try
                    {
                        string strValue = JsonConvert.SerializeObject(value);
                        Preferences.Set(nameof(AppSettings.SubscribedTags), strValue);
                    }
                    catch (Exception ex)
                    {
                        string exMsg = ex.Message;
                        Debugger.Break();
                    }
                }
                else
                {
                    Preferences.Set(nameof(AppSettings.SubscribedTags), (string)null);
                }
            }
        }

        /// <summary>
        /// This and the following tip flags all default to false and stay false until a caller sets
        /// them.
        /// </summary>
        public static bool IsLandingPageGreetingShown
        {
            get => Preferences.Get(nameof(AppSettings.IsLandingPageGreetingShown), false);
            set => Preferences.Set(nameof(AppSettings.IsLandingPageGreetingShown), value);
        }

        public static bool IsOroNotesTipMessageShown
        {
            get => Preferences.Get(nameof(AppSettings.IsOroNotesTipMessageShown), false);
            set => Preferences.Set(nameof(AppSettings.IsOroNotesTipMessageShown), value);
        }

        public static bool IsEnableNetworkTipMessageShown
        {
            get => Preferences.Get(nameof(AppSettings.IsEnableNetworkTipMessageShown), false);
            set => Preferences.Set(nameof(AppSettings.IsEnableNetworkTipMessageShown), value);
        }

        public static bool IsVoteWithLikeTipMessageShown
        {
            get => Preferences.Get(nameof(AppSettings.IsVoteWithLikeTipMessageShown), false);
            set => Preferences.Set(nameof(AppSettings.IsVoteWithLikeTipMessageShown), value);
        }

        public static bool IsShareAppNewsTipMessageShown
        {
            get => Preferences.Get(nameof(AppSettings.IsShareAppNewsTipMessageShown), false);
            set => Preferences.Set(nameof(AppSettings.IsShareAppNewsTipMessageShown), value);
        }

        public static bool IsTapHoldForSortingTipMessageShown
        {
            get => Preferences.Get(nameof(AppSettings.IsTapHoldForSortingTipMessageShown), false);
            set => Preferences.Set(nameof(AppSettings.IsTapHoldForSortingTipMessageShown), value);
        }

        public static bool IsAccountLoginTipMessageShown
        {
            get => Preferences.Get(nameof(AppSettings.IsAccountLoginTipMessageShown), false);
            set => Preferences.Set(nameof(AppSettings.IsAccountLoginTipMessageShown), value);
        }

        /// <summary>
        /// Used by Notification as the sender name. Lowercased and hashed, it also admits
        /// GetMemberId requests, which need more than three characters.
        /// </summary>
        public static string NickName
        {
            get => Preferences.Get(nameof(AppSettings.NickName), string.Empty);
            set => Preferences.Set(nameof(AppSettings.NickName), value);
        }

        /// <summary>
        /// Pairs with NickNameConsolidateAttemptCount, which starts at 0. Both are only stored
        /// values that callers update themselves.
        /// </summary>
        public static DateTime LastNickNameConsolidateAttemped
        {
            get => Preferences.Get(nameof(AppSettings.LastNickNameConsolidateAttemped), DateTime.MinValue);
            set => Preferences.Set(nameof(AppSettings.LastNickNameConsolidateAttemped), value);
        }

        public static int NickNameConsolidateAttemptCount
        {
            get => Preferences.Get(nameof(AppSettings.NickNameConsolidateAttemptCount), 0);
            set => Preferences.Set(nameof(AppSettings.NickNameConsolidateAttemptCount), value);
        }
        
        /// <summary>
        /// Lowercased and MD5-hashed by Notification to tag outgoing notices and to recognise this
        /// user's own.
        /// </summary>
        public static string UserIdEmail
        {
            get => Preferences.Get(nameof(AppSettings.UserIdEmail), string.Empty);
            set => Preferences.Set(nameof(AppSettings.UserIdEmail), value);
        }

        /// <summary>
        /// Integer value that defaults to 0; this class gives no meaning to its contents.
        /// </summary>
        public static int UserAccessFlags
        {
            get => Preferences.Get(nameof(AppSettings.UserAccessFlags), 0);
            set => Preferences.Set(nameof(AppSettings.UserAccessFlags), value);
        }

        /// <summary>
        /// This and EmailAddressAlternate are stored separately from UserIdEmail, which is the
        /// address Notification hashes.
        /// </summary>
        public static string EmailAddress
        {
            get => Preferences.Get(nameof(AppSettings.EmailAddress), string.Empty);
            set => Preferences.Set(nameof(AppSettings.EmailAddress), value);
        }

        public static string EmailAddressAlternate
        {
            get => Preferences.Get(nameof(AppSettings.EmailAddressAlternate), string.Empty);
            set => Preferences.Set(nameof(AppSettings.EmailAddressAlternate), value);
        }

        /// <summary>
        /// Empty by default. SendAndLog title-cases it when it is used as the sender name.
        /// </summary>
        public static string FullName
        {
            get => Preferences.Get(nameof(AppSettings.FullName), string.Empty);
            set => Preferences.Set(nameof(AppSettings.FullName), value);
        }

        public static string ValidationCode
        {
            get => Preferences.Get(nameof(AppSettings.ValidationCode), string.Empty);
            set => Preferences.Set(nameof(AppSettings.ValidationCode), value);
        }

        /// <summary>
        /// Defaults to false, so the check stays off until enabled.
        /// </summary>
        public static bool IsStartupStatusCheckEnabled
        {
            get => Preferences.Get(nameof(AppSettings.IsStartupStatusCheckEnabled), false);
            set => Preferences.Set(nameof(AppSettings.IsStartupStatusCheckEnabled), value);
        }

        /// <summary>
        /// 0 means the local data is refreshed every time the home page appears.
        /// </summary>
        public static int AutoSyncFrequency
        {
            get => Preferences.Get(nameof(AppSettings.AutoSyncFrequency), 0);
            set => Preferences.Set(nameof(AppSettings.AutoSyncFrequency), value);
        }

        public static bool IsNetworkEnabledSetting
        {
            get => Preferences.Get(nameof(AppSettings.IsNetworkEnabledSetting), false);
            set => Preferences.Set(nameof(AppSettings.IsNetworkEnabledSetting), value);
        }

        /// <summary>
        /// Read by Notification.SendAndLog, and it takes effect only when FullName is not blank;
        /// otherwise the nickname is used.
        /// </summary>
        public static bool UseFullNameInsteadOfNickname
        {
            get => Preferences.Get(nameof(AppSettings.UseFullNameInsteadOfNickname), false);
            set => Preferences.Set(nameof(AppSettings.UseFullNameInsteadOfNickname), value);
        }

        /// <summary>
        /// Defaults to -1 rather than 0, so a stored choice of the first index can be told apart
        /// from no choice at all.
        /// </summary>
        public static int AppColorSchemeIndex
        {
            get => Preferences.Get(nameof(AppSettings.AppColorSchemeIndex), -1);
            set => Preferences.Set(nameof(AppSettings.AppColorSchemeIndex), value);
        }

        public static bool IsCheckUpdateEnabled
        {
            get => Preferences.Get(nameof(AppSettings.IsCheckUpdateEnabled), false);
            set => Preferences.Set(nameof(AppSettings.IsCheckUpdateEnabled), value);
        }

        public static string SelectedUserOption1
        {
            get => Preferences.Get(nameof(AppSettings.SelectedUserOption1), string.Empty);
            set => Preferences.Set(nameof(AppSettings.SelectedUserOption1), value);
        }

        /// <summary>
        /// Defaults to "N". Notification.SendAndLog sends a push only when the value is exactly "N"
        /// (case-sensitive); any other text makes it log test text instead.
        /// </summary>
        public static string TestNormalSubmitOption
        {
            get => Preferences.Get(nameof(AppSettings.TestNormalSubmitOption), "N");
            set => Preferences.Set(nameof(AppSettings.TestNormalSubmitOption), value);
        }

        /// <summary>
        /// Each read returns a new dictionary parsed from the stored JSON, so changing the returned
        /// object saves nothing; write changes back through the setter. Nothing stored gives an
        /// empty dictionary, while text that fails to parse gives null.
        /// </summary>
        public static Dictionary<string, string> FavoriteEntries
        {
            get
            {
                Dictionary<string, string> dataValue = null;
                try
                {
                    string strValue = Preferences.Get(nameof(AppSettings.FavoriteEntries), string.Empty);
                    if (string.IsNullOrEmpty(strValue))
                    {
                        return new Dictionary<string, string>();
                    }

                    dataValue = JsonConvert.DeserializeObject<Dictionary<string, string>>(strValue);
                }
                catch (Exception ex)
                {
                    string exMsg = ex.Message;
                    Debugger.Break();
                }

                return dataValue;
            }
            // Merges rather than replaces: a value of "-" deletes that key, any other value adds
            // or overwrites it, and keys not mentioned are kept. Example: stored {a:1, b:2} with
            // {b:"-", c:3} assigned becomes {a:1, c:3}. Assigning null changes nothing.
            set
            {
                if (value != null)
                {
                    try
                    {
                        string strValue = Preferences.Get(nameof(AppSettings.FavoriteEntries), string.Empty);
                        Dictionary<string, string> itemDict = null;
                        if (!string.IsNullOrEmpty(strValue))
                        {
                            itemDict = JsonConvert.DeserializeObject<Dictionary<string, string>>(strValue);
                        }

                        // Stored JSON "null" also starts from an empty dictionary. An exception
                        // anywhere in the block aborts the write, leaving the stored text
                        // untouched.
                        if (itemDict == null)
                        {
                            itemDict = new Dictionary<string, string>();
                        }

                        foreach (string key in value.Keys)
                        {
                            if (value[key] == "-")
                            {
                                if (itemDict.ContainsKey(key))
                                {
                                    itemDict.Remove(key);
                                }
                            }
                            else
                            {
                                itemDict[key] = value[key];
                            }
                        }
                        strValue = JsonConvert.SerializeObject(itemDict);
                        Preferences.Set(nameof(AppSettings.FavoriteEntries), strValue);
                    }
                    catch (Exception ex)
                    {
                        string exMsg = ex.Message;
                        Debugger.Break();
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same JSON storage and merge rules as FavoriteEntries under its own key. To drop
        /// an entry, assign it "-"; to clear everything, assign "-" to every stored key.
        /// </summary>
        public static Dictionary<string, string> TentativeEntries
        {
            get
            {
                Dictionary<string, string> dataValue = null;
                try
                {
                    string strValue = Preferences.Get(nameof(AppSettings.TentativeEntries), string.Empty);
                    if (string.IsNullOrEmpty(strValue))
                    {
                        return new Dictionary<string, string>();
                    }

                    dataValue = JsonConvert.DeserializeObject<Dictionary<string, string>>(strValue);
                }
                catch (Exception ex)
                {
                    string exMsg = ex.Message;
                    Debugger.Break();
                }

                return dataValue;
            }
            set
            {
                if (value != null)
                {
                    try
                    {
                        string strValue = Preferences.Get(nameof(AppSettings.TentativeEntries), string.Empty);
                        Dictionary<string, string> itemDict = null;
                        if (!string.IsNullOrEmpty(strValue))
                        {
                            itemDict = JsonConvert.DeserializeObject<Dictionary<string, string>>(strValue);
                        }

                        if (itemDict == null)
                        {
                            itemDict = new Dictionary<string, string>();
                        }

                        // Example: stored {x:"p"} with {x:"q", y:"-"} assigned becomes {x:"q"};
                        // removing a key that is absent is ignored.
                        foreach (string key in value.Keys)
                        {
                            if (value[key] == "-")
                            {
                                if (itemDict.ContainsKey(key))
                                {
                                    itemDict.Remove(key);
                                }
                            }
                            else
                            {
                                itemDict[key] = value[key];
                            }
                        }
                        // The merged dictionary is serialized and written in a single Set after
                        // every assigned key has been applied.
                        strValue = JsonConvert.SerializeObject(itemDict);
                        Preferences.Set(nameof(AppSettings.TentativeEntries), strValue);
                    }
                    catch (Exception ex)
                    {
                        string exMsg = ex.Message;
                        Debugger.Break();
                    }
                }
            }
        }
    }
}
