/*
 * Exercises startup registration in the shared host. Two service registrars append to one static
 * list, and the test expects their calls in ascending Order value, so the -10 registrar runs
 * before the 10 one. Two empty probe classes carry the singleton and scoped marker interfaces. The
 * root provider must return one singleton instance, and each scope must get its own scoped
 * instance.
 */
using System.Collections.Generic;
using Allevik.Framework;
using Allevik.Framework.DependencyManagements;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Start
{
    public class LateTestRegister : IAllevikCoreServiceRegister
    {
        /// <summary>
        /// Static so that both registrars append to the same list. The assert expects exactly two
        /// entries, so each registrar must run once for the shared host.
        /// </summary>
        public static readonly List<string> Calls = new List<string>();

        public int Order => 10;

        public void ConfigureServices(IServiceCollection services, IConfiguration configuration, IHostEnvironment hostEnvironment) => Calls.Add("late");
    }

    public class EarlyTestRegister : IAllevikCoreServiceRegister
    {
        public int Order => -10;

        public void ConfigureServices(IServiceCollection services, IConfiguration configuration, IHostEnvironment hostEnvironment) => LateTestRegister.Calls.Add("early");
    }

    public class SingletonProbe : ISingleton
    {
    }

    public class ScopedProbe : IScoped
    {
    }

    [Collection("host")]
    public class RegistrarTests
    {
        private readonly HostFixture fixture;

        public RegistrarTests(HostFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void Registrars_run_in_ascending_order_and_markers_resolve()
        {
            Assert.Equal(new[] { "early", "late" }, LateTestRegister.Calls);

            var root = fixture.App.Services;
            Assert.Same(root.GetRequiredService<SingletonProbe>(), root.GetRequiredService<SingletonProbe>());
            using var a = root.CreateScope();
            using var b = root.CreateScope();
            Assert.Same(a.ServiceProvider.GetRequiredService<ScopedProbe>(), a.ServiceProvider.GetRequiredService<ScopedProbe>());
            Assert.NotSame(a.ServiceProvider.GetRequiredService<ScopedProbe>(), b.ServiceProvider.GetRequiredService<ScopedProbe>());
        }
    }
}
