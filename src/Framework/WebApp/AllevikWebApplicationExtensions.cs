/*
 * Sets up the framework in an ASP.NET Core host in two phases. AddAllevikFramework runs while the
 * host is being built: it switches to Autofac, runs the discovered registers, registers
 * marker-interface types and the scoped WorkContext, and adds the mapper. UseAllevikFramework runs
 * on the built app: it publishes shared objects on AllevikContexts and adds middleware that calls
 * BeginRequest. BeginRequest takes a service provider rather than an HttpContext, so a scope
 * created outside HTTP can be started the same way.
 */
using System;
using System.Linq;
using System.Text;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using AutoMapper;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Allevik.Framework.Core.StandardLib.Utility;
using Allevik.Framework.Core.StandardLib.WebUI.AttributeTool;
using Allevik.Framework.DependencyManagements;
using Allevik.Framework.Infrastructure.TypeFinders;
using Allevik.Framework.WebApp.Interface;
using Allevik.Framework.WorkContexts;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.UserSession;

namespace Allevik.Framework.WebApp
{
    /// <summary>
    /// 框架在 ASP.NET Core 宿主中的启动。宿主先注册 IStandardTool 与 IAllevikHttpContext，
    /// 再调用 builder.AddAllevikFramework() 与 app.UseAllevikFramework()
    /// </summary>
    public static class AllevikWebApplicationExtensions
    {
        public static WebApplicationBuilder AddAllevikFramework(this WebApplicationBuilder builder)
        {
            var services = builder.Services;
            // gbk, GB2312 and the other code pages come from this provider on .NET Core.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // Autofac becomes the container. The ConfigureContainer<ContainerBuilder> call below
            // and WorkContext.ResolveByName, which resolves ILifetimeScope, depend on it.
            builder.Host.UseServiceProviderFactory(new AutofacServiceProviderFactory());

            // Core registers run first, before the TryAdd calls below, so whatever they register
            // for those service types is kept.
            foreach (var register in CreateAll<IAllevikCoreServiceRegister>().OrderBy(r => r.Order))
            {
                register.ConfigureServices(services, builder.Configuration, builder.Environment);
            }
            // The registers are materialized once, so the same instances serve ConfigureServices
            // now and ConfigureContainer later, when the host builds the container.
            var advancedRegisters = CreateAll<IAllevikAdvancedServcieRegister>().ToList();
            advancedRegisters.ForEach(r => r.ConfigureServices(services, builder.Configuration, builder.Environment));
            builder.Host.ConfigureContainer<ContainerBuilder>((context, containerBuilder) =>
                advancedRegisters.ForEach(r => r.ConfigureContainer(containerBuilder, builder.Configuration, builder.Environment)));

            // Each marker type is registered as its own concrete type; TryAdd skips a type that is
            // already registered.
            foreach (var type in ReflectionHelper.GetAssignableFrom<ISingleton>())
            {
                services.TryAddSingleton(type);
            }
            foreach (var type in ReflectionHelper.GetAssignableFrom<IScoped>())
            {
                services.TryAddScoped(type);
            }
            services.TryAddSingleton<ITypeFinder, TypeFinder>();
            // There is one WorkContext per scope, and the three interface registrations below
            // return that same instance. So an identity set through IWorkContextSetter is seen
            // through IWorkContext.
            services.AddScoped<WorkContext>();
            services.AddScoped<IWorkContext>(sp => sp.GetRequiredService<WorkContext>());
            services.AddScoped<IWorkContextCore>(sp => sp.GetRequiredService<WorkContext>());
            services.AddScoped<IWorkContextSetter>(sp => sp.GetRequiredService<WorkContext>());
            services.AddMemoryCache();
            services.AddHttpContextAccessor();
            services.AddHttpClient("ScmInternal");
            // The mapper is built on first resolution from profiles in the contract assemblies and
            // then shared for the life of the app.
            services.TryAddSingleton<IMapper>(sp => new MapperConfiguration(cfg => cfg.AddMaps(ReflectionHelper.GetContractAssemblys())).CreateMapper());

            ConvertValueRegister.RegisterConvertValues();
            return builder;
        }

        public static WebApplication UseAllevikFramework(this WebApplication app)
        {
            // IsContextInited is set only after the root provider, logger and mapper are in place.
            AllevikContexts.Context.RootServiceProvider = app.Services;
            AllevikContexts.Context.BootstrapLogger = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("Allevik");
            // A mapper already set on the context is kept.
            AllevikContexts.Context.Mapper ??= app.Services.GetRequiredService<IMapper>();
            AllevikContexts.IsContextInited = true;

            // Only middleware added after this call runs with the context that BeginRequest sets.
            app.Use(async (HttpContext httpContext, RequestDelegate next) =>
            {
                BeginRequest(httpContext.RequestServices, GetRequestValue(httpContext, "TransactionId"),
                    GetRequestValue(httpContext, "Language"), GetRequestValue(httpContext, "ssid"));
                await next(httpContext);
            });
            return app;
        }

        /// <summary>
        /// 一个请求（或任务）开始：设置工作上下文、事务号、语言，并由 ssid 设置登录身份
        /// </summary>
        public static WorkContext BeginRequest(IServiceProvider requestServices, string transactionId, string language, string ssid)
        {
            PerRequestData.Begin();
            var workContext = requestServices.GetRequiredService<WorkContext>();
            AllevikContexts.Context.CurrentWorkContext = workContext;
            // An empty transaction id or language becomes null rather than an empty string.
            LogEx.SetTransactionId(string.IsNullOrEmpty(transactionId) ? null : transactionId);
            UserContext.SetUserLanguages(string.IsNullOrEmpty(language) ? null : language);
            // Without an ssid, the scope keeps WorkContext's default, unauthenticated identity.
            if (!string.IsNullOrEmpty(ssid))
            {
                workContext.SetWorkContextIdentityBySsid(ssid);
            }
            return workContext;
        }

        /// <summary>
        /// A non-empty header wins; otherwise the cookie of the same name is used, or null when
        /// neither exists. Several header values are joined into one comma-separated string.
        /// </summary>
        private static string GetRequestValue(HttpContext httpContext, string name)
        {
            string value = httpContext.Request.Headers[name];
            if (string.IsNullOrEmpty(value))
            {
                httpContext.Request.Cookies.TryGetValue(name, out value);
            }
            return value;
        }

        private static T[] CreateAll<T>() where T : class
        {
            // Each type needs a parameterless constructor, public or not; otherwise Activator
            // throws MissingMethodException and startup fails.
            return ReflectionHelper.GetAssignableFrom<T>().Select(t => (T)Activator.CreateInstance(t, true)).ToArray();
        }
    }
}
