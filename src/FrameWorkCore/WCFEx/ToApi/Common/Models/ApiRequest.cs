/*
 * Describes one call over the API bridge as controller name, action name, header dictionary and
 * positional parameters, written to JSON under the short names c, a, h and p.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
namespace Allevik.FrameWorkCore.WCFEx.ToApi.Common.Models
{
    public class ApiRequest
    {
        [JsonProperty("c")]
        public string ControllerName { get; set; }

        [JsonProperty("a")]
        public string ActionName { get; set; }

        [JsonProperty("h")]
        public Dictionary<string,object> Headers { get; set; } = new Dictionary<string, object>();

        [JsonProperty("p")]
        public object[] Params { get; set; }

        /// <summary>
        /// Produces, for example, "Order_Get" for controller Order and action Get.
        /// </summary>
        public override string ToString()
        {
            return $"{ControllerName}_{ActionName}";
        }
    }
}
