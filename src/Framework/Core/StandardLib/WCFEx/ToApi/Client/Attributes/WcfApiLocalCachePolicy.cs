namespace Allevik.Framework.Core.StandardLib.WCFEx.ToApi.Client.Attributes
{
    /// <summary>
    /// CALLCONTEXT is 0, so it is the default of an unset field.
    /// </summary>
    public enum WcfApiLocalCachePolicy
    {
        /// <summary>
        /// 使用缓存承诺 
        /// </summary>
        CALLCONTEXT = 0,
        /// <summary>
        /// 绝对时间失效策略
        /// </summary>
        ABSOLUTEEXPIRATION = 1,
        /// <summary>
        /// 间隔失效策略
        /// </summary>
        SLIDINGEXPIRATION = 2
    }
}
