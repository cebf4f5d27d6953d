namespace Allevik.FrameWorkCore.WCFEx.ToApi.Client.RemotingApi
{
    /// <summary>
    /// 远程服务配置项
    /// </summary>
    public class RemotingConfigView
    {
        /// <summary>
        /// 数据契约（接口命名空间）
        /// </summary>
        public string Datacontract { get; set; }

        /// <summary>
        /// Wcf 服务地址
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// Api 服务地址
        /// </summary>
        public string ApiUrl { get; set; }

        /// <summary>
        /// 是否使用Api方式
        /// </summary>
        public bool UseApi { get; set; }
    }
}
