namespace Allevik.FrameWorkCore.CommonModels.ApiRequest
{
    /// <summary>
    /// 自定义 header 的值
    /// </summary>
    public class HeaderValue
    {
        public string Value { get; set; }
    }
}
