using ImageResolver.BusinessLogic.LayerDownloader;
using ImageResolver.Domain;

namespace ImageResolver.BusinessLogic.ResultBuilder;

public sealed class ResultBuilderStep : IResultBuilderStep
{
    public ContainerResolutionResult BuildResult(
        IEnumerable<ResolvedDockerImage> resolvedDockerImages,
        IDictionary<string, ICollection<LayerNode>> layersPerStage,
        IDictionary<string, IEnumerable<SystemPackageDto>> packagesPerLayer,
        IDictionary<string, string> distributionsPerStage)
    {
        var images = resolvedDockerImages.ToList();
        var layers = new Dictionary<string, ContainerLayer>();
        foreach (var stage in images.SelectMany(image => image.Stages))
        {
            if (!layersPerStage.TryGetValue(stage.GetKey(), out var stageLayers) || stageLayers.Count == 0)
            {
                continue;
            }

            stage.LayerId = stageLayers.Last().LayerId;
            stage.Distribution = distributionsPerStage.TryGetValue(stage.GetKey(), out var distribution) ? distribution : string.Empty;
            foreach (var layer in stageLayers)
            {
                var packages = packagesPerLayer.TryGetValue(layer.LayerId, out var layerPackages) ? layerPackages : [];
                layers.TryAdd(layer.LayerId, new ContainerLayer(layer.ParentLayerId,
                    SystemPackageDto.ToPackage(stage.ImageId, null, stage.Distribution, packages).ToList()));
            }
        }

        return new ContainerResolutionResult(images, layers);
    }
}
