using Newtonsoft.Json;


namespace Allevik.FrameWorkCore.WCFEx.ToApi.Common.Models
{
    /// <summary>
    /// 定义通用返回值对象
    /// </summary>
    public class ApiResonse : ApiResonseBase
    {
       

        /// <summary>
        /// 用于Json序列化
        /// </summary>
        [JsonProperty("d")]
        public object Data { get; set; }
    }

    /// <summary>
    /// 定义通用返回值对象
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ApiResonse<T> : ApiResonseBase
    {
        

        /// <summary>
        /// 用于Json序列化
        /// </summary>
        [JsonProperty("d")]
        public T Data { get; set; }
    }
}
