/*
 * Defines the framework's business exception, which carries the message and an optional string
 * code. Every constructor funnels into the three-argument one.
 */
using System;

namespace Allevik.FrameWorkCore.ExceptionEx
{
    /// <summary>
    /// 约定的业务异常
    /// </summary>
    [Serializable]
    public class BusinessException : Exception
    {
        public string MesssageCode
        {
            get;set;
        }

        public BusinessException(string message) : this(message, null, null)
        {
        }

        public BusinessException(string message, string messageCode) : this(message, messageCode, null)
        {
            this.MesssageCode = messageCode;
        }

        public BusinessException(string message, Exception innerException):  this(message, null, innerException)
        {
        }

        /// <summary>
        /// When message.IsNullOrEmpty() is true, a fixed Chinese fallback text is used as Message
        /// instead, so Message is never blank. The inner exception is passed through unchanged.
        /// </summary>
        public BusinessException(string message, string messageCode, Exception innerException): base(message.IsNullOrEmpty()? "业务异常, 请查看日志系统了解详情":message, innerException)
        {
            this.MesssageCode = messageCode;
        }
    }
}
