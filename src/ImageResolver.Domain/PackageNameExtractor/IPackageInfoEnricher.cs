/*
 * Contract for producing a package's name string from package and distro data.
 */
using ImageResolver.Domain.Syft;

namespace ImageResolver.Domain.PackageNameExtractor;

public interface IPackageInfoEnricher
{
    string EnrichPackage(SyftArtifact syftPackage,SyftDistro distro);
}
