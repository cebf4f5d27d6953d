/*
 * Adapts ASP.NET Core's current request to the framework's IAllevikHttpContext, using a static
 * IHttpContextAccessor that ExampleHost.Build assigns. Each member re-reads the accessor's
 * HttpContext on every call. Outside a request, or before the accessor is set, getters return
 * null, false or empty arrays, and setters do nothing instead of throwing. Form data is read only
 * for requests with a form content type.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Allevik.Framework.Core.StandardLib.InternalIOC;

namespace Allevik.FrameWorkCore.Example
{
    /// <summary>
    /// The host's IAllevikHttpContext over IHttpContextAccessor.
    /// </summary>
    public class HostHttpContext : IAllevikHttpContext
    {
        public static IHttpContextAccessor Accessor { get; set; }

        /// <summary>
        /// Null-propagating over both the accessor and its context, so every member can test one
        /// value for "no request".
        /// </summary>
        private static HttpContext Http => Accessor?.HttpContext;

        public bool HasHttpContext() => Http != null;

        public string[] GetAllQueryKeys() => Http?.Request.Query.Keys.ToArray() ?? new string[0];

        /// <summary>
        /// HasFormContentType is checked first because reading Form on a request without a form
        /// content type throws InvalidOperationException.
        /// </summary>
        public string[] GetAllFormKeys() => Http != null && Http.Request.HasFormContentType ? Http.Request.Form.Keys.ToArray() : new string[0];

        public string GetQueryString(string key) => Http?.Request.Query[key];

        public string GetFormString(string key) => Http != null && Http.Request.HasFormContentType ? Http.Request.Form[key].ToString() : null;

        public Stream GetBodyStream() => Http?.Request.Body;

        public string GetCookie(string query) => Http?.Request.Cookies[query];

        public string GetContentType() => Http?.Request.ContentType;

        public void DeleteCookie(string query) => Http?.Response.Cookies.Delete(query);

        public void SetCookie(string key, string value, AllevikCookieOptions options)
        {
            // A null TimeOut leaves Expires unset, which gives a browser-session cookie; otherwise
            // the expiry is now plus TimeOut, so a 30-minute TimeOut set at 10:00 expires at
            // 10:30.
            Http?.Response.Cookies.Append(key, value, new CookieOptions
            {
                Path = options.Path,
                Domain = options.Domain,
                HttpOnly = options.HttpOnly,
                Secure = options.Secure,
                Expires = options.TimeOut.HasValue ? DateTimeOffset.Now.Add(options.TimeOut.Value) : null
            });
        }

        public void SetCookie(string key, string value) => Http?.Response.Cookies.Append(key, value);

        public string GetHost() => Http?.Request.Host.Value;

        public string GetRemoteIpAddress() => Http?.Connection.RemoteIpAddress?.ToString();

        /// <summary>
        /// TryGetValue keeps a missing key from throwing; both a missing key and no request give
        /// null.
        /// </summary>
        public object GetItems(string key) => Http != null && Http.Items.TryGetValue(key, out object value) ? value : null;

        /// <summary>
        /// Returns the application's base directory whether or not a request is in progress.
        /// </summary>
        public string GetWebRootPath() => AppContext.BaseDirectory;

        public void SetItems(string key, object obj)
        {
            // Without a request the value is dropped silently.
            if (Http != null)
            {
                Http.Items[key] = obj;
            }
        }

        public void RemoveItems(string key) => Http?.Items.Remove(key);

        public string GetHeaders(string key) => Http?.Request.Headers[key];

        public bool IsHttps() => Http?.Request.IsHttps ?? false;

        public string GetUserAgent() => GetHeaders("User-Agent");

        public string GetRequestPath() => Http?.Request.Path.Value;

        public bool IsEnableSessionCookie() => true;
    }
}
