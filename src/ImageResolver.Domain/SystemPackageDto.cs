/*
 * Package described by name, version and type, which can be converted into ContainerPackage
 * records for a given image.
 */
using System.Collections.Generic;
using System.Linq;

namespace ImageResolver.Domain;

public sealed class SystemPackageDto
{
    public string Package { get; }
    public string Version { get; }
    public string Type { get; }

    public SystemPackageDto(string package, string version, string type)
    {
        Package = package;
        Version = version;
        Type = type;
    }

    public override string ToString() => $"{Package}@{Version} [{Type}]";
    

    /// <summary>
    /// Mapping is deferred until the result is enumerated; each package gets null source, license
    /// and layer data.
    /// </summary>
    public static IEnumerable<ContainerPackage> ToPackage(string image, string imageHash, string distribution, IEnumerable<SystemPackageDto> packages)
        => packages.Select(x => new ContainerPackage(image, imageHash, x.Package, x.Version, x.Type, distribution));
}
