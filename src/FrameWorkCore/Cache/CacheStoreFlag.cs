using System;
using System.Collections.Generic;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.WebUI;
using System.Runtime.Serialization.Json;

namespace Allevik.FrameWorkCore.Cache
{
    /// <summary>
    /// 缓存库类型
    /// </summary>
    [Flags]
    public enum CacheStoreFlag
    {
        /// <summary>
        /// 存储在String缓存(默认)
        /// </summary>
        String = 1,
        /// <summary>
        /// 存储在Hash缓存
        /// </summary>
        HashSet = 1 << 1,
        /// <summary>
        /// 同时缓存
        /// </summary>
        Both = String | HashSet
    }
}
