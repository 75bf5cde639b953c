/*
 * Newtonsoft mappings for an image config: history entries with command and empty-layer flag, and
 * rootfs diff ids.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ImageResolver.Domain.Syft.SyftConfig;

public class HistoryConfig
{
    [JsonProperty("created_by")]
    public string CreatedBy { get; set; }

    [JsonProperty("empty_layer")]
    public bool EmptyLayer { get; set; }
}

public class ImageConfig
{
    [JsonProperty("history")]
    public List<HistoryConfig> History { get; set; }

    [JsonProperty("rootfs")]
    public RootfsConfig Rootfs { get; set; }
}

public class RootfsConfig
{
    /// <summary>
    /// This property has no JsonProperty attribute, so it binds through Newtonsoft's default
    /// case-insensitive name matching.
    /// </summary>
    public string Type { get; set; }

    [JsonProperty("diff_ids")]
    public List<string> DiffIds { get; set; }
}
