/*
 * GetLayersFromImages maps stages to string-keyed layers; DownloadLayers takes that map plus the
 * keys already cached and returns layer collections keyed by string, the shape the extractor steps
 * consume.
 */
using ImageResolver.Domain;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ImageResolver.BusinessLogic.LayerDownloader
{
    public interface IDownloadLayersStep
    {
        Task<IDictionary<ContainerStage, IDictionary<string, LayerNode>>> GetLayersFromImages(
            IEnumerable<ResolvedDockerImage> resolvedDockerImages,
            string baseDirectory
        );

        Task<IDictionary<string, ICollection<LayerNode>>> DownloadLayers(
            IDictionary<ContainerStage, IDictionary<string, LayerNode>> allLayers,
            ICollection<string> layersFromCache,
            string baseDirectory
        );
    }
}
