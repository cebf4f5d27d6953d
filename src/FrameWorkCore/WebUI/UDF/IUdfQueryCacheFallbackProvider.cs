namespace Allevik.FrameWorkCore.WebUI.UDF
{
    /// <summary>
    /// UDF 缓存回调接口（提供给各微服务实现，用于查询缓存失效时恢复）
    /// 由持有 UDF 缓存的微服务在业务发生变动时进行实现。
    /// 例如：某条业务发生变化，需要变化相关联的业务，恢复UDF 查询的缓存。
    /// </summary>
    public interface IUdfQueryCacheFallbackProvider
    {
        /// <summary>
        /// 重建指定业务类型的 UDF 查询缓存
        /// </summary>
        /// <param name="ttid">租户 ID</param>
        /// <param name="typeName">业务类型名称（如 "调拨订单"、"报损单"）</param>
        void RebuildUdfQueryCache(string ttid, string typeName);
    }
}
