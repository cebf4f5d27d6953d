/*
 * Static holders, filled in at startup, for the framework's root service provider, bootstrap
 * logger and AutoMapper instance. It also keeps a work context that belongs to the current
 * asynchronous flow. IsContextInited tells callers such as CacheResources whether these values can
 * be used yet.
 */
using System;
using System.Threading;
using AutoMapper;
using Microsoft.Extensions.Logging;

namespace Allevik.Framework
{
    /// <summary>
    /// 框架的全局上下文，由启动代码在容器建好后填入
    /// </summary>
    public static class AllevikContexts
    {
        public static bool IsContextInited { get; set; }

        public static class Context
        {
            /// <summary>
            /// AsyncLocal gives each request's async flow its own value; a value set inside an
            /// awaited child method does not flow back to the caller.
            /// </summary>
            private static readonly AsyncLocal<IWorkContextCore> current = new AsyncLocal<IWorkContextCore>();

            /// <summary>
            /// 当前请求（异步流）的工作上下文
            /// </summary>
            public static IWorkContextCore CurrentWorkContext
            {
                get => current.Value;
                set => current.Value = value;
            }

            public static IServiceProvider RootServiceProvider { get; set; }

            public static ILogger BootstrapLogger { get; set; }

            public static IMapper Mapper { get; set; }

            /// <summary>
            /// The as-cast yields null when no context is set or when it is a different type.
            /// </summary>
            public static T GetCurrentWorkContxt<T>() where T : class, IWorkContext => CurrentWorkContext as T;
        }
    }
}
