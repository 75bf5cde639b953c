using System.Xml.Serialization;

namespace Peldera.SourceResolver.Nuget.Models;

/// <summary>
/// A packages.config file.
/// </summary>
[XmlRoot("packages")]
public sealed class NugetLegacyPackages
{
    [XmlElement("package")]
    public List<NugetLegacyPackage> Packages { get; set; }
}

public sealed class NugetLegacyPackage
{
    [XmlAttribute("id")]
    public string Name { get; set; }

    [XmlAttribute("version")]
    public string Version { get; set; }

    [XmlAttribute("targetFramework")]
    public string TargetFramework { get; set; }

    [XmlAttribute("developmentDependency")]
    public bool IsDevelopment { get; set; }
}
