/*
 * Two views of the per-scope work context. In each scope the web startup resolves both, and
 * IWorkContextSetter, to the same WorkContext instance.
 */
using System;
using Allevik.Framework.WorkContexts.WorkContextProperties;

namespace Allevik.Framework
{
    /// <summary>
    /// 工作上下文：当前请求（或流程）的服务、身份与租户
    /// </summary>
    public interface IWorkContext
    {
        IServiceProvider ServiceProvider { get; }

        WorkContextIdentityInfo Identity { get; }

        WorkContextTenantInfo Tenant { get; }

        T Resolve<T>();

        T ResolveByName<T>(string name);

        bool IsAppUserAuthenticated();
    }

    /// <summary>
    /// AllevikContexts.Context.CurrentWorkContext 的类型
    /// </summary>
    public interface IWorkContextCore : IWorkContext
    {
    }
}
