/*
 * A BusinessException subtype that adds no state, so callers can catch it on its own while the
 * message and code pass through unchanged.
 */
namespace Allevik.FrameWorkCore.ExceptionEx
{
    /// <summary>
    /// 乐观锁异常
    /// </summary>
    public class EFConcurrencyException : BusinessException
    {
        public EFConcurrencyException(string message) : base(message)
        {
        }

        public EFConcurrencyException(string message,string messageCode) : base(message, messageCode)
        {
        }
    }
}
