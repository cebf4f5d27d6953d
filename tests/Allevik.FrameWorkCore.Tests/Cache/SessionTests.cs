/*
 * Tests per-user session values through SessionEx and the per-tenant session length service. A
 * session is stored for a fresh ssid as the login service would, and fixture.BeginRequest then
 * starts a request carrying that ssid, so SessionEx reads and writes in that user's session hash.
 * Without an ssid, SessionEx neither reads nor writes. The tenant service gives session minutes
 * per TTID, falling back to a default and raising small values to a minimum.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.CommonModels;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Cache
{
    [Collection("host")]
    public class SessionTests
    {
        private readonly HostFixture fixture;

        public SessionTests(HostFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Stores a login session for a new ssid as the login service does, and returns the ssid.
        /// </summary>
        internal static string NewLoginSession(string ttid, TimeSpan expiry)
        {
            // The ssid also goes into UserID, so each session belongs to a distinct user;
            // TextResourceTests uses this helper too.
            var ssid = Guid.NewGuid().ToString("N");
            var user = new DTO_LOGIN_USER_INFO { UserInfoId = "1", UserID = "user-" + ssid, TTID = ttid };
            return HostFixture.StoreLoginSession(ssid, user, expiry);
        }

        [Fact]
        public void SessionValues_ArePerUser_AndKeepTheSessionExpiry()
        {
            var ssid = NewLoginSession("T1", TimeSpan.FromMinutes(10));
            var other = NewLoginSession("T1", TimeSpan.FromMinutes(10));
            // The requests that follow carry this ssid, so SessionEx works on its session.
            fixture.BeginRequest(ssid);
            Assert.True(SessionEx.NewInstanceEachCall.HasSSIDCookies());
            Assert.True(SessionEx.NewInstanceEachCall.SetSession("WmsWareHouses", new DTO_WMS_WAREHOUSE_INFO { WH_ID = "W1" }));
            Assert.Equal("W1", SessionEx.NewInstanceEachCall.GetSession<DTO_WMS_WAREHOUSE_INFO>("WmsWareHouses").WH_ID);
            // Values are kept in the hash "session:hs:ssid:" plus the ssid, which keeps the
            // 10-minute session expiry of 600 seconds, less the time the test has taken.
            Assert.InRange(CacheManager.GetCache().GetKeyExpire("session:hs:ssid:" + ssid), 590, 600);

            fixture.BeginRequest(other);
            // A second user of the same tenant sees nothing, so values belong to the session, not
            // to the tenant.
            Assert.Null(SessionEx.NewInstanceEachCall.GetSession<DTO_WMS_WAREHOUSE_INFO>("WmsWareHouses"));
        }

        [Fact]
        public void WithoutSession_NothingIsReadOrWritten()
        {
            // A request without an ssid has no session cookie.
            fixture.BeginRequest();
            Assert.False(SessionEx.NewInstanceEachCall.HasSSIDCookies());
            Assert.False(SessionEx.NewInstanceEachCall.SetSession("k", "v"));
            Assert.Null(SessionEx.NewInstanceEachCall.GetSession<string>("k"));
        }

        [Fact]
        public void TenantSessionMinutes_HaveMinimumAndDefault()
        {
            var service = fixture.App.Services.GetRequiredService<TenantLevelSessionExpireValueRedisCacheService>();
            var ttid = "T" + Guid.NewGuid().ToString("N");
            // An unset tenant gets the default of 1020 minutes, unless the caller passes its own
            // default, here 60.
            Assert.Equal(1020, service.GetTtidBasedUserSessionExpireValue(ttid));
            Assert.Equal(60, service.GetTtidBasedUserSessionExpireValue(ttid, 60));
            service.SetTtidBasedUserSessionExpireValue(ttid, 30);
            Assert.Equal(30, service.GetTtidBasedUserSessionExpireValue(ttid));
            service.SetTtidBasedUserSessionExpireValue(ttid, 2);
            // A value below 5 is raised to the minimum, so 2 reads back as 5.
            Assert.Equal(5, service.GetTtidBasedUserSessionExpireValue(ttid));
            Assert.Equal(1020, service.GetTtidBasedUserSessionExpireValue(null));
        }

        [Fact]
        public void TenantSessionMinutes_OnLocalCache_GiveTheDefaultForAnUnsetTenant()
        {
            // Built by hand over a new LocalCacheEx instead of taking the Redis-backed instance
            // from the host's services.
            var service = new TenantLevelSessionExpireValueRedisCacheService(new LocalCacheEx());
            Assert.Equal(1020, service.GetTtidBasedUserSessionExpireValue("T" + Guid.NewGuid().ToString("N")));
        }
    }
}
