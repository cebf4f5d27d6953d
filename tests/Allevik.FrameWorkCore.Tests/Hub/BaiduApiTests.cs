/*
 * Runs BaiduApi end to end under three request languages, each with the host fixture shared by the
 * other "host" tests. Each test starts a request with a culture, builds a BaiduApi, then geocodes
 * an address, reverse-geocodes coordinates and asks for a route matrix. It checks the status codes
 * and the parsed values. The culture comes from BeginRequest and picks the provider, so
 * BeginRequest must run before the BaiduApi is built and called.
 */
using Allevik.FrameWorkCore.Utility;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Hub
{
    /// <summary>
    /// Against the map stand-in (stubs/mapapi) through the URL settings in example/appsettings.json.
    /// The provider follows the user language: Chinese (or none) gives Baidu, or AMap when asked; others Google.
    /// </summary>
    [Collection("host")]
    public class BaiduApiTests
    {
        private readonly HostFixture fixture;

        public BaiduApiTests(HostFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void Baidu_geocodes_reverses_converts_and_routes()
        {
            // No session and the zh-cn culture, so the default constructor below takes the
            // Chinese-language provider.
            fixture.BeginRequest(null, "zh-cn");
            var api = new BaiduApi();
            var found = api.GetLocationByAddress("外滩");
            // Status 0 means success for every call in these tests. Coordinates are strings and
            // are checked by prefix, so only their leading digits are fixed.
            Assert.Equal(0, found.status);
            Assert.StartsWith("121.50", found.result.location.lng);
            Assert.StartsWith("31.24", found.result.location.lat);

            // Passes the geocoded point back in, latitude first, so the reverse lookup should land
            // on the same place.
            var place = api.GetLocationByCoordinate(found.result.location.lat, found.result.location.lng);
            Assert.Equal(0, place.status);
            Assert.Equal("中山东一路", place.result.addressComponent.street);

            // Takes latitude then longitude and returns x as the longitude: 121.49 goes in and an
            // x starting 121.501 comes out.
            var converted = api.ConvertGooglePoint("31.24", "121.49");
            Assert.Equal(0, converted.status);
            Assert.StartsWith("121.501", converted.result[0].x);

            // Origins are "lat,lng" pairs separated by '|', so two origins against one destination
            // give two result rows. The first origin lies close to the destination, which keeps
            // its distance between 1500 and 2500.
            var route = api.GetRouteMatrixByLatAndLng("31.24,121.49|39.9087,116.3975", "31.236,121.5055");
            Assert.Equal(0, route.status);
            Assert.Equal(2, route.result.Count);
            Assert.InRange(route.result[0].distance.value, 1500, 2500);
            // A destination that is not a coordinate pair is reported as status 2, not thrown.
            Assert.Equal(2, api.GetRouteMatrixByLatAndLng("31.24,121.49", "bad").status);
        }

        [Fact]
        public void Amap_geocodes_reverses_and_routes()
        {
            // No culture is given, which the class summary treats like Chinese, so "AMAP" below
            // selects AMap.
            fixture.BeginRequest();
            var api = new BaiduApi("AMAP");
            var found = api.GetLocationByAddress("外滩");
            Assert.Equal(0, found.status);
            Assert.Equal("黄浦区", found.result.addressComponent.district);
            Assert.StartsWith("121.49", found.result.location.lng);
            // AMap reports an address it cannot resolve as status -1 rather than throwing.
            Assert.Equal(-1, api.GetLocationByAddress("nowhere at all").status);

            var place = api.GetLocationByCoordinate("31.24", "121.49");
            Assert.Equal(0, place.status);
            // The municipality's city arrives as [] and the model falls back to the district.
            Assert.Equal("黄浦区", place.result.addressComponent.city);
            Assert.Equal("1号", place.result.addressComponent.street_number);

            var route = api.GetRouteMatrixByLatAndLng("31.24,121.49", "31.236,121.5055");
            Assert.Equal(0, route.status);
            Assert.InRange(route.result[0].distance.value, 1500, 2500);
            // AMap rows carry a duration as well as a distance.
            Assert.True(route.result[0].duration.value > 0);
        }

        [Fact]
        public void Google_geocodes_reverses_and_routes_every_row()
        {
            // An English culture outweighs the requested provider: CoorType is Google even though
            // "AMAP" is passed.
            fixture.BeginRequest(null, "en-us");
            var api = new BaiduApi("AMAP");
            Assert.Equal("Google", api.CoorType);
            var found = api.GetLocationByAddress("外滩");
            Assert.Equal(0, found.status);
            Assert.Equal("31.24", found.result.location.lat);

            var place = api.GetLocationByCoordinate("52.5163", "13.3777");
            Assert.Equal(0, place.status);
            Assert.StartsWith("Pariser Platz 1", place.result.formatted_address);

            var route = api.GetRouteMatrixByLatAndLng("31.24,121.49|39.9087,116.3975", "31.236,121.5055");
            Assert.Equal(0, route.status);
            Assert.Equal(2, route.result.Count);
            // The second origin is far from the destination, so its row's distance exceeds
            // 1,000,000. Every origin gets its own row.
            Assert.True(route.result[1].distance.value > 1000000);
        }
    }
}
