/*
 * Per-stage operations: list a stage's layers as a string-keyed map, and download one layer by
 * blob sum for a given LayerNode.
 */
using ImageResolver.Domain;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ImageResolver.BusinessLogic.LayerDownloader
{
    public interface ILayerDownloader
    {
        Task DownloadLayer(ContainerStage image, string layerBlobSum, LayerNode layerNode);
        Task<IDictionary<string, LayerNode>> GetAllLayersFromStage(ContainerStage image, string images);
    }
}
