/*
 * Claims images that name no registry host and reports the configured registry name as their host.
 * A single-part name gets the "library/" prefix, so "nginx" becomes "library/nginx", while
 * "user/app" stays as written.
 */
using ImageResolver.Domain.Registry;

namespace ImageResolver.BusinessLogic.ImageExtractor.RegistryExtractor;

public sealed class DockerHubRepositoryExtractor : IRepositoryExtractor
{
    private const string OfficialImagesRepository = "library/";

    private readonly IRegistryCredentialsConfiguration _registryCredentialsConfiguration;

    public DockerHubRepositoryExtractor(IRegistryCredentialsConfiguration registryCredentialsConfiguration)
    {
        _registryCredentialsConfiguration = registryCredentialsConfiguration;
    }

    public int Priority => 1;

    public ContainerRegistryInfoDto GetContainerRegistry(string image)
    {
        // Images that name a host are left to the other extractors.
        if (RegistryHost.Split(image).Host != string.Empty)
        {
            return null;
        }

        var repository = image.Contains('/') ? image : OfficialImagesRepository + image;
        return new ContainerRegistryInfoDto(ContainerRegistry.DockerHub, repository, _registryCredentialsConfiguration.ContainersRegistryName);
    }
}
