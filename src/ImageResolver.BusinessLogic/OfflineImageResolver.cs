/*
 * Lists image references from parsed Dockerfiles and from an explicit list without downloading
 * anything, tagging each one with where it came from.
 */
using ImageResolver.BusinessLogic.HttpRequests;
using ImageResolver.BusinessLogic.ImageExtractor;
using ImageResolver.Domain;
using ImageResolver.Domain.Proxy;

namespace ImageResolver.BusinessLogic;

public class OfflineImageResolver: IOfflineImageResolver
{
    private readonly IImageExtractorStep _imageExtractorStep;
    private readonly IProxySettingsProvider _proxySettingsProvider;

    public OfflineImageResolver(IImageExtractorStep imageExtractorStep, IProxySettingsProvider proxySettingsProvider)
    {
        _imageExtractorStep = imageExtractorStep;
        _proxySettingsProvider = proxySettingsProvider;
    }
    
    /// <summary>
    /// Dockerfile stages come first, one entry per stage with the file's Path and
    /// ImageOrigin.Dockerfile; explicit images follow, unchanged, with Path "N/A" and
    /// ImageOrigin.Explicitly. Proxy settings are applied only when given.
    /// </summary>
    public List<ImagePath> GetImageNamesAndPaths(string baseDirectory, IEnumerable<string> dockerFiles,
        IEnumerable<string>? images = null, IEnumerable<string>? settingsFiles = null, ProxySettings? proxySettings = null)
    {
        if (proxySettings != null)
        {
            _proxySettingsProvider.SetProxySettings(proxySettings);
        }
        var resolvedDockerImages = _imageExtractorStep.ExtractImages(baseDirectory, dockerFiles, settingsFiles);
        var result = new List<ImagePath>();
        foreach (var resolvedDockerImage in resolvedDockerImages)
        {
            result.AddRange(resolvedDockerImage.Stages.Select( containerStage =>
            {
                return new ImagePath()
                {
                    Path = resolvedDockerImage.Path,
                    Image = GetRegistry(containerStage) + containerStage.ImageName + ":" + containerStage.ImageTag,
                    ImageOrigin = ImageOrigin.Dockerfile
                };
            }));
        }

        if (images != null)
        {
            result.AddRange(images.Select(s => new ImagePath()
            {
                Image = s,
                Path = "N/A",
                ImageOrigin = ImageOrigin.Explicitly,
            }));
        }
        return result;
    }
    
    /// <summary>
    /// Internal and static, so code in this assembly can call it without an instance; Azure and ACR
    /// stages get no prefix, and other registries get their host plus a slash, e.g. "docker.io"
    /// gives "docker.io/".
    /// </summary>
    internal static string GetRegistry(ContainerStage containerStage)
    {
        return containerStage.ContainerRegistry != Domain.Registry.ContainerRegistry.AzureRegistry
               && containerStage.ContainerRegistry != Domain.Registry.ContainerRegistry.AcrRegistry
            ? containerStage.ContainerRegistryHost + "/"
            : "";
    }
}
