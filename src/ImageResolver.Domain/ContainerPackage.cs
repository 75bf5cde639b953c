/*
 * Package record tied to the image it was found in, extending PackageDto with the image id and
 * hash and filled through a single JSON-aware constructor.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ImageResolver.Domain;

public sealed class ContainerPackage: PackageDto
{
    public string ImageId { get; set; }
    public string ImageHash { get; set; }

    [JsonConstructor]
    public ContainerPackage(string imageId, string imageHash, string name, string version, string type, string distribution, string sourceName = null, string sourceVersion = null, List<string> licenses = null ,List<string> layerIds = null)
    {
        Name = name;
        Version = version;
        Type = type;
        Distribution = distribution;
        SourceName = sourceName;
        SourceVersion = sourceVersion;
        ImageId = imageId;
        Licenses = licenses;
        LayerIds = layerIds;
        ImageHash = imageHash;
    }
}
