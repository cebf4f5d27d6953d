using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.ExceptionEx
{
    /// <summary>
    /// 异常错误等级,宕机等级日志将被转发
    /// </summary>
    [DataContract]
    public enum ExceptionLevel
    {
        /// <summary>
        /// 业务错误
        /// </summary>
        [EnumMember]
        Business = 1,

        /// <summary>
        /// 宕机错误
        /// </summary>
        [EnumMember]
        UnHandel = 2
    }
}
