/*
 * Pairs a service object with the API URL given at construction. Dispose and Close are empty, so
 * releasing this holder frees nothing.
 */
namespace Allevik.FrameWorkCore.WCFEx.ToApi.Client.RemotingApi.Api
{
    /// <summary>
    /// 远程 Api方式 的服务信息
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ApiServerInfo<T> : IRemoteServiceInfo<T>
    {
        internal readonly string _Url;
        public T Service { get; set; }
        public ApiServerInfo(string apiUrl)
        {
            _Url = apiUrl;
        }
        public void Dispose() { }
        public void Close() { }
    }
}
