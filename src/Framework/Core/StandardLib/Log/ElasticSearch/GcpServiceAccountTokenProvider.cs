/*
 * Supplies an OAuth access token cached in static fields for the whole process. An unlocked check
 * returns a still-valid token. Otherwise the lock is taken and the check repeated, so only one
 * thread refreshes. The token comes from GOOGLE_OAUTH_ACCESS_TOKEN when that is set, and otherwise
 * from the compute metadata server. The server's JSON reply is read with regular expressions, and
 * the HTTP call blocks the caller.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Allevik.FrameWorkCore.WebUI;

namespace Allevik.Framework.Core.StandardLib.Log.ElasticSearch
{
    internal static class GcpServiceAccountTokenProvider
    {
        private const string MetadataTokenEndpoint = "http://metadata.google.internal/computeMetadata/v1/instance/service-accounts/default/token";
        /// <summary>
        /// One client is shared by all refreshes, with a 5-second timeout per request.
        /// </summary>
        private static readonly HttpClient _HttpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
        private static readonly object _SyncRoot = new object();
        private static string _AccessToken;
        private static DateTimeOffset _ExpiresAt;

        public static string GetAccessToken()
        {
            if (IsTokenValid())
            {
                return _AccessToken;
            }

            lock (_SyncRoot)
            {
                if (IsTokenValid())
                {
                    return _AccessToken;
                }

                var environmentAccessToken = Environment.GetEnvironmentVariable("GOOGLE_OAUTH_ACCESS_TOKEN");
                if (!string.IsNullOrWhiteSpace(environmentAccessToken))
                {
                    _AccessToken = environmentAccessToken;
                    // A token from the environment is kept for 30 minutes, so it is reread about
                    // every 29 minutes given the one-minute validity margin.
                    _ExpiresAt = DateTimeOffset.UtcNow.AddMinutes(30);
                    return _AccessToken;
                }

                using (var request = new HttpRequestMessage(HttpMethod.Get, MetadataTokenEndpoint))
                {
                    request.Headers.Add("Metadata-Flavor", "Google");
                    using (var response = _HttpClient.SendAsync(request).GetAwaiter().GetResult())
                    {
                        var content = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        if (!response.IsSuccessStatusCode)
                        {
                            // The error text carries the numeric status and the raw response body.
                            throw new InvalidOperationException(LocalizedMessage(response.StatusCode, content));
                        }

                        _AccessToken = GetJsonString(content, "access_token");
                        if (string.IsNullOrWhiteSpace(_AccessToken))
                        {
                            throw new InvalidOperationException(C.R("获取Google Service Account Access Token失败"));
                        }

                        // If expires_in is missing, 300 seconds is assumed.
                        var expiresIn = GetJsonInt(content, "expires_in") ?? 300;
                        // Expiry is pulled 60 s early, with a floor of 60 s. For example, 3599
                        // gives 3539 s, and with IsTokenValid's extra minute the token is reused
                        // for about 3479 s; 90 gives 60.
                        _ExpiresAt = DateTimeOffset.UtcNow.AddSeconds(Math.Max(60, expiresIn - 60));
                    }
                }

                return _AccessToken;
            }
        }

        private static bool IsTokenValid()
        {
            // A token is treated as expired one minute before its stored expiry.
            return !string.IsNullOrWhiteSpace(_AccessToken)
                && _ExpiresAt > DateTimeOffset.UtcNow.AddMinutes(1);
        }

        private static string GetJsonString(string json, string name)
        {
            // The captured value runs to the next double quote.
            var match = Regex.Match(json ?? string.Empty, "\"" + Regex.Escape(name) + "\"\\s*:\\s*\"(?<value>[^\"]*)\"", RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                return null;
            }

            return match.Groups["value"].Value;
        }

        private static int? GetJsonInt(string json, string name)
        {
            // Only unsigned digits match; a value too large for int yields null through TryParse.
            var match = Regex.Match(json ?? string.Empty, "\"" + Regex.Escape(name) + "\"\\s*:\\s*(?<value>\\d+)", RegexOptions.IgnoreCase);
            if (!match.Success || !int.TryParse(match.Groups["value"].Value, out var value))
            {
                return null;
            }

            return value;
        }

        private static string LocalizedMessage(HttpStatusCode statusCode, string content)
        {
            return $"{C.R("获取Google Service Account Access Token失败")}: {(int)statusCode} {content}";
        }
    }
}
