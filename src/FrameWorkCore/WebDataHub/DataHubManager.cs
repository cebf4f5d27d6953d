namespace Allevik.FrameWorkCore.WebDataHub
{
    /// <summary>
    /// 数据集管理
    /// </summary>
    public class DataHubManager
    {
    }
}
