/*
 * Checks the host's health checks. With the services up, the report must hold exactly the Email,
 * Ftp, ReadonlyDb and Redis entries, all Healthy, and /health must answer 200 with the text
 * Healthy. Pointing the file setting at an unreachable port must make the Ftp entry Unhealthy and
 * the endpoint answer 503.
 */
using System.Linq;
using System.Net;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Storage
{
    [Collection("host")]
    public class HealthCheckTests
    {
        private readonly HostFixture _fixture;

        public HealthCheckTests(HostFixture fixture)
        {
            _fixture = fixture;
            fixture.BeginRequest();
        }

        /// <summary>
        /// Blocks on the async check run so the Facts can stay synchronous.
        /// </summary>
        private HealthReport Report() =>
            _fixture.App.Services.GetRequiredService<HealthCheckService>().CheckHealthAsync().GetAwaiter().GetResult();

        [Fact]
        public void Health_reports_the_four_checks_healthy_when_the_services_are_up()
        {
            var report = Report();
            // Keys are sorted before comparing, so the report's own entry order does not matter; a
            // failing entry's description goes into the assert message.
            Assert.Equal(new[] { "Email", "Ftp", "ReadonlyDb", "Redis" }, report.Entries.Keys.OrderBy(k => k).ToArray());
            Assert.All(report.Entries, e => Assert.True(e.Value.Status == HealthStatus.Healthy, e.Key + ": " + e.Value.Description));
            var response = _fixture.Client.GetAsync("/health").GetAwaiter().GetResult();
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("Healthy", response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
        }

        [Fact]
        public void Health_is_unhealthy_when_the_file_server_is_down()
        {
            using (new DefaultFtpSetting("127.0.0.1:1|ftpuser|ftppass|Ftp"))
            {
                Assert.Equal(HealthStatus.Unhealthy, Report().Entries["Ftp"].Status);
                var response = _fixture.Client.GetAsync("/health").GetAwaiter().GetResult();
                Assert.Equal(HttpStatusCode.ServiceUnavailable, response.StatusCode);
            }
        }
    }
}
