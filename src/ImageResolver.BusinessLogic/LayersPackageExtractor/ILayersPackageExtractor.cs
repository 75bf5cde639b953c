/*
 * Builds a ContainerResolutionResult from downloaded layers, cached data keyed by string and the
 * resolved images, matching the outputs of IDownloadLayersStep, IDockerCacheHandler.GetData and
 * IImageExtractorStep.
 */
using ImageResolver.BusinessLogic.Cache;
using ImageResolver.BusinessLogic.LayerDownloader;
using ImageResolver.Domain;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ImageResolver.BusinessLogic.LayersPackageExtractor
{
    public interface ILayersPackageExtractor
    {
        Task<ContainerResolutionResult> GetPackagesByLayers(
            IDictionary<string, ICollection<LayerNode>> downloadedLayers,
            IDictionary<string, DockerCacheDto> dataFromCache,
            IList<ResolvedDockerImage> resolvedDockerImages
        );
    }
}
