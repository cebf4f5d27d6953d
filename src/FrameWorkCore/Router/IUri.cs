namespace Allevik.FrameWorkCore.Router
{
    /// <summary>
    /// 定义一个URI标准
    /// </summary>
    public interface IUri
    {
        /// <summary>
        /// 解析URI
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        IUri Parse(string uri);
    }
}
