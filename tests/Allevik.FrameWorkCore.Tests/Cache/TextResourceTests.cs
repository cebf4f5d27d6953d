/*
 * Tests TextResourceManager, which loads system and tenant texts into Redis, and the lookups C.R
 * and the R extension, which read them in the current request's language. Each text comes in a
 * ResourceBlock keyed by language, then module, then text key. Texts without a module go to the
 * language's own hash, and module texts go to a hash named after the module, with the module
 * recorded in the language's Modules set. A tenant's texts win over system texts only in that
 * tenant's sessions, and a key with no text gives the key back.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Allevik.Framework.Core.StandardLib.Resource;
using Allevik.Framework.Redis;
using Allevik.FrameWorkCore.WebUI;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Cache
{
    [Collection("host")]
    public class TextResourceTests
    {
        private readonly HostFixture fixture;
        /// <summary>
        /// Resolved once per test class instance from the shared host's services.
        /// </summary>
        private readonly TextResourceManager manager;

        public TextResourceTests(HostFixture fixture)
        {
            this.fixture = fixture;
            manager = fixture.App.Services.GetRequiredService<TextResourceManager>();
        }

        /// <summary>
        /// Builds a block with one language, one module and one text.
        /// </summary>
        private static ResourceBlock Block(string lang, ModuleKey module, string key, string text)
        {
            var block = new ResourceBlock();
            block[lang] = new Dictionary<ModuleKey, IDictionary<string, string>> { [module] = new Dictionary<string, string> { [key] = text } };
            return block;
        }

        [Fact]
        public async Task SystemTexts_AreLoadedWithAVersion_AndReadInTheUsersLanguage()
        {
            var key = "Title" + Guid.NewGuid().ToString("N");
            var block = Block("en-us", new ModuleKey(), key, "Orders");
            // Adds a second language under the same key.
            block["zh-cn"] = new Dictionary<ModuleKey, IDictionary<string, string>> { [new ModuleKey()] = new Dictionary<string, string> { [key] = "订单" } };
            await manager.LoadSysResourceToRedisAsync(() => block, true);

            // Loading stores a version for the system texts, which must be fourteen digits.
            var version = await fixture.App.Services.GetRequiredService<ResourceVersions>().GetResourceVersionFromRedis(TextResourceManager.GetSysResourceBaseKey());
            Assert.Matches("^[0-9]{14}$", version);
            // The request asks for "en-US" while the texts are stored under "en-us", and the
            // lookup still finds them.
            fixture.BeginRequest(null, "en-US");
            Assert.Equal("Orders", C.R(key));
            fixture.BeginRequest(null, "zh-cn");
            // The extension form gives the same lookup as C.R.
            Assert.Equal("订单", key.R());
        }

        [Fact]
        public void MissingText_GivesTheKey()
        {
            fixture.BeginRequest(null, "en-us");
            var key = "NoSuchText" + Guid.NewGuid().ToString("N");
            // With no text for the key, the key itself is returned.
            Assert.Equal(key, C.R(key));
        }

        [Fact]
        public async Task ModuleTexts_GoToTheirOwnHash_AndTheModuleSet()
        {
            var key = "Field" + Guid.NewGuid().ToString("N");
            var module = new ModuleKey { SysId = "WMS", ModuleId = "Inbound" };
            await manager.LoadSysResourceToRedisAsync(() => Block("en-us", module, key, "Receipt"), true);

            var redis = fixture.App.Services.GetRequiredService<IRedisClient>();
            // A module's texts go to their own hash, named by the language and the module's
            // StringKey.
            Assert.Equal("Receipt", await redis.HashGetAsync("RESOURCE:SYS_RESOURCE:en-us:" + module.StringKey, key));
            Assert.Contains(module.StringKey, await redis.SetMembersAsync("RESOURCE:SYS_RESOURCE:en-us:Modules"));
            // The module text is not in the language's base hash.
            Assert.Null(await redis.HashGetAsync("RESOURCE:SYS_RESOURCE:en-us", key));
        }

        [Fact]
        public async Task TenantTexts_OverrideSystemTexts_ForThatTenantOnly()
        {
            var key = "Label" + Guid.NewGuid().ToString("N");
            var ttid = "T" + Guid.NewGuid().ToString("N");
            await manager.LoadSysResourceToRedisAsync(() => Block("en-us", new ModuleKey(), key, "System text"), true);
            // Tenant texts are loaded under the TTID and override the system text for that tenant.
            await manager.LoadUdfResourceToRedisAsync(ttid, Block("en-us", new ModuleKey(), key, "Tenant text"));

            fixture.BeginRequest(SessionTests.NewLoginSession(ttid, TimeSpan.FromMinutes(5)), "en-us");
            Assert.Equal("Tenant text", C.R(key));
            // A session of another tenant still gets the system text.
            fixture.BeginRequest(SessionTests.NewLoginSession("T" + Guid.NewGuid().ToString("N"), TimeSpan.FromMinutes(5)), "en-us");
            Assert.Equal("System text", C.R(key));
        }
    }
}
