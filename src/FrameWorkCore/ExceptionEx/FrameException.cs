/*
 * Defines a framework exception that carries an integer code and logs itself as it is constructed.
 * It comes with ILogger extension methods that join a message, code and exception details into one
 * log line. With a logger, the constructor writes through LogFrameException; without one, it falls
 * back to LogEx.LogError. As a result, every instance is logged once at creation even if it is
 * never thrown. The warning and info helpers use the same comma-joined shape at their own log
 * levels.
 */
using Microsoft.Extensions.Logging;
using Allevik.FrameWorkCore.Log;
using System;

namespace Allevik.FrameWorkCore.ExceptionEx
{
    /// <summary>
    /// 后续 替换 业务异常  
    /// </summary>
    public class FrameException: Exception
    {
        public int MesssageCode
        {
            get; set;
        }

        public FrameException(ILogger logger, string message, Exception ex, int code)
            : base(message, ex)
        {
            MesssageCode = code;
            if(logger!=null)
            {
                logger.LogFrameException(message, ex, code);
            }
            if (logger == null)
            {
                LogEx.LogError(this);
            }
        }

        /// <summary>
        /// Accepts the ErrorCode enum, defaulting to ErrorCode.Default, and casts it to int for the
        /// main constructor.
        /// </summary>
        public FrameException(ILogger logger, string message, Exception ex = null, ErrorCode code = ErrorCode.Default)
            : this(logger, message, ex, (int)code)
        {
        }
    }

    public static class FrameLogExtensions
    {
        /// <summary>
        /// 框架异常
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        /// <param name="code"></param>
        public static void LogFrameException(this ILogger logger, string message, Exception ex, int code)
        {
            // Produces "错误:code,message,exMessage,exStack". string.Format renders null as empty,
            // so for example code 5, message "x" and no exception give "错误:5,x,,".
            string info = string.Format("错误:{0},{1},{2},{3}", code, message, ex == null ? null : ex.Message, ex == null ? null : ex.StackTrace);
            if (logger != null)
            {
                logger.LogError(ex,info);
            }
        }
        public static void LogFrameException(this ILogger logger, string message, Exception ex = null, ErrorCode  code = ErrorCode.Default)
        {
            // Joins the message with the exception's message and stack, then passes the result to
            // the int overload with the enum cast to int. A null logger makes the call a no-op.
            string info = message + "," + (ex == null ? null : ex.Message) + "," + (ex == null ? null : ex.StackTrace);
            if( logger!=null)
            {
                logger.LogFrameException(info, ex, (int)code);
            }
        }

        /// <summary>
        /// 框架警告
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        public static void LogFrameWarning(this ILogger logger, string message, Exception ex = null)
        {
            // Uses the same comma-joined shape with a 框架警告 prefix, logged at Warning level. The
            // exception object is also passed to the logger.
            string info = "框架警告:" + message + "," + (ex == null ? null : ex.Message) + "," + (ex == null ? null : ex.StackTrace);
            if (logger != null)
            {
                logger.LogWarning(ex, info);
            }
        }

        /// <summary>
        /// 框架信息
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        public static void LogFrameinfo(this ILogger logger, string message, Exception ex = null)
        {
            // Uses the same shape with a 框架信息 prefix, logged at Information level. A null logger
            // writes nothing.
            string info = "框架信息:" + message + "," + (ex == null ? null : ex.Message) + "," + (ex == null ? null : ex.StackTrace);
            if (logger != null)
            {
                logger.LogInformation(ex,info);
            }
        }
    }
}
