/*
 * Holds one process-wide IAllevikHttpContext, which RegAllevikHttpContext creates and Context
 * returns. Reading Context before registration throws a BusinessException.
 */
using Allevik.FrameWorkCore.ExceptionEx;

namespace Allevik.Framework.Core.StandardLib.InternalIOC
{
    /// <summary>
    /// 工厂类
    /// </summary>
	public class AllevikHttpContextFactory
    {
        private static readonly object lockObj = new object();
        /// <summary>
        /// This field is shared by all threads. It is written once under lockObj and never reset.
        /// </summary>
        private static IAllevikHttpContext _context;

        /// <summary>
        /// HTTP 上下文实例
        /// </summary>
        public static IAllevikHttpContext Context
        {
            get
            {
                if (_context == null)
                {
                    throw new BusinessException("需要使用 AllevikHttpContextFactory 的 RegAllevikHttpContext 方法注册 AllevikHttpContext");
                }
                return _context;
            }
        }

        /// <summary>
        /// 注册全局的 HTTP 上下文实例
        /// </summary>
        /// <typeparam name="CT">HTTP 上下文实例类型</typeparam>
        public static void RegAllevikHttpContext<CT>() where CT : class, IAllevikHttpContext, new()
        {
            // This is double-checked locking. The outer test skips the lock once the instance
            // exists, and the inner test stops two racing callers from both constructing one. The
            // first registered type wins, and later calls with another type do nothing.
            if (_context == null)
            {
                lock (lockObj)
                {
                    if (_context == null)
                    {
                        _context = new CT();
                    }
                }
            }
        }
    }
}
