/*
 * Works out distributions first per layer and then per stage. ExtractDistributions reads each
 * distinct layer that isn't cached. ExtractDistributionByImage then picks a value per stage from a
 * per-layer map, which the caller may extend with cached values.
 */
using ImageResolver.BusinessLogic.LayerDownloader;

namespace ImageResolver.BusinessLogic.DistributionExtractor;

public sealed class DistributionExtractorStep : IDistributionExtractorStep
{
    private readonly IDistributionExtractor _distributionExtractor;

    public DistributionExtractorStep(IDistributionExtractor distributionExtractor)
    {
        _distributionExtractor = distributionExtractor;
    }

    public IDictionary<string, string> ExtractDistributions(
        IDictionary<string, ICollection<LayerNode>> layersPerStage, ICollection<string> layersFromCache)
    {
        return layersPerStage.Values.SelectMany(layers => layers)
            .DistinctBy(layer => layer.LayerId)
            .Where(layer => !layersFromCache.Contains(layer.LayerId))
            .ToDictionary(layer => layer.LayerId, layer => _distributionExtractor.GetDistribution(layer.LayerPath));
    }

    // A stage's distribution is that of its topmost layer that has one: a later layer overrides the files of those below.
    public IDictionary<string, string> ExtractDistributionByImage(
        IDictionary<string, ICollection<LayerNode>> layersPerStage, IDictionary<string, string> distributionsForAllLayers)
    {
        // For example, layers giving ["debian", "", "alpine"] yield "alpine". A stage where no
        // layer has a distribution maps to an empty string.
        return layersPerStage.ToDictionary(stage => stage.Key, stage => stage.Value
            .Select(layer => distributionsForAllLayers.TryGetValue(layer.LayerId, out var distribution) ? distribution : string.Empty)
            .LastOrDefault(distribution => !string.IsNullOrEmpty(distribution)) ?? string.Empty);
    }
}
