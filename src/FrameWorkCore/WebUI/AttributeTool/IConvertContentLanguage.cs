namespace Allevik.FrameWorkCore.WebUI.AttributeTool
{
    /// <summary>
    /// 内容多语言转换
    /// </summary>
    public interface IConvertContentLanguage
    {
        /// <summary>
        /// 获取转换后的内容
        /// </summary>
        /// <param name="param">转换参数</param>
        /// <returns></returns>
        string GetConvertDictionary(string param);
    }
}
