/*
 * Produces packages keyed by string from per-stage layers and the cached keys; the result matches
 * the packagesPerLayer input of IResultBuilderStep.
 */
using System.Collections.Generic;
using ImageResolver.Domain;
using ImageResolver.BusinessLogic.LayerDownloader;

namespace ImageResolver.BusinessLogic.PackageExtractor
{
    public interface IPackageExtractorStep
    {
        IDictionary<string, IEnumerable<SystemPackageDto>> ExtractPackages(
            IDictionary<string, ICollection<LayerNode>> layersPerStage,
            ICollection<string> layersFromCache
        );
    }
}
