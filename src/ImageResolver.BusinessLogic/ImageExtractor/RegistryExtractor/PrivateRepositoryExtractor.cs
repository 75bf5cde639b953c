/*
 * Claims every image that names a registry host as private. With the lowest priority, it is asked
 * only after higher-priority extractors return null.
 */
using ImageResolver.Domain.Registry;

namespace ImageResolver.BusinessLogic.ImageExtractor.RegistryExtractor;

public sealed class PrivateRepositoryExtractor : IRepositoryExtractor
{
    public int Priority => 0;

    public ContainerRegistryInfoDto GetContainerRegistry(string image)
    {
        var (host, repository) = RegistryHost.Split(image);
        return host == string.Empty ? null : new ContainerRegistryInfoDto(ContainerRegistry.Private, repository, host);
    }
}
