/*
 * Four log kinds numbered 0 to 3, each with a Description attribute whose text equals its member
 * name.
 */
using System.ComponentModel;

namespace Allevik.FrameWorkCore.Log
{
    public enum AllevikLogType
    {
        [Description("log_local_file")]
        log_local_file = 0,

        [Description("log_info")]
        log_info = 1,

        [Description("log_business")]
        log_business = 2,

        [Description("log_request")]
        log_request = 3
    }
}
