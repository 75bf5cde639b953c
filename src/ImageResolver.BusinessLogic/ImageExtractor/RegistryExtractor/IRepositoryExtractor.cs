/*
 * Returns registry info for an image string and exposes an integer Priority.
 */
using ImageResolver.Domain.Registry;

namespace ImageResolver.BusinessLogic.ImageExtractor.RegistryExtractor
{
    public interface IRepositoryExtractor
    {
        int Priority { get; }
        ContainerRegistryInfoDto GetContainerRegistry(string image);
    }
}
