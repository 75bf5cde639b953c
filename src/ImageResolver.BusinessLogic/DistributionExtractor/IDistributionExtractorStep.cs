/*
 * ExtractDistributions takes layers grouped per stage plus the keys already taken from cache and
 * returns a string-to-distribution map; ExtractDistributionByImage consumes such a map together
 * with the same per-stage layers.
 */
using System.Collections.Generic;
using ImageResolver.BusinessLogic.LayerDownloader;

namespace ImageResolver.BusinessLogic.DistributionExtractor
{
    public interface IDistributionExtractorStep
    {
        IDictionary<string, string> ExtractDistributions(
            IDictionary<string, ICollection<LayerNode>> layersPerStage,
            ICollection<string> layersFromCache
        );

        IDictionary<string, string> ExtractDistributionByImage(
            IDictionary<string, ICollection<LayerNode>> layersPerStage,
            IDictionary<string, string> distributionsForAllLayers
        );
    }
}
