/*
 * Holds a scope's service provider, identity and tenant. Identity and tenant start as empty
 * objects and are reset to empty when set to null, so callers never read null.
 */
using System;
using Autofac;
using Microsoft.Extensions.DependencyInjection;
using Allevik.Framework.WorkContexts.WorkContextProperties;

namespace Allevik.Framework.WorkContexts
{
    /// <summary>
    /// 每个作用域（请求）一个的工作上下文
    /// </summary>
    public class WorkContext : IWorkContextCore, IWorkContextSetter
    {
        public WorkContext(IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
        }

        public IServiceProvider ServiceProvider { get; }

        public WorkContextIdentityInfo Identity { get; private set; } = new WorkContextIdentityInfo();

        public WorkContextTenantInfo Tenant { get; private set; } = new WorkContextTenantInfo();

        /// <summary>
        /// An unregistered type gives default instead of throwing.
        /// </summary>
        public T Resolve<T>() => ServiceProvider.GetService<T>();

        /// <summary>
        /// Needs Autofac's ILifetimeScope in the provider, and throws when no service has that
        /// name.
        /// </summary>
        public T ResolveByName<T>(string name) => ServiceProvider.GetRequiredService<ILifetimeScope>().ResolveNamed<T>(name);

        /// <summary>
        /// Both the flag and a non-empty Ssid are required, so IsAuthenticated alone gives false.
        /// </summary>
        public bool IsAppUserAuthenticated() => Identity.IsAuthenticated && !string.IsNullOrEmpty(Identity.Ssid);

        public void SetIdentity(WorkContextIdentityInfo identity) => Identity = identity ?? new WorkContextIdentityInfo();

        public void SetTenant(WorkContextTenantInfo tenant) => Tenant = tenant ?? new WorkContextTenantInfo();
    }
}
