/*
 * Deserialisation model for Syft JSON output. It covers the source block (image id, base64 image
 * config and layers), the artifact list, the distro and the tool descriptor. Most properties carry
 * no JSON attributes, so binding relies on the serializer matching names.
 */
using System.Collections.Generic;

namespace ImageResolver.Domain.Syft;

public class Metadata
{
    /// <summary>
    /// SyftExtractor treats this as a source package name only when it is deserialised as a string.
    /// </summary>
    public object Source { get; set; } // Could be string or object
    public string SourceVersion { get; set; }
    /// <summary>
    /// Defaults to an empty instance, so GroupId reads as null instead of throwing when the key is
    /// absent.
    /// </summary>
    public PomProperty PomProperties { get; set; } = new();
    public string OriginPackage { get; set; }
    public string Version { get; set; }
}

public class PomProperty
{
    public string GroupId { get; set; }
}

public class SourceMetadata
{
    public List<SyftLayer> Layers { get; set; }
    public string ImageId { get; set; }
    public string Config { get; set; }

}

public class SyftArtifact
{
    public string Name { get; set; }
    public string Version { get; set; }
    public string Type { get; set; }
    public string MetadataType { get; set; }
    public List<SyftLicense> Licenses { get; set; }
    public List<SyftArtifactLocation> Locations { get; set; }
    public Metadata Metadata { get; set; }
	/// <summary>
	/// Combines name, version and type; for example curl, 8.5.0 and apk give "curl-8.5.0-apk".
	/// </summary>
	public string Identifier => $"{Name}-{Version}-{Type}";
    public string Purl { get; set; }
}

public class SyftArtifactLocation
{
    public string LayerId { get; set; }
}

public class SyftDescriptor
{
    public string Version { get; set; }
}

public class SyftLayer
{
    public string Digest { get; set; }
    public long Size { get; set; }
}

public class SyftLicense
{
    public string Value { get; set; }
    public string SpdxExpression { get; set; }
    public string Type { get; set; }
}

public class SyftOutput
{
    public SyftSource Source { get; set; }
    public List<SyftArtifact> Artifacts { get; set; }
    public SyftDistro Distro { get; set; }
    public SyftDescriptor Descriptor { get; set; }
}

public class SyftSource
{
    public SyftTarget Target { get; set; }
    /// <summary>
    /// Has the same shape as Target; SyftExtractor.ExtractLayers reads its Config and Layers.
    /// </summary>
    public SourceMetadata Metadata { get; set; }   
}

public class SyftTarget
{
    public List<SyftLayer> Layers { get; set; }
    public string ImageId { get; set; }
    public string Config { get; set; }

}
