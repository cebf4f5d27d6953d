/*
 * Builds the example web application in a fixed order. The static Configuration and both factory
 * registrations are set before AddAllevikFramework runs. The HttpContext accessor is handed to
 * HostHttpContext after Build but before the middleware is added. The health checks cover Redis,
 * the read-only database, email and FTP; they are served at /health beside the diagnostics and the
 * ExampleService endpoint.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Allevik.Framework.Core.StandardLib.InternalIOC;
using Allevik.Framework.WebApp;
using Allevik.FrameWorkCore.Diagnostics;
using Allevik.FrameWorkCore.HealthCheck;
using Allevik.FrameWorkCore.WCFEx.ToApi.Server;
using Allevik.FrameWorkCore.Example.Services;

namespace Allevik.FrameWorkCore.Example
{
    /// <summary>
    /// The host's part: hand in IStandardTool and IAllevikHttpContext, start the framework, add the
    /// health checks and the /WcfApi endpoint, and listen on 127.0.0.1.
    /// </summary>
    public static class ExampleHost
    {
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            // Set first, since AppSettingsStandardTool reaches settings only through this static.
            AppSettingsStandardTool.Configuration = builder.Configuration;
            StandardToolFactory.RegStandardTool<AppSettingsStandardTool>();
            AllevikHttpContextFactory.RegAllevikHttpContext<HostHttpContext>();

            builder.AddAllevikFramework();
            builder.Services.AddHealthChecks().AddCheck<RedisHealthCheck>("Redis").AddCheck<ReadonlyDbHealthCheck>("ReadonlyDb")
                .AddCheck<EmailHealthCheck>("Email").AddCheck<DefaultFtpHealthCheck>("Ftp");
            builder.Services.AddDiagnostic();

            var app = builder.Build();
            // Taken from the built container; until this line HostHttpContext sees no request, and
            // its getters return null, false or empty.
            HostHttpContext.Accessor = app.Services.GetRequiredService<IHttpContextAccessor>();
            app.UseAllevikFramework();
            app.UseDiagnostic();
            app.MapHealthChecks("/health");
            // Binds the ExampleService class itself as the remote endpoint.
            app.BindWcfToApi(typeof(ExampleService));
            return app;
        }
    }
}
