/*
 * Bit flags combinable by OR; Default 0 means no flag is set.
 */
using System;

namespace WelsaLin.Com.QUAVITO.Models
{
    [Flags]
    public enum DataIs
    {
        Default = 0,
        Demo = 0x01,
        Synced = 0x02,
        UwpEmail = 0x04,
        Message = 0x01000000,
    }
}
