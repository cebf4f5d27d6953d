/*
 * A BusinessException whose code is always set to "401" after the base constructor runs, whatever
 * the message.
 */
namespace Allevik.FrameWorkCore.ExceptionEx
{
    /// <summary>
    /// 401编码
    /// </summary>
    public class NotLoginException : BusinessException
    {
        public NotLoginException(string message) : base(message)
        {
            this.MesssageCode = "401";
        }
    }
}
