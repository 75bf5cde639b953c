using ImageResolver.BusinessLogic.LayerDownloader;
using ImageResolver.Domain;

namespace ImageResolver.BusinessLogic.PackageExtractor;

public sealed class PackageExtractorStep : IPackageExtractorStep
{
    private readonly IPackageExtractor _packageExtractor;

    public PackageExtractorStep(IPackageExtractor packageExtractor)
    {
        _packageExtractor = packageExtractor;
    }

    public IDictionary<string, IEnumerable<SystemPackageDto>> ExtractPackages(
        IDictionary<string, ICollection<LayerNode>> layersPerStage, ICollection<string> layersFromCache)
    {
        return layersPerStage.Values.SelectMany(layers => layers)
            .DistinctBy(layer => layer.LayerId)
            .Where(layer => !layersFromCache.Contains(layer.LayerId))
            .ToDictionary(layer => layer.LayerId, layer => (IEnumerable<SystemPackageDto>)_packageExtractor.GetPackages(layer.LayerPath).ToList());
    }
}
