using Allevik.FrameWorkCore.Log;
using System;

namespace Allevik.FrameWorkCore.WCFEx.ToApi.Client
{
    /// <summary>
    /// Remote IP 信息
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IRemoteServiceInfo<T> : IDisposable
    {
        /// <summary>
        /// 关闭
        /// </summary>
        void Close();
        /// <summary>
        /// 服务对象
        /// </summary>
        T Service { get; set; }
    }
}
