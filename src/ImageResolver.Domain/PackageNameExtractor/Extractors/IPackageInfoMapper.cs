/*
 * Maps a scanned package to a name string. Names lists the keys the mapper answers to.
 */
using System.Collections.Generic;
using ImageResolver.Domain.Syft;

namespace ImageResolver.Domain.PackageNameExtractor.Extractors;

public interface IPackageInfoMapper
{
    public List<string> Names { get; }
    string ExtractName(SyftArtifact package,SyftDistro distro);
}
