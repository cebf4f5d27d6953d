/*
 * Checks where AllevikFrameWorkCoreConfig gets its XML settings and what its getters return: the
 * config file shipped with the tests, a config-centre entry in
 * AppSettingsStandardTool.Configuration, or a copy kept in the cache under cacheKeyXmlDocument. A
 * test picks the source by writing the private static field through IsLocal and the configuration,
 * then calls HotReloadConfig so the getters load again. Each finally block puts the field back to
 * "", clears what it wrote and reloads, because the config is static and the other tests of the
 * "host" collection expect the shipped file.
 */
using System;
using System.Reflection;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.Example;
using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.UserSession;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Core
{
    [Collection("host")]
    public class ConfigTests
    {
        /// <summary>
        /// Set to "N" to make the config loader skip the local file; "" restores it.
        /// </summary>
        private static readonly FieldInfo IsLocal = typeof(AllevikFrameWorkCoreConfig).GetField("configIsLocal", BindingFlags.NonPublic | BindingFlags.Static);

        private readonly HostFixture fixture;

        public ConfigTests(HostFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void Secure_cookies_only_on_https_and_map_key_by_language()
        {
            // IsSecureConnection reads the scheme of the current request through this accessor, so
            // the test sets one and clears it in finally; the later test that expects false relies
            // on there being no request.
            var accessor = fixture.App.Services.GetRequiredService<IHttpContextAccessor>();
            var http = new DefaultHttpContext();
            http.Request.Scheme = "https";
            accessor.HttpContext = http;
            try
            {
                Assert.True(AllevikFrameWorkCoreConfig.IsSecureConnection());
                http.Request.Scheme = "http";
                Assert.False(AllevikFrameWorkCoreConfig.IsSecureConnection());
            }
            finally
            {
                accessor.HttpContext = null;
            }

            // The language match is case-sensitive: lower-case "zh-cn" gives "local-baidu-key" and
            // "zh-CN" gives "local-google-key"; resetting to null keeps the language from reaching
            // other tests.
            UserContext.SetUserLanguages("zh-cn");
            Assert.Equal("local-baidu-key", AllevikFrameWorkCoreConfig.GetMapKeyByLg());
            UserContext.SetUserLanguages("zh-CN");
            Assert.Equal("local-google-key", AllevikFrameWorkCoreConfig.GetMapKeyByLg());
            UserContext.SetUserLanguages(null);
        }

        [Fact]
        public void Getters_read_the_shipped_config_file()
        {
            // Every expected value in this test is the one in the shipped test config file.
            var mail = AllevikFrameWorkCoreConfig.GetMailConfig();
            Assert.Equal("127.0.0.1", mail.Smtp);
            Assert.Equal(2525, mail.Port);
            Assert.Equal("bugs@localhost", mail.TopErrorTo);

            // v1 holds the API address and v2 a flag that is set for LOGIN; an API name that is
            // not configured gives null rather than an exception.
            var api = AllevikFrameWorkCoreConfig.GetApiUrlEx("LOGIN");
            Assert.Equal("http://127.0.0.1:5080/", api.v1);
            Assert.True(api.v2);
            Assert.Null(AllevikFrameWorkCoreConfig.GetApiUrl("NoSuchApi"));

            Assert.Equal(new[] { "127.0.0.1", "localhost" }, AllevikFrameWorkCoreConfig.GetCrossSiteWhiteList());
            Assert.Equal(new[] { "http://127.0.0.1:5080" }, AllevikFrameWorkCoreConfig.GetSameOriginIgnoreWhiteList());
            var cors = AllevikFrameWorkCoreConfig.GetCorsConfig();
            Assert.Equal(CorsMode.Strict, cors.Mode);
            Assert.Equal(new[] { "http://127.0.0.1:5080" }, cors.WhiteList);

            var keys = AllevikFrameWorkCoreConfig.GetMapAccountKey();
            Assert.Equal("local-baidu-key", keys.v1);
            Assert.Equal("local-amap-security-key", keys.v4);
            Assert.Equal("http://127.0.0.1:5080/login", AllevikFrameWorkCoreConfig.GetSSOLoginUrl());
            // The slave map is keyed by name, database type and master IP joined with commas, each
            // key giving its list of slave IPs.
            Assert.Equal(new[] { "127.0.0.1" }, AllevikFrameWorkCoreConfig.GetDbSlaveConfigInXml()["allevik,mysql,127.0.0.1"]);
            Assert.Equal("scm", AllevikFrameWorkCoreConfig.GetOracleInstance());

            var login = AllevikFrameWorkCoreConfig.GetLoginSettings();
            // Login settings come back as ticks: 8 hours for v1 and 2 hours for v2.
            Assert.Equal(TimeSpan.FromHours(8).Ticks, login.v1);
            Assert.Equal(TimeSpan.FromHours(2).Ticks, login.v2);

            // Secure only counts on an HTTPS request; there is none here.
            Assert.False(AllevikFrameWorkCoreConfig.IsSecureConnection());
            Assert.False(AllevikFrameWorkCoreConfig.IsCookieSetRootDomain());
            // The shipped filter admits json, which the default used without the file, further
            // down, does not.
            Assert.Contains("json", AllevikFrameWorkCoreConfig.GetFtpFileFilter());

            var proxy = AllevikFrameWorkCoreConfig.GetHttpProxy();
            Assert.Equal("127.0.0.1:3128", proxy.IPAddress);
            Assert.Equal("ProxyUser", proxy.UserName);
            Assert.Equal("ProxyPass", proxy.Password);
        }

        [Fact]
        public void Without_a_local_file_the_config_centre_is_read_and_defaults_apply()
        {
            // This key is spelt with a hyphen; the slave test below writes the spelling with an
            // underscore.
            const string key = "ConfigCenter:scm_allevik_config:scm-config";
            try
            {
                // "N" makes the loader skip the local file, so the config-centre text written next
                // becomes the source.
                IsLocal.SetValue(null, "N");
                // Only the second key spelling is set, so the first look-up misses.
                AppSettingsStandardTool.Configuration[key] =
                    "<configuration><MailConfig From='a@localhost' Port='2526' Smtp='127.0.0.1' TopErrorTo='c@localhost' />" +
                    "<Cors whiteList='A.test;;B.test' mode='nonsense' /></configuration>";
                // The reload comes after both the field and the text are set, so the next getter
                // loads from them.
                AllevikFrameWorkCoreConfig.HotReloadConfig();

                // The source is logged, not the text (which may hold passwords).
                var console = new System.IO.StringWriter();
                // Output is captured only around the first getter after the reload, so the test
                // expects the load and its log line naming the config centre to happen there; the
                // original writer is restored in finally.
                var stdout = Console.Out;
                Console.SetOut(console);
                try
                {
                    Assert.Equal(2526, AllevikFrameWorkCoreConfig.GetMailConfig().Port);
                }
                finally
                {
                    Console.SetOut(stdout);
                }
                Assert.Contains("Allevik config 从配置中心加载", console.ToString());
                Assert.DoesNotContain("a@localhost", console.ToString());
                // The whitelist "A.test;;B.test" comes back lower-cased with the empty entry
                // dropped, and the unknown mode "nonsense" becomes Loose.
                var cors = AllevikFrameWorkCoreConfig.GetCorsConfig();
                Assert.Equal(new[] { "a.test", "b.test" }, cors.WhiteList);
                Assert.Equal(CorsMode.Loose, cors.Mode);
                // The text has only MailConfig and Cors, so the rest fall back to defaults: no
                // cross-site list, an empty same-origin list, a placeholder map key, no SSO URL,
                // no proxy, instance "scm", root-domain cookies on, and a file filter with heic
                // but not json.
                Assert.Null(AllevikFrameWorkCoreConfig.GetCrossSiteWhiteList());
                Assert.Empty(AllevikFrameWorkCoreConfig.GetSameOriginIgnoreWhiteList());
                Assert.Equal("YOUR_BAIDU_MAP_KEY", AllevikFrameWorkCoreConfig.GetMapKey().v1);
                Assert.Null(AllevikFrameWorkCoreConfig.GetSSOLoginUrl());
                Assert.Null(AllevikFrameWorkCoreConfig.GetHttpProxy());
                Assert.Equal("scm", AllevikFrameWorkCoreConfig.GetOracleInstance());
                Assert.True(AllevikFrameWorkCoreConfig.IsCookieSetRootDomain());
                Assert.Contains("heic", AllevikFrameWorkCoreConfig.GetFtpFileFilter());
                Assert.DoesNotContain("json", AllevikFrameWorkCoreConfig.GetFtpFileFilter());

                // A missing MailConfig node throws.
                AppSettingsStandardTool.Configuration[key] = "<configuration />";
                AllevikFrameWorkCoreConfig.HotReloadConfig();
                Assert.Throws<NullReferenceException>(() => AllevikFrameWorkCoreConfig.GetMailConfig());
            }
            finally
            {
                // Clearing the entry, restoring "" and reloading brings back the shipped file,
                // which the port 2525 check after the block confirms.
                AppSettingsStandardTool.Configuration[key] = null;
                IsLocal.SetValue(null, "");
                AllevikFrameWorkCoreConfig.HotReloadConfig();
            }
            Assert.Equal(2525, AllevikFrameWorkCoreConfig.GetMailConfig().Port);
        }

        [Fact]
        public void Without_file_or_config_centre_the_cache_copy_is_read_else_loading_fails()
        {
            var cache = CacheManager.GetCache();
            try
            {
                // The cached copy is removed first so that, with the file skipped and no
                // config-centre entry, the load has no source left.
                cache.Remove(AllevikFrameWorkCoreConfig.cacheKeyXmlDocument);
                IsLocal.SetValue(null, "N");
                AllevikFrameWorkCoreConfig.HotReloadConfig();
                // With no source GetConfigXml throws a plain Exception whose message starts with
                // the text checked next.
                var ex = Assert.Throws<Exception>(() => AllevikFrameWorkCoreConfig.GetConfigXml());
                Assert.StartsWith("无法加载 Allevik.frameworkCore.config文件", ex.Message);

                // InitIntoCache stores the local file's text; the loader then takes it from the cache.
                IsLocal.SetValue(null, "");
                AllevikFrameWorkCoreConfig.InitIntoCache();
                IsLocal.SetValue(null, "N");
                AllevikFrameWorkCoreConfig.HotReloadConfig();
                // Port 2525 shows the text came from the cached copy of the shipped file and not
                // from the file itself.
                Assert.Equal(2525, AllevikFrameWorkCoreConfig.GetMailConfig().Port);
            }
            finally
            {
                // The cached copy is removed again so that later loads read the file and not this
                // copy.
                cache.Remove(AllevikFrameWorkCoreConfig.cacheKeyXmlDocument);
                IsLocal.SetValue(null, "");
                AllevikFrameWorkCoreConfig.HotReloadConfig();
            }
        }

        [Fact]
        public void A_slave_entry_with_several_ips_is_refused()
        {
            const string key = "ConfigCenter:scm_allevik_config:scm_config";
            try
            {
                IsLocal.SetValue(null, "N");
                AppSettingsStandardTool.Configuration[key] =
                    "<configuration><DBSlaveConfig><DBSlave Name='a' DBType='mysql' MasterIP='127.0.0.1' SlaveIP='127.0.0.2,127.0.0.3' /></DBSlaveConfig></configuration>";
                // SlaveIP lists two addresses separated by a comma; the reload itself does not
                // throw, only GetDbSlaveConfigInXml refuses the entry with a BusinessException.
                AllevikFrameWorkCoreConfig.HotReloadConfig();
                var ex = Assert.Throws<BusinessException>(() => AllevikFrameWorkCoreConfig.GetDbSlaveConfigInXml());
                Assert.Equal("Not Support More than one slave Database", ex.Message);
            }
            finally
            {
                AppSettingsStandardTool.Configuration[key] = null;
                IsLocal.SetValue(null, "");
                AllevikFrameWorkCoreConfig.HotReloadConfig();
            }
        }
    }
}
