namespace Allevik.FrameWorkCore.WebDataHub
{
    /// <summary>
    /// 请求集合
    /// </summary>
    public class RequestCollenction
    {
        /// <summary>
        /// 请求集名称（用于标识一组请求）
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 请求集构造
        /// </summary>
        public RequestContext[] Requests { get; set; }
    }
}
