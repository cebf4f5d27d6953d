/*
 * Write side of the work context. Its scoped registration returns the scope's WorkContext, so
 * changes made here show through IWorkContext.
 */
using System;
using Allevik.Framework.WorkContexts.WorkContextProperties;

namespace Allevik.Framework.WorkContexts
{
    /// <summary>
    /// 设置工作上下文的身份与租户
    /// </summary>
    public interface IWorkContextSetter
    {
        IServiceProvider ServiceProvider { get; }

        void SetIdentity(WorkContextIdentityInfo identity);

        void SetTenant(WorkContextTenantInfo tenant);
    }
}
