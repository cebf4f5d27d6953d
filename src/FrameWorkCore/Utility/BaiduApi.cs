/*
 * Looks up coordinates from addresses, addresses from coordinates, and driving distance and
 * duration between points by calling the Baidu, AMap or Google web map services, and turns each
 * answer into a BResult or RMApiResult. Each BaiduApi instance picks its provider when it is
 * built: SetLang reads the user language, a coorType of "AMAP" selects AMap, and SetAPIKey fills
 * any key not passed in from framework configuration. Each public method then hands off to a
 * private method for that provider. That method builds the URL from an endpoint property, sends a
 * GET through the instance's HttpHelper, logs the raw body and parses it. The ComboxClass types
 * are small generic holders of one to three values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.UserSession;
using Allevik.FrameWorkCore.WebDataHub;
using Allevik.FrameWorkCore.Cache.Interface;
using Allevik.FrameWorkCore.Cache;
using Allevik.Framework.Core.StandardLib.InternalIOC;

namespace Allevik.FrameWorkCore.Utility
{
    /// <summary>
    /// Holds the provider choice, the API keys and the last HTTP response. isZh_cn and coorType are
    /// fixed in the constructor, so every later call on one instance goes to the same provider
    /// family.
    /// </summary>
    public class BaiduApi
    {
        /// <summary>
        /// Keys that are blank here, or passed as null or whitespace, are filled from
        /// GetMapAccountKey in SetAPIKey. The endpoint properties put them into their default URLs.
        /// </summary>
        private string baiduAPIKey = string.Empty;
        private string googleAPIKey = string.Empty;
        private string amapAPIKey = string.Empty;

        /// <summary>
        /// A single HttpHelper, created with the instance and reused by every request method.
        /// </summary>
        private HttpHelper httpHeler = new HttpHelper();

        /// <summary>
        /// Starts true and is forced back to true when the user language can't be read, so the
        /// fallback route is Baidu or AMap rather than Google.
        /// </summary>
        private bool isZh_cn = true;

        /// <summary>
        /// Only ever compared with "AMAP". Any other value, including empty, leaves Baidu as the
        /// provider for Chinese-language sessions.
        /// </summary>
        private string coorType = string.Empty;

        /// <summary>
        /// Gives the active provider name. In a Chinese-language session it is "AMAP" when coorType
        /// is exactly "AMAP" and "Baidu" otherwise. Outside one it is "Google", whatever coorType
        /// says. GetRouteMatrixByLatAndLng switches on this value.
        /// </summary>
        public string CoorType
        {
            get
            {
                if (isZh_cn)
                {
                    if (coorType == "AMAP")
                        return "AMAP";
                    return "Baidu";
                }
                else
                {
                    return "Google";
                }
            }
        }

        /// <summary>
        /// Response of the most recent request made by any method on this instance. Calls on one
        /// instance overwrite it, and the catch in BaiduRouteMatrixByLatAndLng reads it back.
        /// </summary>
        private HttpResult httpResult;

        /// <summary>
        /// coorType stays empty, so Chinese-language sessions go to Baidu and all keys come from
        /// configuration.
        /// </summary>
        public BaiduApi()
        {
            SetLang();
            SetAPIKey();
        }


        /// <summary>
        /// A coorType of "AMAP" makes Chinese-language sessions use AMap. Keys still come from
        /// configuration.
        /// </summary>
        public BaiduApi(string coorType)
        {
            this.coorType = coorType;
            SetLang();
            SetAPIKey();
        }

        /// <summary>
        /// Keys passed here win, because SetAPIKey only fills keys that are null or whitespace.
        /// Pass an empty string to fall back to configuration for one provider.
        /// </summary>
        public BaiduApi(string coorType, string baiduAPIKey, string googleAPIKey, string amapAPIKey)
        {
            this.coorType = coorType;
            this.baiduAPIKey = baiduAPIKey;
            this.googleAPIKey = googleAPIKey;
            this.amapAPIKey = amapAPIKey;
            SetLang();
            SetAPIKey();
        }

        /// <summary>
        /// Treats the session as Chinese only for "zh-cn" or "zh-hk", compared case-insensitively.
        /// "zh-TW" or "en-US" gives false and routes to Google. A null language makes ToLower
        /// throw; that or any other failure lands in the catch, which keeps the Chinese route.
        /// </summary>
        private void SetLang()
        {
            try
            {
                var language = UserContext.GetUserLanguages();

                isZh_cn = language.ToLower() == "zh-cn" || language.ToLower() == "zh-hk";
            }
            catch
            {
                isZh_cn = true;
            }
        }

        /// <summary>
        /// Fills each blank key from configuration: v1 for Baidu, v2 for Google and v3 for AMap.
        /// </summary>
        private void SetAPIKey()
        {
            var keys = AllevikFrameWorkCoreConfig.GetMapAccountKey();

            if (string.IsNullOrWhiteSpace(baiduAPIKey))
            {
                baiduAPIKey = keys.v1;
            }

            if (string.IsNullOrWhiteSpace(googleAPIKey))
            {
                googleAPIKey = keys.v2;
            }

            if (string.IsNullOrWhiteSpace(amapAPIKey))
            {
                // v3 may hold a comma-separated list, and the second entry wins when there are at
                // least two. "k1,k2,k3" gives "k2" and "k1" gives "k1". ",k1" also gives "k1",
                // because empty entries are dropped before indexing.
                if (!string.IsNullOrWhiteSpace(keys.v3))
                {
                    var amaps = keys.v3.Split(",", StringSplitOptions.RemoveEmptyEntries).ToList();
                    amapAPIKey = amaps[0];
                    if (amaps.Count > 1)
                    {
                        amapAPIKey = amaps[1];
                    }
                }
            }
        }

        /// <summary>
        /// Each endpoint property builds a default URL with the matching key. A non-null app
        /// setting under the named key replaces the whole URL, key included, so an override must
        /// carry its own key parameter. Callers append more parameters starting with "&amp;", so an
        /// override must already contain a query string.
        /// </summary>
        public string ReverseGeocodingApi
        {
            get
            {
                string apiUrl =$"https://api.map.baidu.com/reverse_geocoding/v3/?ak={baiduAPIKey}";
                return StandardToolFactory.ToolInstanst.GetAppSetting("BaiduMap_ReverseGeocodingAPI") ?? apiUrl;
            }
        }

        public string GeocodingApi
        {
            get
            {
                string apiUrl = $"https://api.map.baidu.com/geocoding/v3/?ak={baiduAPIKey}";
                return StandardToolFactory.ToolInstanst.GetAppSetting("BaiduMap_GeocodingAPI") ?? apiUrl;
            }
        }

        public string GoogleApi
        {
            get
            {
                string apiUrl = $"https://maps.googleapis.com/maps/api/geocode/json?key={googleAPIKey}";

                
                return StandardToolFactory.ToolInstanst.GetAppSetting("GoogleMap_GeocodingAPI") ?? apiUrl;
            }
        }

        public string GeoconvApi
        {
            get
            {
                string apiUrl = $"https://api.map.baidu.com/geoconv/v1/?ak={baiduAPIKey}";

                
                return StandardToolFactory.ToolInstanst.GetAppSetting("BaiduMap_GeoconvAPI") ?? apiUrl;
            }
        }

        public string AmapReverseGeocodingApi
        {
            get
            {
                string apiUrl = $"https://restapi.amap.com/v3/geocode/regeo?key={amapAPIKey}";
                
                return StandardToolFactory.ToolInstanst.GetAppSetting("AmapMap_ReverseGeocodingAPI") ?? apiUrl;
            }
        }

        public string AmapGeocodingApi
        {
            get
            {
                string apiUrl = $"https://restapi.amap.com/v3/geocode/geo?key={amapAPIKey}";
                
                return StandardToolFactory.ToolInstanst.GetAppSetting("AmapMap_GeocodingAPI") ?? apiUrl;
            }
        }

        public string BaiDuRouteMatrixApi
        {
            get
            {
                string apiUrl = $"https://api.map.baidu.com/routematrix/v2/driving?ak={baiduAPIKey}";

                return StandardToolFactory.ToolInstanst.GetAppSetting("BaiduMap_RouteMatrixAPI") ?? apiUrl;
            }
        }

        public string GoogleRouteMatrixApi
        {
            get
            {
                string apiUrl = $"https://maps.googleapis.com/maps/api/distancematrix/json?key={googleAPIKey}";

                return StandardToolFactory.ToolInstanst.GetAppSetting("GoogleMap_RouteMatrixAPI") ?? apiUrl;
            }
        }

        public string AmapRouteMatrixApi
        {
            get
            {
                string apiUrl = $"https://restapi.amap.com/v5/direction/driving?key={amapAPIKey}";
                
                return StandardToolFactory.ToolInstanst.GetAppSetting("AmapMap_RouteMatrixAPI") ?? apiUrl;
            }
        }

        /// <summary>
        /// 根据详细地址获取百度坐标
        /// </summary>
        /// <param name="country"></param>
        /// <param name="city"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        public BResult GetLocationByAddress(string country, string city, string address)
        {
            // The Chinese route is taken for a Chinese-language session, or when country contains
            // "中国" or "中华". So a Chinese address goes to Baidu or AMap even for an
            // English-language user, with city passed separately.
            if (isZh_cn || country.Contains("中国") || country.Contains("中华"))
            {
                if(coorType == "AMAP")
                    return AmapLocationByAddress(address, city);

                return BaiduLocationByAddress(address, city);
            }
            else
            {
                // Google gets country and address joined with no separator. For country "Japan",
                // address "Main St 1" and city "Tokyo", the first query is "JapanMain St 1". If
                // that status isn't 0 and city is non-empty, a second query "JapanTokyo" is tried.
                // Whichever result came last is returned, success or not.
                var result = GoogleLocationByAddress(country + address);

                if (result.status == 0)
                {
                    return result;
                }
                if (!string.IsNullOrEmpty(city))
                {
                    result = GoogleLocationByAddress(country + city);
                    if (result.status == 0)
                    {
                        return result;
                    }
                }
                return result;
            }

        }


        /// <summary>
        /// 根据详细地址获取百度坐标
        /// </summary>
        /// <param name="address">和城市组合，目前用户系统为地址+isp方式</param>
        /// <returns></returns>
        public BResult GetLocationByAddress(string address)
        {
            // Unlike the three-argument overload, routing here depends only on the session
            // language. There is no country check and no city fallback.
            if (isZh_cn)
            {
                if (coorType == "AMAP")
                    return AmapLocationByAddress(address);

                return BaiduLocationByAddress(address);
            }
            else
            {
                return GoogleLocationByAddress(address);
            }

        }

        /// <summary>
        /// 根据详细地址获取百度坐标
        /// </summary>
        /// <param name="address">和城市组合，目前用户系统为地址+isp方式</param>
        /// <returns></returns>
        private BResult BaiduLocationByAddress(string address, string city = "")
        {
            try
            {
                // Addresses over 50 characters are cut to their first 50 before the request, and
                // both the original and the cut value are logged. A 65-character address loses its
                // last 15. Null or empty addresses skip this and go out as an empty parameter.
                if (!string.IsNullOrEmpty(address))
                {
                    if (address.Length > 50)
                    {

                        LogEx.LogInfo($"地址超过过50个字符：{address},截取后值为：{address.Substring(0, 50)}");
                        address = address.Substring(0, 50);
                    }
                }
                // The request asks for a reply wrapped in showLocation(...), which is why the body
                // is unwrapped with a regex below instead of being parsed directly.
                var getUrl = $"{GeocodingApi}&address={System.Web.HttpUtility.UrlEncode(address)}&city={System.Web.HttpUtility.UrlEncode(city)}&output=json&callback=showLocation";
                httpResult = httpHeler.GetHtml(new HttpItem { URL = getUrl, Method = "GET", Timeout = 20000, ResultType = ResultType.String });
                var txt = httpResult.Html;

                LogEx.LogInfo($"百度解析地址API=>请求地址:{address};城市:{city};返回值:{txt}");

                // The lazy group stops at the first "})", which in a well-formed reply is the
                // outer closing brace followed by the paren. So the group holds the object body
                // without its outer braces, and they are added back before deserializing.
                // Singleline isn't set, so "." doesn't cross a line break and the wrapped body
                // must be on one line to match.
                string reg = @"showLocation\(\{(?<json>.*?)\}\)";  //匹配第一个大括号里的内容    
                Match jsonStr = Regex.Match(txt, reg, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
                if (jsonStr.Success)
                {
                    return JsonConvert.DeserializeObject<BResult>("{"+ jsonStr.Groups["json"].Value + "}");
                }

            }
            catch (Exception ex)
            {
                LogEx.LogError(ex);
                return new BResult { status = -1, message = ex.Message };
            }

            // Reached when the reply doesn't match the callback pattern. The message text goes
            // through WebUI.C.R.
            return new BResult { status = -1, message = Allevik.FrameWorkCore.WebUI.C.R("坐标查询失败") };
        }

        /// <summary>
        ///  根据详细地址获取谷歌坐标
        /// </summary>
        /// <param name="address"> 和城市组合，目前用户系统为地址+isp方式</param>
        /// <returns></returns>
        private BResult GoogleLocationByAddress(string address)
        {
            BResult result = new BResult();
            result.status = -1;
            try
            {
                // Commas become spaces before URL encoding, so "1 Main St, Springfield" is sent as
                // "1 Main St  Springfield".
                string getUrl = string.Format(GoogleApi + "&address={0}", System.Web.HttpUtility.UrlEncode(address.Replace(",", " ")));

                var resultString = httpHeler.GetHtml(new HttpItem
                {
                    URL = getUrl,
                    Method = "GET",
                    Timeout = 20000,
                    ResultType = ResultType.String
                }).Html;

                LogEx.LogInfo("谷歌解析地址API返回HTML：" + resultString);

                if (!string.IsNullOrEmpty(resultString))
                {
                    var jobj = JObject.Parse(resultString);

                    var status = Response.GetJobjectFirstValue("status", jobj);
                    // Only "OK" counts as success. It sets status 0 and returns as soon as a
                    // location token is found, with lat, lng and formatted_address copied as
                    // strings.
                    if (status.ToString() == "OK")
                    {
                        result.status = 0;
                        result.message = status.ToString();
                        var locationtoken = Response.GetJobjectFirstValue("location", jobj);
                        if (locationtoken != null)
                        {
                            var lat = locationtoken.SelectToken("lat");
                            var lng = locationtoken.SelectToken("lng");

                            

                            result.result = new BResultParameter();
                            result.result.location = new BLocation { lat = lat.ToString(), lng = lng.ToString() };
                            result.result.formatted_address = Response.GetJobjectFirstValue("formatted_address", jobj).ToString();

                            return result;
                        }
                    }
                    else
                    {
                        result.message = status.ToString();
                    }
                }

            }
            catch (Exception ex)
            {
                LogEx.LogError(ex);
                return new BResult { status = -1, message = ex.Message };
            }

            // Any path that doesn't return inside the OK branch ends here with a new failure
            // result. That includes a non-OK status and an empty body. The caller sees "坐标查询失败",
            // not the status text stored in result above.
            return new BResult { status = -1, message = "坐标查询失败" };
        }

        private BResult AmapLocationByAddress(string address, string city = "")
        {
            BResult result = new BResult();
            try
            {
                // No length cut here, unlike the Baidu path. Address and city are URL-encoded, and
                // the reply is plain JSON parsed directly.
                var getUrl = $"{AmapGeocodingApi}&address={System.Web.HttpUtility.UrlEncode(address)}&city={System.Web.HttpUtility.UrlEncode(city)}&output=JSON";
                httpResult = httpHeler.GetHtml(new HttpItem { URL = getUrl, Method = "GET", Timeout = 20000, ResultType = ResultType.String });
                var txt = httpResult.Html;

                LogEx.LogInfo($"高德解析地址API=>请求地址:{address};城市:{city};返回值:{txt}");

                var jobj = JObject.Parse(txt);

                var status = Response.GetJobjectFirstValue("status", jobj)?.ToString();
                var info = Response.GetJobjectFirstValue("info", jobj)?.ToString();

                // AMap reports success as the string "1". Anything else, including a missing
                // status, returns -1 with AMap's info text as the message.
                if (status == "1")
                {
                    // Missing fields can arrive as empty arrays, whose ToString is "[]". Replace
                    // turns those into empty strings, and the same applies to every field read
                    // below.
                    var formatted_address = Response.GetJobjectFirstValue("formatted_address", jobj)?.ToString()?.Replace("[]", "");

                    // Only the first geocode match is used. Country, province, city and district
                    // come from it. Street, number and level are looked up with
                    // GetJobjectFirstValue on the whole reply.
                    var geocodes = Response.GetJobjectFirstValue("geocodes", jobj)?.FirstOrDefault();
                    // location arrives as "lng,lat", so index 0 is longitude: "116.48,39.99" gives
                    // lng "116.48" and lat "39.99".
                    var gLocation = geocodes?.SelectToken("location")?.ToString().Split(",");
                    var country = geocodes.SelectToken("country")?.ToString()?.Replace("[]", "");
                    var province = geocodes.SelectToken("province")?.ToString()?.Replace("[]", "");
                    var city2 = geocodes.SelectToken("city")?.ToString()?.Replace("[]", "");
                    var district = geocodes.SelectToken("district")?.ToString()?.Replace("[]", "");
                    var street = Response.GetJobjectFirstValue("street", jobj)?.ToString()?.Replace("[]", "");
                    var number = Response.GetJobjectFirstValue("number", jobj)?.ToString()?.Replace("[]", "");
                    var level = Response.GetJobjectFirstValue("level", jobj)?.ToString()?.Replace("[]", "");


                    result.status = 0;
                    result.message = info;
                    result.result = new BResultParameter
                    {
                        addressComponent = new BAddressComponent
                        {
                            country = country,
                            province = province,
                            city = city2,
                            district = district,
                            street = street,
                            street_number = number
                        },
                        location = new BLocation { lng = gLocation[0], lat = gLocation[1] },
                        level = level,
                        formatted_address = formatted_address
                    };
                }
                else
                {
                    result.status = -1;
                    result.message = info;
                }

                return result;
            }
            catch (Exception ex)
            {
                LogEx.LogError(ex);
                return new BResult { status = -1, message = ex.Message };
            }
        }

        /// <summary>
        /// 根据坐标获取地址
        /// </summary>
        /// <param name="lat">纬度</param>
        /// <param name="lnt">经度</param>
        /// <returns></returns>
        public BResult GetLocationByCoordinate(string lat, string lnt)
        {
            // Same provider choice as the one-argument address lookup: AMap or Baidu for a
            // Chinese-language session, Google otherwise.
            if (isZh_cn)
            {
                if(coorType == "AMAP")
                    return AmapLocationByCoordinate(lat, lnt);

                return BaiduLocationByCoordinate(lat, lnt);
            }
            else
            {
                return googleLocationByCoordinate(lat, lnt);
            }
        }

        /// <summary>
        /// 根据坐标获取地址
        /// </summary>
        /// <param name="lat">纬度</param>
        /// <param name="lnt">经度</param>
        /// <returns></returns>
        public BResult GetLocationByCoordinateV3(string lat, string lnt)
        {
            // Plain alias for GetLocationByCoordinate, with the same routing.
            return GetLocationByCoordinate(lat, lnt);
        }

        /// <summary>
        /// 百度地图 地址解析服务
        /// </summary>
        /// <param name="lat">纬度</param>
        /// <param name="lnt">经度</param>
        /// <returns></returns>
        private BResult BaiduLocationByCoordinate(string lat, string lnt)
        {
            try
            {
                // Baidu takes "lat,lng", so lat "39.9" and lnt "116.4" become location=39.9,116.4.
                // The reply is wrapped in renderReverse(...) and is unwrapped the same way as in
                // BaiduLocationByAddress.
                string locations = lat + "," + lnt;
                string getUrl = ReverseGeocodingApi + string.Format("&callback=renderReverse&location={0}&output=json&pois=1&latest_admin=1&extensions_town=true", locations);
                httpResult = httpHeler.GetHtml(new HttpItem { URL = getUrl, Method = "GET", ResultType = ResultType.String });
                string txt = httpResult.Html;

                LogEx.LogInfo("百度解析地址API返回HTML：" + txt);

                string reg = @"renderReverse\(\{(?<json>.*?)\}\)";
                Match jsonStr = Regex.Match(txt, reg, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
                if (jsonStr.Success)
                {
                    return JsonConvert.DeserializeObject<BResult>("{" + jsonStr.Groups["json"].Value + "}");
                }

            }
            catch (Exception ex)
            {
                LogEx.LogError(ex);
                return new BResult { status = -1, message = ex.Message };
            }

            // Reached only when the reply doesn't match renderReverse({...}).
            return new BResult { status = -1, message = "坐标查询失败" };
        }

        /// <summary>
        /// 谷歌解析
        /// </summary>
        /// <param name="lat"></param>
        /// <param name="lnt"></param>
        /// <returns></returns>
        private BResult googleLocationByCoordinate(string lat, string lnt)
        {
            BResult result = new BResult();
            result.status = -1;

            try
            {
                //Google返回结果中的json数据类型代表的含义
                //json[“status”]   返回状态
                //json[“results”] 搜索结果数组
                //搜索结果的数组数据类型：
                //　　results[“geometry”][“location”][“lat]”. 地址经度
                //　　results[“geometry”][“location”][“lng”]  地址纬度。
                //　　results[“formatted_address”]  格式化后的地址
                //　　results[“address_components”]  数组 地易组成
                //　　results[“address_components”][“types”] （array indicating the type of the address component） 地址类型，返回类型如【“premise”,”street_number”】

                string geturl = GoogleApi + "&latlng={0}";
                // Google takes latlng in "lat,lng" order, the same order the parameters arrive in.
                string points = lat + "," + lnt;
                httpResult = httpHeler.GetHtml(new HttpItem { URL = string.Format(geturl, points), Method = "GET", ResultType = ResultType.String });
                string txt = httpResult.Html;
                LogEx.LogInfo("谷歌解析地址API返回HTML：" + txt);

                var jobj = JObject.Parse(txt);
                if (jobj == null)
                    return null;

                // The message is always the status text. Status becomes 0 only for "OK"; any other
                // value returns -1 with that text.
                var status = Response.GetJobjectFirstValue("status", jobj);
                result.message = status.ToString();

                if (status.ToString() == "OK")
                {
                    result.status = 0;

                    var jarray = Response.GetJobjectFirstValue("results", jobj);

                    if (jarray != null)
                    {
                        // address_components, location and formatted_address are each found with
                        // Response helpers over the whole reply, not from a chosen entry of
                        // results. The location starts empty and gets lat and lng only when both
                        // are found.
                        var address_components = Response.GetJobjectFirstValue("address_components", jobj);

                        var m = Response.FindToken(jarray, "location");

                        var formatted_address = Response.GetJobjectFirstValue("formatted_address", jobj);

                        result.result = new BResultParameter();
                        result.result.formatted_address = formatted_address.ToString();
                        result.result.addressComponent = new BAddressComponent();
                        result.result.location = new BLocation();

                        if (m != null)
                        {
                            var lat2 = Response.FindToken(m, "lat");
                            var lng = Response.FindToken(m, "lng");


                            if (lat2 != null && lng != null)
                            {
                                result.result.location.lat = lat2.ToString();
                                result.result.location.lng = lng.ToString();
                            }
                        }

                        // For each address component, a new list is made before every FindToken
                        // call so tokens from one search can't mix with the previous one. The
                        // first collected long_name becomes the value, and the collected types are
                        // applied by SetValueByType. A later component with the same type
                        // overwrites an earlier one.
                        List<JToken> ljt = new List<JToken>();

                        var ac = address_components.Children();
                        if (ac.Any())
                        {
                            foreach (var a in ac)
                            {
                                ljt = new List<JToken>();
                                string long_name = null;

                                Response.FindToken(a, "long_name", ref ljt);

                                if (ljt != null && ljt.Count > 0)
                                {
                                    long_name = ljt[0].ToString();
                                }

                                ljt = new List<JToken>();
                                Response.FindToken(a, "types", ref ljt);

                                if (ljt != null && ljt.Count > 0)
                                {
                                    SetValueByType(result.result, long_name, ljt);
                                }
                            }
                        }

                    }
                }

                return result;

            }
            catch (Exception ex)
            {
                LogEx.LogError(ex);
                return new BResult { status = -1, message = ex.Message };
            }
        }

        /// <summary>
        /// 高德解析
        /// </summary>
        /// <param name="lat"></param>
        /// <param name="lnt"></param>
        /// <returns></returns>
        private BResult AmapLocationByCoordinate(string lat, string lnt)
        {
            BResult result = new BResult();
            try
            {
                //https://lbs.amap.com/api/webservice/guide/api/georegeo
                //接口需要经度在前，纬度在后，逗号分隔
                string locations = lnt + "," + lat;
                // AMap wants "lng,lat", so lat "39.9" and lnt "116.4" become location=116.4,39.9.
                string getUrl = AmapReverseGeocodingApi + string.Format("&location={0}&output=JSON&extensions=base&batch=false", locations);
                httpResult = httpHeler.GetHtml(new HttpItem { URL = getUrl, Method = "GET", ResultType = ResultType.String });
                string txt = httpResult.Html;

                LogEx.LogInfo($"高德解析地址API返回HTML：{txt}");

                var jobj = JObject.Parse(txt);
                var status = Response.GetJobjectFirstValue("status", jobj)?.ToString();
                var info = Response.GetJobjectFirstValue("info", jobj)?.ToString();

                if (status == "1")
                {
                    var regeocode = Response.GetJobjectFirstValue("regeocode", jobj);

                    // Same "[]" stripping as the address lookup. Street and number are nested
                    // under addressComponent.streetNumber.
                    var formatted_address = regeocode.SelectToken("formatted_address")?.ToString()?.Replace("[]", "");

                    var addressComponent = regeocode?.SelectToken("addressComponent");

                    var country = addressComponent.SelectToken("country")?.ToString()?.Replace("[]", "");
                    var province = addressComponent.SelectToken("province")?.ToString()?.Replace("[]", "");
                    var city = addressComponent.SelectToken("city")?.ToString()?.Replace("[]", "");
                    var district = addressComponent.SelectToken("district")?.ToString()?.Replace("[]", "");

                    var streetNumber = addressComponent.SelectToken("streetNumber");
                    var street = streetNumber.SelectToken("street")?.ToString()?.Replace("[]", "");
                    var number = streetNumber.SelectToken("number")?.ToString()?.Replace("[]", "");

                    // The returned location repeats the input coordinates; coordinates in the
                    // reply are not read.
                    result.status = 0;
                    result.message = info;
                    result.result = new BResultParameter
                    {
                        addressComponent = new BAddressComponent
                        {
                            country = country,
                            province = province,
                            city = city,
                            district = district,
                            street = street,
                            street_number = number
                        },
                        location = new BLocation { lng = lnt, lat = lat },
                        formatted_address = formatted_address
                    };
                }
                else
                {
                    result.status = -1;
                    result.message = info;
                }

                return result;

            }
            catch (Exception ex)
            {
                LogEx.LogError(ex);
                return new BResult { status = -1, message = ex.Message };
            }
        }

        /// <summary>
        /// Applies one component's long_name to every type in types, flattening one level of
        /// nesting. A types list holding ["locality","political"] calls SetValue with "locality",
        /// which sets city, and with "political", which matches no case and changes nothing.
        /// </summary>
        private void SetValueByType(BResultParameter p, string long_name, List<JToken> types)
        {
            if (types == null || types.Count < 1)
                return;

            foreach (var t in types)
            {
                if (t.Type == JTokenType.Array)
                {
                    var jc = t.Children();

                    foreach (var j in jc)
                    {
                        SetValue(p, long_name, j);
                    }

                    continue;
                }

                SetValue(p, long_name, t);
            }
        }

        private void SetValue(BResultParameter p, string long_name, JToken jt)
        {
            // Maps Google component types onto BAddressComponent fields. "China" is stored as
            // "中国", and postal_code is stored in country_code. Types not listed change nothing.
            switch (jt.ToString())
            {
                case "country":
                    if (long_name == "China")
                    {
                        p.addressComponent.country = "中国";
                    }
                    else
                    {
                        p.addressComponent.country = long_name;
                    }
                    break;
                case "administrative_area_level_1":
                    p.addressComponent.province = long_name;
                    break;
                case "locality":
                    p.addressComponent.city = long_name;
                    break;
                case "sublocality":
                    p.addressComponent.district = long_name;
                    break;
                case "route":
                    p.addressComponent.street = long_name;
                    break;
                case "street_number":
                    p.addressComponent.street_number = long_name;
                    break;
                case "postal_code":
                    p.addressComponent.country_code = long_name;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 计算两点之间的距离
        /// </summary>
        /// <param name="lat"></param>
        /// <param name="lnt"></param>
        /// <returns></returns>
        public RMApiResult GetRouteMatrixByLatAndLng(string lat, string lnt, string tactics = "11")
        {
            RMApiResult result;

            // Switches on CoorType, so AMap routing needs both a Chinese-language session and
            // coorType "AMAP". lat and lnt are used as origins and destinations. tactics is sent
            // to Baidu as tactics, to Google as avoid and to AMap as strategy, with the same
            // default in every case.
            switch (CoorType)
            {
                case "Baidu":
                    result = BaiduRouteMatrixByLatAndLng(lat, lnt, tactics);
                    break;
                case "AMAP":
                    result = AmapRouteMatrixByLatAndLng(lat, lnt, tactics);
                    break;
                case "Google":
                    result = googleRouteMatrixByLatAndLng(lat, lnt, tactics);
                    break;
                default:
                    result = new RMApiResult { status = -1, message = "未知地图类型" };
                    break;
            }

            return result;
        }

        private RMApiResult BaiduRouteMatrixByLatAndLng(string lat, string lnt, string tactics)
        {
            try
            {
                //相同查询条件的地图api数据，缓存一小时，避免同一个发货单状态变更多次调用百度地图api，极大耗费api请求额度
                ICache cache = CacheManager.GetCache();
                // The key is a plain concatenation: lat "39.9,116.4", lnt "31.2,121.5" and tactics
                // "11" give "39.9,116.431.2,121.511".
                string cacheKey = lat + lnt + tactics;
                // A hit returns the cached body deserialized and skips the HTTP call.
                var _cacheValue = cache.Get<string>(cacheKey);
                if (_cacheValue != null)
                {
                    return JsonConvert.DeserializeObject<RMApiResult>(_cacheValue);
                }

                //产品_路线规划与导航 ： http://lbsyun.baidu.com/index.php?title=webapi/direction-api-v2
                string getUrl = BaiDuRouteMatrixApi + $"&output=json&tactics=" + tactics + "&origins=" + lat + "&destinations=" + lnt;

                // lat and lnt are appended as origins and destinations without URL encoding.
                httpResult = httpHeler.GetHtml(new HttpItem { URL = getUrl, Method = "GET", ResultType = ResultType.String });
                var txt = httpResult.Html;

                LogEx.LogInfo("百度解析地址API返回HTML：" + txt);

                var result = JsonConvert.DeserializeObject<RMApiResult>(txt);

                // The raw body is cached only when it deserializes with a success status.
                // Error responses and parse errors are kept out of the cache.
                if (result != null && result.status == 0)
                {
                    cache.Add<string>(cacheKey, httpResult.Html, DateTime.Now.AddHours(1));
                }

                return result;
            }
            catch (Exception ex)
            {
                LogEx.LogError(ex);
                // httpResult is the instance field. If the failure comes before this request's
                // response is stored, the appended text is from an earlier call on the instance,
                // or empty if there was none.
                return new RMApiResult { status = -1, message = ex.Message + httpResult?.Html };
            }

        }

        private RMApiResult googleRouteMatrixByLatAndLng(string lat, string lnt, string tactics)
        {
            RMApiResult result = new RMApiResult();
            result.status = -1;
            JToken status = null;
            try
            {
                // Origins and destinations go out as given, with metric units, and tactics is sent
                // as avoid.
                string getUrl = GoogleRouteMatrixApi + $"&units=metric&origins=" + lat + "&destinations=" + lnt + "&avoid=" + tactics;

                httpResult = httpHeler.GetHtml(new HttpItem { URL = getUrl, Method = "GET", ResultType = ResultType.String });
                string txt = httpResult.Html;
                LogEx.LogInfo("谷歌解析地址API返回HTML：" + txt);

                var jobj = JObject.Parse(txt);

                status = Response.GetJobjectFirstValue("status", jobj);

                if (status.ToString() == "OK")
                {
                    result.status = 0;
                    result.message = status.ToString();
                    result.result = new List<result>();

                    // Every element of every row is appended in row order. So 2 origins and 3
                    // destinations give 6 results, with origin 0's three first. Which destination
                    // an entry belongs to is known only by its position.
                    var jarray = Response.GetJobjectValues("rows", jobj);

                    if (jarray != null)
                    {
                        int arr = jarray.Count();

                        if (arr > 0)
                        {
                            for (int a = 0; a < arr; a++)
                            {
                                var jArray = jarray[a]["elements"];

                                if (jArray != null && jArray.HasValues)
                                {
                                    var jvl = jArray.Children();

                                    if (jvl.Any())
                                    {
                                        foreach (var j in jvl)
                                        {
                                            // Each element is deserialized on its own into result
                                            // with the framework's JsonEx converter.
                                            var m = Allevik.FrameWorkCore.JsonEx.JsonConvert.DeserializeObject<result>(j.ToString());

                                            result.result.Add(m);
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
                else
                {
                    result.message = status == null ? "error" : status.ToString();
                    result.status = -1;
                }

                return result;

            }
            catch (Exception ex)
            {
                LogEx.LogError(ex);
                return new RMApiResult { status = -1, message = ex.Message };
            }
        }

        private RMApiResult AmapRouteMatrixByLatAndLng(string origin, string destination, string strategy)
        {
            RMApiResult result = new RMApiResult();
            try
            {
                // Each "|"-separated point arrives as "lat,lng" and is swapped to "lng,lat":
                // "39.9,116.4|31.2,121.5" becomes "116.4,39.9|121.5,31.2". A point without a comma
                // makes po[1] throw, and the catch turns that into a -1 result.
                if (!string.IsNullOrWhiteSpace(origin))
                {
                    var origins = new List<string>();
                    var os = origin.Split("|", StringSplitOptions.RemoveEmptyEntries);
                    foreach (var o in os)
                    {
                        var po = o.Split(",", StringSplitOptions.RemoveEmptyEntries);
                        origins.Add(po[1] + "," + po[0]);
                    }
                    origin = String.Join("|", origins);
                }

                // Only the first destination point is kept, swapped the same way:
                // "22.5,114.1|30.6,114.3" becomes "114.1,22.5".
                if (!string.IsNullOrWhiteSpace(destination))
                {
                    var destinations = destination.Split("|", StringSplitOptions.RemoveEmptyEntries)[0];
                    var pd = destinations.Split(",", StringSplitOptions.RemoveEmptyEntries);
                    destination = pd[1] + "," + pd[0];
                }

                //高德驾车路线规划接口
                //https://lbs.amap.com/api/webservice/guide/api/direction#driving
                string getUrl = AmapRouteMatrixApi + $"&output=JSON&ferry=1&show_fields=cost&origin=" + origin + "&destination=" + destination + "&strategy=" + strategy;

                // The first request allows ferries (ferry=1). If its status isn't "1", the same
                // route is requested again with ferry=0, and only the second reply's status and
                // info are used.
                httpResult = httpHeler.GetHtml(new HttpItem { URL = getUrl, Method = "GET", ResultType = ResultType.String });
                var jobj = JObject.Parse(httpResult.Html);

                var status = Response.GetJobjectFirstValue("status", jobj)?.ToString();
                var info = Response.GetJobjectFirstValue("info", jobj)?.ToString();

                //查询返回此状态，不使用轮渡；
                if (status != "1")
                {
                    LogEx.LogInfo($"轮渡参数ferry设置为0,再次请求高德地图路线规划API");

                    getUrl = AmapRouteMatrixApi + $"&output=JSON&ferry=0&show_fields=cost&origin=" + origin + "&destination=" + destination + "&strategy=" + strategy;
                    httpResult = httpHeler.GetHtml(new HttpItem { URL = getUrl, Method = "GET", ResultType = ResultType.String });
                    jobj = JObject.Parse(httpResult.Html);

                    status = Response.GetJobjectFirstValue("status", jobj)?.ToString();
                    info = Response.GetJobjectFirstValue("info", jobj)?.ToString();
                }

                // When the status is still not "1" after the retry, the call returns -1 with
                // AMap's info text.
                if (status != "1")
                {
                    result.status = -1;
                    result.message = info;
                }
                else
                {
                    var jarray = Response.GetJobjectFirstValue("paths", jobj);

                    result.status = 0;
                    result.message = info;
                    List<result> list = new List<result>();

                    // Adds one result per returned path, with distance and cost.duration each
                    // stored as text and as a decimal. A path missing either value makes
                    // decimal.Parse throw, so the whole call returns -1 through the catch.
                    foreach (var j in jarray)
                    {
                        var distance = j.SelectToken("distance")?.ToString()?.Replace("[]", "");
                        var duration = j.SelectToken("$.cost.duration")?.ToString()?.Replace("[]", "");

                        list.Add(new result
                        {
                            distance = new distance { text = distance, value = decimal.Parse(distance) },
                            duration = new duration { text = duration, value = decimal.Parse(duration) }
                        });
                    }

                    result.result = list;
                }
                return result;

            }
            catch (Exception ex)
            {
                LogEx.LogError(ex);
                return new RMApiResult { status = -1, message = ex.Message };
            }
        }

        /// <summary>
        /// Converts a point through the Baidu conversion endpoint, sending coords as "lnt,lat": lat
        /// "22.5" and lnt "114.1" give coords=114.1,22.5. Unlike the other request methods it has
        /// no try/catch, so exceptions from the request or from deserializing reach the caller.
        /// </summary>
        public BConvertResult ConvertGooglePoint(string lat, string lnt)
        {
            httpResult = httpHeler.GetHtml(new HttpItem
            {
                URL = GeoconvApi + string.Format("&coords={0},{1}&from=1&to=5", lnt, lat),
                Method = "GET",
                ResultType = ResultType.String
            });

            // The body is deserialized only for HTTP 200 with a non-empty body. Otherwise the
            // result is status -1 with no message. A 200 reply still carries the service's own
            // status, which callers need to check.
            if (httpResult.StatusCode == HttpStatusCode.OK
               && !string.IsNullOrEmpty(httpResult.Html))
            {
                return JsonConvert.DeserializeObject<BConvertResult>(httpResult.Html);
            }

            return new BConvertResult { status = -1 };
        }
    }

    /// <summary>
    /// 通用包装类 用来在任何需要指定类型的地方 调用非该类型的对象 一个类型包装
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Serializable]
    public class ComboxClass<T>
    {
        /// <summary>
        /// Backing field for v1. The class just carries one value of any type, read and written
        /// through v1.
        /// </summary>
        private T _v;

        public T v1
        {
            get { return _v; }
            set { _v = value; }
        }
    }

    /// <summary>
    /// 通用包装类 用来在任何需要指定类型的地方 调用非该类型的对象 二个类型包装
    /// </summary>
    /// <typeparam name="T1"></typeparam>
    /// <typeparam name="T2"></typeparam>
    [Serializable]
    public class ComboxClass<T1, T2>
    {
        /// <summary>
        /// Each value sits in its own private field behind a plain get/set property, with no checks
        /// on what is stored.
        /// </summary>
        private T1 _v1;

        public T1 v1
        {
            get { return _v1; }
            set { _v1 = value; }
        }

        private T2 _v2;

        public T2 v2
        {
            get { return _v2; }
            set { _v2 = value; }
        }
    }

    /// <summary>
    /// 通用包装类 用来在任何需要指定类型的地方 调用非该类型的对象 三个类型包装
    /// </summary>
    /// <typeparam name="T1"></typeparam>
    /// <typeparam name="T2"></typeparam>
    /// <typeparam name="T3"></typeparam>
    [Serializable]
    public class ComboxClass<T1, T2, T3>
    {
        /// <summary>
        /// Same pattern with a third slot, v3. SetAPIKey reads the configured map keys through
        /// members named v1, v2 and v3.
        /// </summary>
        private T1 _v1;

        public T1 v1
        {
            get { return _v1; }
            set { _v1 = value; }
        }

        private T2 _v2;

        public T2 v2
        {
            get { return _v2; }
            set { _v2 = value; }
        }

        private T3 _v3;

        public T3 v3
        {
            get { return _v3; }
            set { _v3 = value; }
        }
    }
}
