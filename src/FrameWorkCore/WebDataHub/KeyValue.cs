/*
 * Holds one string key/value pair of UI configuration data.
 */
namespace Allevik.FrameWorkCore.WebDataHub
{
    /// <summary>
    /// UI配置数据模型
    /// </summary>
    public class KeyValue
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
