/*
 * Builds the container result from downloaded layers. Packages and distributions are extracted for
 * every layer not in the cache. Cached layers then get their stored packages and distribution.
 * After that, stage distributions are derived and the result builder combines everything.
 */
using ImageResolver.BusinessLogic.Cache;
using ImageResolver.BusinessLogic.DistributionExtractor;
using ImageResolver.BusinessLogic.LayerDownloader;
using ImageResolver.BusinessLogic.PackageExtractor;
using ImageResolver.BusinessLogic.ResultBuilder;
using ImageResolver.Domain;

namespace ImageResolver.BusinessLogic.LayersPackageExtractor;

public sealed class LayersPackageExtractor : ILayersPackageExtractor
{
    private readonly IPackageExtractorStep _packageExtractorStep;
    private readonly IDistributionExtractorStep _distributionExtractorStep;
    private readonly IResultBuilderStep _resultBuilderStep;

    public LayersPackageExtractor(IPackageExtractorStep packageExtractorStep,
        IDistributionExtractorStep distributionExtractorStep, IResultBuilderStep resultBuilderStep)
    {
        _packageExtractorStep = packageExtractorStep;
        _distributionExtractorStep = distributionExtractorStep;
        _resultBuilderStep = resultBuilderStep;
    }

    public Task<ContainerResolutionResult> GetPackagesByLayers(
        IDictionary<string, ICollection<LayerNode>> downloadedLayers,
        IDictionary<string, DockerCacheDto> dataFromCache,
        IList<ResolvedDockerImage> resolvedDockerImages)
    {
        // The cache is keyed by layer ID, so both extraction steps skip these layers.
        var layersFromCache = dataFromCache.Keys.ToList();
        var packagesPerLayer = _packageExtractorStep.ExtractPackages(downloadedLayers, layersFromCache);
        var distributionsPerLayer = _distributionExtractorStep.ExtractDistributions(downloadedLayers, layersFromCache);
        foreach (var (layerId, cached) in dataFromCache)
        {
            // The cached values fill the per-layer maps; for a layer present in both, the cached
            // value wins.
            packagesPerLayer[layerId] = cached.Packages;
            distributionsPerLayer[layerId] = cached.Distribution;
        }

        // This runs after the merge, so cached layers can also decide a stage's distribution.
        var distributionsPerStage = _distributionExtractorStep.ExtractDistributionByImage(downloadedLayers, distributionsPerLayer);
        // The work is synchronous, so it is returned as an already completed task.
        return Task.FromResult(_resultBuilderStep.BuildResult(resolvedDockerImages, downloadedLayers, packagesPerLayer, distributionsPerStage));
    }
}
