using System;

namespace Allevik.Framework.Core.StandardLib.WCFEx.ToApi.Client.Attributes
{
    /// <summary>
    /// 呼叫 Wcf->RESTful API 時快取結果設定
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
    public class WcfApiLocalCacheAttribute : Attribute
    {
        /// <summary>
        /// 快取策略
        /// </summary>
        public WcfApiLocalCachePolicy Policy { get; set; }


        /// <summary>
        /// 快取時間, 預設 900 秒
        /// </summary>
        public int TimeOut { get; set; } = 900;
    }
}
