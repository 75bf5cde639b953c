/*
 * Returns the name of a "go-module" artifact unchanged unless it is the Go standard library; then
 * the artifact's name, version and type are remapped in place, using the distro id, and the new
 * name is returned.
 */
using System;
using System.Collections.Generic;
using ImageResolver.Domain.Syft;
using Peldera.ContainerPackageTypes;
using Peldera.ContainerPackageTypes.PackageMappers;

namespace ImageResolver.Domain.PackageNameExtractor.Extractors;

public class GoLangPackageNameExtractor : PackageNameExtractor {
    public override List<string> Names => new() { "go-module" };

    public override string ExtractName(SyftArtifact syftPackage, SyftDistro? distro) {
        // The match ignores case: the name must equal the stdlib name and the version must contain
        // the stdlib version marker.
        if (!(syftPackage.Name.ToLower() == GolangConsts.StdLibPkgName && syftPackage.Version.ToLower().Contains(GolangConsts.StdlibGoVersionName))) {
            return syftPackage.Name; // Not stdlib package
        }
        var (newPkgName, newVersion) = GolangPackageMapper.GetMappedGolangInfo(syftPackage.Name, syftPackage.Version, distro?.Id);
        // The caller's artifact is changed, so later readers see the mapped version and Go type.
        syftPackage.Name = newPkgName;
        syftPackage.Version = newVersion;
        syftPackage.Type = PackageManagerType.Go.ToString();
        return syftPackage.Name;
    }
}
