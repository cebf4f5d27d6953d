using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Allevik.Framework.WebApp;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.CommonModels;
using Newtonsoft.Json;
using Allevik.Framework.WorkContexts;
using Allevik.FrameWorkCore.Example;
using Xunit;

namespace Allevik.FrameWorkCore.Tests
{
    /// <summary>
    /// The example host, started once for all tests on a free 127.0.0.1 port.
    /// </summary>
    public class HostFixture : IDisposable
    {
        public WebApplication App { get; }

        public HttpClient Client { get; }

        public HostFixture()
        {
            App = ExampleHost.Build(new[] { "--urls", "http://127.0.0.1:0", "--contentRoot", AppContext.BaseDirectory });
            App.StartAsync().GetAwaiter().GetResult();
            string address = App.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            Client = new HttpClient { BaseAddress = new Uri(address) };
        }

        /// <summary>
        /// Starts a request-like flow in the calling test: a new scope as the current work context,
        /// with the given ssid as the login session.
        /// </summary>
        public WorkContext BeginRequest(string ssid = null, string language = null)
        {
            var scope = App.Services.CreateScope();
            return AllevikWebApplicationExtensions.BeginRequest(scope.ServiceProvider, null, language, ssid);
        }

        /// <summary>
        /// Stores the user as the login session of the ssid, as the login service writes it
        /// (hash session:hs:ssid:{ssid}, field {ssid}LU), and returns the ssid.
        /// </summary>
        public static string StoreLoginSession(string ssid, DTO_LOGIN_USER_INFO user, TimeSpan expiry)
        {
            DefaultRedis.SetHash("session:hs:ssid:" + ssid, new KeyValuePair<string, string>(ssid + "LU", JsonConvert.SerializeObject(user)), expiry);
            return ssid;
        }

        public void Dispose()
        {
            Client.Dispose();
            App.StopAsync().GetAwaiter().GetResult();
        }
    }

    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<HostFixture>
    {
    }
}
