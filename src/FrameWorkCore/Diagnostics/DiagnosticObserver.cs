/*
 * Routes DiagnosticListener events to registered IDiagnosticEventProcess handlers. AddDiagnostic
 * registers the observer and each handler type found by reflection as singletons, and
 * UseDiagnostic subscribes the observer to all listeners. A listener is followed only when some
 * handler's Category equals its name, and each event payload goes to every handler whose Key
 * equals the event name. AddDiagnostic must run first, or UseDiagnostic resolves no observer and
 * subscribes nothing.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using Allevik.Framework.Core.StandardLib.Utility;
using System.Diagnostics;
using Microsoft.AspNetCore.Builder;

namespace Allevik.FrameWorkCore.Diagnostics
{
    internal class DiagnosticObserver : IDiagnosticServer
    {
        private IEnumerable<IDiagnosticEventProcess> Process { get; }

        public DiagnosticObserver(IEnumerable<IDiagnosticEventProcess> process)
        {
            this.Process = process;
        }

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }

        public void OnNext(DiagnosticListener value)
        {
            if (this.Process.Any(x => x.Category == value.Name))
            {
                value.Subscribe(this);
            }
        }


        public void OnNext(KeyValuePair<string, object> value)
        {
            // An exception from one handler is caught and dropped, so the other matching handlers
            // still run.
            foreach (var process in this.Process.Where(x => x.Key == value.Key))
            {
                try
                {
                    process.Diagnostic(value.Value);
                }
                catch (Exception)
                {


                }

            }
        }
    }

    public static class DiagnosticObserverExtensions
    {
        public static IServiceCollection AddDiagnostic(this IServiceCollection services)
        {
            services.AddSingleton<IDiagnosticServer, DiagnosticObserver>();


            var type = typeof(IDiagnosticEventProcess);

            var processes = ReflectionHelper.GetAssignableFrom(type).Distinct();


            foreach (var process in processes)
            {
                // Registering each type under the interface is what lets the observer's
                // constructor receive them all as one IEnumerable.
                services.AddSingleton(type, process);
            }
            return services;
        }

        public static IApplicationBuilder UseDiagnostic(this IApplicationBuilder app)
        {
            var diagnostic = app.ApplicationServices.GetService<IDiagnosticServer>();
            if (diagnostic != null)
            {
                DiagnosticListener.AllListeners.Subscribe(diagnostic);
            }
            return app;
        }
    }
}
