/*
 * Permission bit flags combined by OR; each permission owns one distinct bit, and Nothing (0)
 * means no permission.
 */
using System;

namespace WelsaLin.Com.QUAVITO.Settings
{
    [FlagsAttribute]
    public enum HasAccessFor
    {
        Nothing = 0,

        [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
        PostingPermission = 0x01,

        /// <summary>
        /// Declared before EditingPermission, yet holds the higher bit 0x04.
        /// </summary>
        [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
        MessagingPermission = 0x04,

        [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
        EditingPermission = 0x02,

        [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
        DeletingPermission = 0x08,
    }
}
