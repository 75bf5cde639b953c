/*
 * Describes one image stage by registry, host, image name, tag, optional stage name, layer id,
 * distribution and image id. Equality covers only the registry, image name and tag, so stages that
 * differ only in host, name or id compare equal. The hash uses name and tag, which keeps it
 * consistent with that equality.
 */
namespace ImageResolver.Domain;

using System;
using System.IO;
using Newtonsoft.Json;
using Registry;

public sealed class ContainerStage : IEquatable<ContainerStage>
{
    public ContainerRegistry ContainerRegistry { get; }
    public string ContainerRegistryHost { get; }
    public string ImageName { get; }
    public string ImageTag { get; }
    public string ImageId { get; set; }
    public string Name { get; }

    public string LayerId { get; set; }
    public string Distribution { get; set; }

    /// <summary>
    /// Leaves every property null, so GetFolderName needs ImageName to be set before it is called.
    /// </summary>
    public ContainerStage()
    {
        
    }
    
    /// <summary>
    /// Both shorter constructors end in the JSON constructor: this one passes an empty name, and
    /// the next passes an empty layer id and distribution.
    /// </summary>
    public ContainerStage(ContainerRegistry containerRegistry, string containerRegistryHost, string imageName, string imageTag, string imageId = null)
        : this(containerRegistry, containerRegistryHost, imageName, imageTag, "", imageId)
    {

    }

    public ContainerStage(ContainerRegistry containerRegistry, string containerRegistryHost, string imageName, string imageTag, string name, string imageId = null)
        : this(containerRegistry, containerRegistryHost, imageName, imageTag, name, string.Empty, string.Empty, imageId)
    {

    }

    [JsonConstructor]
    public ContainerStage(ContainerRegistry containerRegistry, string containerRegistryHost, string imageName, string imageTag, string name, string layerId, string distribution, string imageId = null)
    {
        ContainerRegistry = containerRegistry;
        ContainerRegistryHost = containerRegistryHost;
        ImageName = imageName;
        ImageTag = imageTag;
        Name = name;
        LayerId = layerId;
        Distribution = distribution;
        ImageId = imageId;

    }

    public bool Equals(ContainerStage other)
    {
        if (other is null)
            return false;
        if (ReferenceEquals(this, other))
            return true;

        return ContainerRegistry == other.ContainerRegistry && ImageName == other.ImageName && ImageTag == other.ImageTag;
    }

    public override bool Equals(object obj)
    {
        if (obj is null)
            return false;
        if (ReferenceEquals(this, obj))
            return true;
        // Requires the exact same runtime type, so a derived type never equals a ContainerStage.
        return obj.GetType() == GetType() && Equals((ContainerStage)obj);
    }

    public override int GetHashCode() => HashCode.Combine(ImageName, ImageTag);

    /// <summary>
    /// Slashes in the name become hyphens and the tag becomes a subfolder; for example
    /// "library/nginx" with tag "1.25" gives "library-nginx/1.25" on Unix.
    /// </summary>
    public string GetFolderName() => Path.Combine(ImageName.Replace('/', '-'), ImageTag);

    /// <summary>
    /// Unlike Equals, the key includes the stage name; for example nginx, 1.25 and "build" give
    /// "nginx:1.25-build", and an empty name gives "nginx:1.25".
    /// </summary>
    public string GetKey() => $"{ImageName}:{ImageTag}" + (string.IsNullOrEmpty(Name) ? "" : $"-{Name}");
}
