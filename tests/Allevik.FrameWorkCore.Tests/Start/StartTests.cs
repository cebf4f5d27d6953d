/*
 * Checks that a request carrying the ssid of a login session stored for five minutes sees that
 * user as logged in, with the expected tenant and user ids. A following request without an ssid
 * must not be logged in.
 */
using System;
using Allevik.FrameWorkCore.Tests.Cache;
using Allevik.FrameWorkCore.UserSession;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Start
{
    [Collection("host")]
    public class StartTests
    {
        private readonly HostFixture fixture;

        public StartTests(HostFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void LoginUser_IsFoundBySsid_InTheRedisSession()
        {
            var ssid = SessionTests.NewLoginSession("T-START", TimeSpan.FromMinutes(5));
            fixture.BeginRequest(ssid);
            Assert.True(UserContext.IsLogin());
            Assert.Equal("T-START", UserContext.GetLoginUser().TTID);
            Assert.Equal("user-" + ssid, UserContext.GetLoginUser().UserID);

            fixture.BeginRequest();
            Assert.False(UserContext.IsLogin());
        }
    }
}
