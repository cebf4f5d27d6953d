/*
 * Keeps one AsyncLocal per name, created on first set, so values flow into later async calls but
 * changes made in a child flow do not reach the caller; unknown names read as null.
 */
using System.Collections.Concurrent;
using System.Threading;

namespace Allevik.FrameWorkCore.UserSession
{
    /// <summary>
    /// 随异步流传递的逻辑上下文数据
    /// </summary>
    public static class CallContext
    {
        private static readonly ConcurrentDictionary<string, AsyncLocal<object>> state = new ConcurrentDictionary<string, AsyncLocal<object>>();

        public static void LogicalSetData(string name, object data) => state.GetOrAdd(name, _ => new AsyncLocal<object>()).Value = data;

        public static object LogicalGetData(string name) => state.TryGetValue(name, out AsyncLocal<object> data) ? data.Value : null;
    }
}
