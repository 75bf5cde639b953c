/*
 * Contract for resolving container images from Dockerfiles and settings files under a base
 * directory, with optional proxy settings. The other two members resolve one image path or image,
 * then either save the results under a scan id or publish scraping results.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ImageResolver.Domain;
using ImageResolver.Domain.Proxy;
using ImageResolver.Domain.QueueMessages.Consumer;
using Peldera.Logging.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;

namespace ImageResolver.BusinessLogic
{
    public interface IImageResolver
    {
        Task<ContainerResolutionResult> ResolveDockerFilesAsync(string baseDirectory,
            IEnumerable<string> dockerFiles,
            IEnumerable<string> settingsFiles = null,
            ProxySettings proxySettings = null);
        Task ResolveImageAndSaveResults(string baseDirectory, string scanId, ImagePath imagePath);
        Task ResolveImageAndPublishScrapingResults(string baseDirectory, ImageDto imageDto);
    }
}
