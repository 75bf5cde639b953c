/*
 * Registry access for one image: DownloadManifest returns the manifest for a tag as a string, and
 * DownloadLayer returns a Stream for a layer blob sum.
 */
using System.IO;
using System.Threading.Tasks;
using ImageResolver.Domain.Registry;

namespace ImageResolver.BusinessLogic.RepositoryInteractor
{
    public interface IImageInteractor
    {
        Task<string> DownloadManifest(ContainerRegistry registry, string host, string imageName, string imageTag);
        Task<Stream> DownloadLayer(ContainerRegistry registry, string host, string imageName, string layerBlobSum);
    }
}
