/*
 * Two package readers that return SystemPackageDto items: one reads an extracted layer path into a
 * list, the other reads a layer path into a sequence.
 */
using System.Collections.Generic;
using ImageResolver.Domain;

namespace ImageResolver.BusinessLogic.PackageExtractor
{
    public interface ILayerPackageResolver
    {
        IList<SystemPackageDto> ResolvePackages(string extractedLayerPath);
    }

    public interface IPackageExtractor
    {
        IEnumerable<SystemPackageDto> GetPackages(string layerPath);
    }
}
