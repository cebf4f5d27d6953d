using Allevik.FrameWorkCore.Cache;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Cache
{
    [Collection("host")]
    public class MemcacheConfigTests
    {
        public MemcacheConfigTests(HostFixture fixture)
        {
        }

        [Fact]
        public void Readers_GiveTheConfiguredServersAndPollTime()
        {
            // Both expected values mirror the test configuration.
            Assert.Equal(new[] { "127.0.0.1:11211" }, MemcacheConfig.GetServerList());
            Assert.Equal(5000, MemcacheConfig.GetPollTime());
        }
    }
}
