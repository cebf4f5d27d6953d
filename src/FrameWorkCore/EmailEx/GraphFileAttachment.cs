/*
 * Holds one file attachment for System.Text.Json, mapping its properties to the JSON names
 * @odata.type, name and contentBytes.
 */
using System.Text.Json.Serialization;

namespace Allevik.FrameWorkCore.EmailEx
{
    public class GraphFileAttachment
    {
        [JsonPropertyName("@odata.type")]
        public string ODataType { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("contentBytes")]
        public string ContentBytes { get; set; }
    }
}
