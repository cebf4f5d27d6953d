/*
 * Tests RemoteProxy, which hands out client proxies for service interfaces, in two modes. In HTTP
 * API mode, IExampleService is reached through the test host's WcfApi route, which the constructor
 * writes into the ApiUrl setting. In WCF channel mode, IChannelOnlyService is set up with UseApi
 * false. The API-mode tests check that arguments, ref parameters, DTOs, tasks, business
 * exceptions, context headers and local caching survive the round trip. Settings are read per
 * service namespace under ConfigCenter:Apis, and each test calls BeginRequest first so the proxy
 * sees a fresh request context.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading.Tasks;
using Allevik.FrameWorkCore.Example;
using Allevik.FrameWorkCore.Example.Services;
using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.WCFEx.ToApi.Client;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Hub
{
    /// <summary>
    /// Reached only over a WCF channel (this namespace is configured without UseApi).
    /// </summary>
    [ServiceContract]
    public interface IChannelOnlyService
    {
        /// <summary>
        /// This operation never completes, because nothing listens at its configured address.
        /// </summary>
        [OperationContract]
        string Ping(string text);
    }

    [Collection("host")]
    public class RemoteProxyTests
    {
        private readonly HostFixture fixture;

        public RemoteProxyTests(HostFixture fixture)
        {
            this.fixture = fixture;
            // The configured address points at 127.0.0.1:5080; the fixture listens on a free port.
            AppSettingsStandardTool.Configuration["ConfigCenter:Apis:Allevik.FrameWorkCore.Example.Services:ApiUrl"] = new Uri(fixture.Client.BaseAddress, "WcfApi").ToString();
        }

        /// <summary>
        /// Evaluated on each access, so every call asks RemoteProxy for the proxy after the
        /// constructor has set ApiUrl.
        /// </summary>
        private static IExampleService Service => RemoteProxy.GetInstance<IExampleService>();

        [Fact]
        public async Task Api_mode_passes_arguments_refs_dtos_and_tasks()
        {
            fixture.BeginRequest();
            // Price 2.5 times quantity 4 comes back as Amount 10. Note returns null, which shows
            // the result is the server's object and not the argument echoed back.
            var order = Service.Total(new OrderDto { OrderNo = "SO1", Price = 2.5m, Note = "client" }, 4);
            Assert.Equal("SO1", order.OrderNo);
            Assert.Equal(10m, order.Amount);
            Assert.Null(order.Note);

            int counter = 5;
            // The ref value travels both ways: 5 advanced by 3 returns 8 and also leaves 8 in
            // counter.
            Assert.Equal(8, Service.Advance(ref counter, 3));
            Assert.Equal(8, counter);

            Assert.Equal("hello ann", await Service.GreetAsync("ann"));
            // A Task with no result must still complete without error across the proxy.
            await Service.NotifyAsync("x");
        }

        [Fact]
        public void Api_mode_rethrows_business_exception()
        {
            fixture.BeginRequest();
            // 100 is within the limit. At 101 the service throws, and the proxy raises a
            // BusinessException carrying the same message and MesssageCode.
            Service.CheckLimit(100);
            var ex = Assert.Throws<BusinessException>(() => Service.CheckLimit(101));
            Assert.Equal("amount over limit: 101", ex.Message);
            Assert.Equal("E_LIMIT", ex.MesssageCode);
        }

        [Fact]
        public void Api_mode_sends_context_headers()
        {
            // Creates a login session valid for five minutes and returns its id, so WhoAmI has a
            // session and user to report.
            string ssid = Cache.SessionTests.NewLoginSession("T1", TimeSpan.FromMinutes(5));
            fixture.BeginRequest(ssid, "en-us");
            LogEx.SetTransactionId("tx-hub-1");
            // WhoAmI joins the transaction id, language, session id and user with '|', so each
            // context value has to reach the service in the request.
            Assert.Equal("tx-hub-1|en-us|" + ssid + "|user-" + ssid, Service.WhoAmI());

            fixture.BeginRequest();
            LogEx.SetTransactionId("tx-hub-2");
            // A request with no session or culture leaves those three parts empty, giving
            // "tx-hub-2|||".
            Assert.Equal("tx-hub-2|||", Service.WhoAmI());
        }

        [Fact]
        public void Api_mode_serves_repeats_from_local_cache()
        {
            fixture.BeginRequest();
            string key = Guid.NewGuid().ToString("N");
            // The repeat also returns 1, so the second call is served from the local cache and not
            // counted again. A different key is a separate entry and starts at 1.
            Assert.Equal(1, Service.Stamp(key));
            Assert.Equal(1, Service.Stamp(key));
            Assert.Equal(1, Service.Stamp(key + "b"));
        }

        [Fact]
        public void Wcf_mode_builds_a_channel_and_reports_the_unreachable_address()
        {
            // Port 0 lets the system pick a free port. Stopping the listener at once leaves an
            // address where nothing answers.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string address = "http://127.0.0.1:" + port + "/Channel.svc";
            // The key uses the interface's namespace, so these settings apply to
            // IChannelOnlyService.
            AppSettingsStandardTool.Configuration["ConfigCenter:Apis:Allevik.FrameWorkCore.Tests.Hub:Address"] = address;
            AppSettingsStandardTool.Configuration["ConfigCenter:Apis:Allevik.FrameWorkCore.Tests.Hub:UseApi"] = "false";
            fixture.BeginRequest();

            // The failure surfaces as a plain Exception whose message joins interface, operation
            // and address with commas. The WCF CommunicationException sits two levels down.
            var ex = Assert.Throws<Exception>(() => RemoteProxy.GetInstance<IChannelOnlyService>().Ping("x"));
            Assert.Contains(typeof(IChannelOnlyService).FullName + ",Ping," + address, ex.Message);
            Assert.IsAssignableFrom<CommunicationException>(ex.InnerException.InnerException);
        }
    }
}
