/*
 * Holds one Syft relationship read from JSON, linking a parent to a child under a named type.
 */
using Newtonsoft.Json;

namespace ImageResolver.Domain.Syft
{
    public class SyftRelationship
    {
        [JsonProperty("parent")]
        public string Parent { get; set; }
        [JsonProperty("child")]
        public string Child { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
    }
}
