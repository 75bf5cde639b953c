/*
 * Combines resolved images, layers per stage, packages per layer and distributions per stage into
 * a ContainerResolutionResult; these inputs have the shapes produced by the layer download,
 * package and distribution steps.
 */
using ImageResolver.BusinessLogic.LayerDownloader;
using ImageResolver.Domain;
using System.Collections.Generic;

namespace ImageResolver.BusinessLogic.ResultBuilder
{
    public interface IResultBuilderStep
    {
        ContainerResolutionResult BuildResult(
            IEnumerable<ResolvedDockerImage> resolvedDockerImages,
            IDictionary<string, ICollection<LayerNode>> layersPerStage,
            IDictionary<string, IEnumerable<SystemPackageDto>> packagesPerLayer,
            IDictionary<string, string> distributionsPerStage
        );
    }
}
