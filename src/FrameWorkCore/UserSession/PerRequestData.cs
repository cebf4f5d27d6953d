/*
 * Holds a dictionary in an AsyncLocal so each async flow started after Begin sees the same
 * per-request values; call-context values are passed through to CallContext.
 */
using System.Collections.Concurrent;
using System.Threading;

namespace Allevik.FrameWorkCore.UserSession
{
    /// <summary>
    /// 每个请求一份的数据；启动代码在每个请求开始时调用 Begin
    /// </summary>
    public static class PerRequestData
    {
        private static readonly AsyncLocal<ConcurrentDictionary<string, object>> items = new AsyncLocal<ConcurrentDictionary<string, object>>();

        /// <summary>
        /// Without Begin, a dictionary is created lazily in the current flow only, so a caller
        /// higher up does not see it.
        /// </summary>
        private static ConcurrentDictionary<string, object> Items => items.Value ??= new ConcurrentDictionary<string, object>();

        public static void Begin() => items.Value = new ConcurrentDictionary<string, object>();

        public static object GetValue(string key) => Items.TryGetValue(key, out object value) ? value : null;

        public static void SetValue(string key, object value) => Items[key] = value;

        public static object GetCallContextValue(string name) => CallContext.LogicalGetData(name);

        public static void SetCallContextValue(string name, object value) => CallContext.LogicalSetData(name, value);
    }
}
