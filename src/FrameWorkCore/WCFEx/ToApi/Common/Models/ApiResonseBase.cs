/*
 * Holds common response fields under JSON names s, m and r. On failure, JsonHelper puts the
 * serialized exception in Message.
 */
using Newtonsoft.Json;

namespace Allevik.FrameWorkCore.WCFEx.ToApi.Common.Models
{
    public class ApiResonseBase
    {
        [JsonProperty("s")]
        public bool IsSucess { get; set; }

        [JsonProperty("m")]
        public string Message { get; set; }

        [JsonProperty("r")]
        public ParamRefView[] Refs { get; set; }
    }
}
