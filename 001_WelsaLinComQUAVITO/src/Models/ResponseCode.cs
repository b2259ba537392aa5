/*
 * Response status codes: the failure codes count up implicitly from 0 to 3, while Success is
 * pinned to 10, leaving 4 to 9 unused.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace WelsaLin.Com.QUAVITO.Models
{
    public enum ResponseCode
    {
        [Description("Message Fail")]
        Fail,

        [Description("Message Bad request")]
        BadRequest,

        [Description("Blank Message")]
        BlankMessage,

        [Description("Null or Emply List")]
        NullOrEmplyList,

        [Description("Success response")]
        Success = 10,
    }
}
