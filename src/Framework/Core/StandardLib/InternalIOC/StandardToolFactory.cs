/*
 * Keeps a single process-wide IStandardTool. RegStandardTool creates it once from a parameterless
 * type, and ToolInstanst returns it or throws a BusinessException if nothing has been registered
 * yet.
 */
using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.WebUI;

namespace Allevik.Framework.Core.StandardLib.InternalIOC
{
    /// <summary>
    /// 工厂类
    /// </summary>
    public class StandardToolFactory
    {
        private static readonly object lockObj = new object();
        private static IStandardTool _toolInstanst;

        /// <summary>
        /// 安全检查工具实例
        /// </summary>
        public static IStandardTool ToolInstanst
        {
            get
            {
                // There is no lazy default, so registration must happen before the first read.
                if (_toolInstanst == null)
                {
                    throw new BusinessException(C.R($"需要使用 { nameof(StandardToolFactory)} 的 RegStandardTool 方法注册 StandardTool"));
                }
                return _toolInstanst;
            }
        }

        /// <summary>
        /// 注册全局的查询实例
        /// </summary>
        /// <typeparam name="CT">安全检查工具实例类型</typeparam>
        public static void RegStandardTool<CT>() where CT : class, IStandardTool, new()
        {
            // The check is repeated inside the lock so that concurrent callers build only one
            // instance. Once the instance is set, registering a different type is silently
            // ignored.
            if (_toolInstanst == null)
            {
                lock (lockObj)
                {
                    if (_toolInstanst == null)
                    {
                        _toolInstanst = new CT();
                    }
                }
            }
        }
    }
}
