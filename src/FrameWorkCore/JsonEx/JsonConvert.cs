/*
 * Thin Newtonsoft.Json wrappers using default serializer settings. Newtonsoft is named in full
 * because inside this class the simple name JsonConvert would refer to this class itself.
 */
namespace Allevik.FrameWorkCore.JsonEx
{
    /// <summary>
    /// 框架统一的 JSON 序列化入口（Newtonsoft.Json）
    /// </summary>
    public static class JsonConvert
    {
        /// <summary>
        /// 序列化；isIndented 为真时缩进输出
        /// </summary>
        public static string JsonSerializer(this object obj, bool isIndented = false)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj, isIndented ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None);
        }

        public static T DeserializeObject<T>(string json)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
        }
    }
}
