/*
 * Drives image resolution for a scan: Dockerfiles are parsed into container stages, the stage
 * layers are listed and looked up in a cache, uncached layers are downloaded, and packages are
 * read per layer into a ContainerResolutionResult. Other entry points stop earlier and return only
 * image names, or resolve one built image through Syft and report status messages before and
 * after. The scraping path publishes packages for a single image and turns a rate-limit error into
 * a DeleteNode call. Every public method that takes ProxySettings sets them on the shared provider
 * before extraction, and nothing here resets them when they are omitted.
 */
using System.Diagnostics;
using ImageResolver.BusinessLogic.Cache;
using ImageResolver.BusinessLogic.Clients;
using ImageResolver.BusinessLogic.Exceptions;
using ImageResolver.BusinessLogic.ImageExtractor;
using ImageResolver.BusinessLogic.ImagePackagesProvider;
using ImageResolver.BusinessLogic.KubectlCommandExecuter;
using ImageResolver.BusinessLogic.LayerDownloader;
using ImageResolver.BusinessLogic.LayersPackageExtractor;
using ImageResolver.BusinessLogic.RedisProvider;
using ImageResolver.BusinessLogic.Syft;
using ImageResolver.Domain;
using ImageResolver.Domain.QueueMessages.Consumer;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using ImageResolver.BusinessLogic.Extensions;
using ImageResolver.BusinessLogic.HttpRequests;
using ImageResolver.Domain.Proxy;

namespace ImageResolver.BusinessLogic;

public class ImageResolver : IImageResolver
{
    private readonly IExtendedLogger _logger;
    private readonly IImageExtractorStep _imageExtractorStep;
    private readonly IDownloadLayersStep _downloadLayersStep;
    private readonly IDockerCacheHandler _dockerCacheHandler;
    private readonly IProxySettingsProvider _proxySettingsProvider;
    private readonly ILayersPackageExtractor _layersPackageExtractor;
    private readonly ISyftImageResolver _syftImageResolver;
    private readonly IScanResultsClient _scanResultsClient;
    private readonly IImageResolverResponseProvider _resolverResponseProvider;
    private readonly IImageResolverScrapeResponseProvider _imageResolverScrapeResponseProvider;
    private readonly IKubectlCommandExcecuter _kubectlCommandExcecuter;
    private readonly IImageResolverResultsProvider _imageResolverResultsProvider;
    private readonly IImagePackagesProvider _imagePackagesProvider;

    public ImageResolver(IExtendedLogger logger, IImageExtractorStep imageExtractorStep,
        IDownloadLayersStep downloadLayersStep, IDockerCacheHandler dockerCacheHandler, IProxySettingsProvider proxySettingsProvider,
        ILayersPackageExtractor layersPackageExtractor, ISyftImageResolver syftImageResolver, IScanResultsClient scanResultsClient, IImageResolverResponseProvider resolverResponseProvider, IImagePackagesProvider imagePackagesProvider, IImageResolverScrapeResponseProvider imageResolverScrapeResponseProvider, IKubectlCommandExcecuter kubectlCommandExcecuter, IImageResolverResultsProvider imageResolverResultsProvider)
    {
        _logger = logger;
        _imageExtractorStep = imageExtractorStep;
        _downloadLayersStep = downloadLayersStep;
        _dockerCacheHandler = dockerCacheHandler;
        _proxySettingsProvider = proxySettingsProvider;
        _layersPackageExtractor = layersPackageExtractor;
        _syftImageResolver = syftImageResolver;
        _scanResultsClient = scanResultsClient;
        _resolverResponseProvider = resolverResponseProvider;
        _imagePackagesProvider = imagePackagesProvider;
        _imageResolverScrapeResponseProvider = imageResolverScrapeResponseProvider;
        _kubectlCommandExcecuter = kubectlCommandExcecuter;
        _imageResolverResultsProvider = imageResolverResultsProvider;
    }

    /// <summary>
    /// The order is required: layer ids come from the stage-to-layer map, the cache lookup needs
    /// those ids, and both the download and the extraction receive the cache result.
    /// </summary>
    public async Task<ContainerResolutionResult> ResolveDockerFilesAsync(string baseDirectory,
        IEnumerable<string> dockerFiles, IEnumerable<string>? settingsFiles = null, ProxySettings? proxySettings = null)
    {
        // Only a non-null argument changes the provider; null leaves whatever settings an earlier
        // call set.
        if (proxySettings != null)
        {
            _proxySettingsProvider.SetProxySettings(proxySettings);
        }
        
        var resolvedDockerImages = _imageExtractorStep.ExtractImages(baseDirectory, dockerFiles, settingsFiles);

        var allLayers = await _downloadLayersStep.GetLayersFromImages(resolvedDockerImages, baseDirectory);

        // A null or empty layer map gives an empty id list, so GetLayersIds is never asked to walk
        // a missing map; the cache is still queried with that empty list.
        var layersIds = allLayers.IsNullOrEmpty() ? new List<string>() : GetLayersIds(allLayers);
        // dataFromCache is keyed by layer id, and its keys are reused both for the debug log and
        // as the set handed to DownloadLayers.
        var dataFromCache = await _dockerCacheHandler.GetData(layersIds);

        // EmptyIfNull guards only this log loop; the calls below read dataFromCache.Keys directly.
        foreach (var cachedLayer in dataFromCache.Keys.EmptyIfNull())
        {
            _logger.Debug($"[CACHE] - Found layer: {cachedLayer}");
        }

        var layers = await _downloadLayersStep.DownloadLayers(allLayers, dataFromCache.Keys, baseDirectory);
        
        // Extraction gets the downloaded layers, the cache data and the parsed images together;
        // none of them is filtered in this method.
        var containerResolutionResult = await _layersPackageExtractor.GetPackagesByLayers(layers, dataFromCache, resolvedDockerImages);

        // If cleaning yields null, a result built from two nulls is returned instead, so this
        // method does not return null.
        return containerResolutionResult.CleanSpecialCharacters() ?? new ContainerResolutionResult(null, null); 
    }

    /// <summary>
    /// Stops after listing layers; names come from the stage keys of the layer map, so a parsed
    /// stage that is absent from that map yields no name.
    /// </summary>
    public async Task<List<string>> GetImageNames(string baseDirectory, IEnumerable<string> dockerFiles, IEnumerable<string>? settingsFiles = null, ProxySettings? proxySettings = null)
    {
        if (proxySettings != null)
        {
            _proxySettingsProvider.SetProxySettings(proxySettings);
        }
        var resolvedDockerImages = _imageExtractorStep.ExtractImages(baseDirectory, dockerFiles, settingsFiles);

        var allLayers = await _downloadLayersStep.GetLayersFromImages(resolvedDockerImages, baseDirectory);
        // Each name is registry prefix, image name and tag, e.g. host "ghcr.io", name "org/app"
        // and tag "1.2" give "ghcr.io/org/app:1.2".
        return allLayers.Keys.Select(e => GetRegistry(e) + e.ImageName + ":" + e.ImageTag).ToList();
    }

    /// <summary>
    /// Works from parsed Dockerfiles only, with no layer listing in between; unlike
    /// OfflineImageResolver it leaves ImageOrigin unset.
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
        // Each parsed file yields one entry per stage, all sharing that file's Path; the loop
        // variable holds a parsed image, not a layer.
        foreach (var layer in resolvedDockerImages)
        {
            result.AddRange(layer.Stages.Select( containerStage =>
            {
                return new ImagePath()
                {
                    Path = layer.Path,
                    Image = GetRegistry(containerStage) + containerStage.ImageName + ":" + containerStage.ImageTag
                };
            }));
        }

        // Explicitly listed images are appended after all Dockerfile stages, unchanged and with
        // Path "N/A"; duplicates of stage images are not removed.
        if (images != null)
        {
            result.AddRange(images.Select(s => new ImagePath()
            {
                Image = s,
                Path = "N/A",
            }));
        }
        return result;
    }

    /// <summary>
    /// Reports InProgress first, then Success with elapsed milliseconds, or Failed with the
    /// exception type name; failures are caught here instead of reaching the caller.
    /// </summary>
    public async Task ResolveImageAndSaveResults(string baseDirectory, string scanId, ImagePath imagePath)
    {
        var sw = new Stopwatch();
        try
        {
            sw.Start();
            await _resolverResponseProvider.SendImageScanStatus(new ImageResolverResponseMessage(
                Guid.Parse(scanId), imagePath.Image, imagePath.Path, ImageAnalysisStatus.InProgress.ToString(),
                null, ""));

            // Results go to two consumers in order, the scan results client keyed by scan id and
            // then the results provider keyed by image path; Success is sent only after both calls
            // return.
            var resolutionResult = await _syftImageResolver.GetSingleContainerResolutionFromBuiltImages(imagePath, baseDirectory, scanId);
            
            await _scanResultsClient.SendResolutionResult(Guid.Parse(scanId), resolutionResult);
            await _imageResolverResultsProvider.SendImageResults(imagePath, resolutionResult);
            
            sw.Stop();
            _logger.Info("Successfully Resolved single image in single pod.", new { scanId, image = imagePath.Image });

            await _resolverResponseProvider.SendImageScanStatus(new ImageResolverResponseMessage(
                Guid.Parse(scanId), imagePath.Image, imagePath.Path, ImageAnalysisStatus.Success.ToString(),
                sw.ElapsedMilliseconds, ""));
        }
        catch (Exception ex)
        {
            // The stopwatch is stopped here too, so Failed carries the time spent up to the
            // failure, while InProgress was sent with a null duration.
            sw.Stop();
            _logger.Error("Failed to Resolve single image in single pod.", ex, new { scanId, image = imagePath.Image });
            // A scanId that is not a GUID makes the first Guid.Parse throw, and this block parses
            // it again, so that exception leaves the method.
            await _resolverResponseProvider.SendImageScanStatus(new ImageResolverResponseMessage(
                Guid.Parse(scanId), imagePath.Image, imagePath.Path, ImageAnalysisStatus.Failed.ToString(),
                sw.ElapsedMilliseconds, ex.GetType().Name));
        }
    }

    /// <summary>
    /// Packages found by Syft are cleaned and published, and a Success scrape message is then sent
    /// even when Syft returned null and nothing was published.
    /// </summary>
    public async Task ResolveImageAndPublishScrapingResults(string baseDirectory, ImageDto imageDto)
    {
        var sw = new Stopwatch();
        try
        {
            sw.Start();
            
            var imagePackagesDto = await _syftImageResolver.GetPackagesFromImage(imageDto, baseDirectory);
            
            if (imagePackagesDto is not null)
            {
                imagePackagesDto = imagePackagesDto.CleanSpecialCharacters();
                await _imagePackagesProvider.SendImagePackages(imagePackagesDto, CancellationToken.None);
            }
            
            sw.Stop();
            _logger.Info("Successfully Scraped single image in single pod.", new { image = imageDto.FullName});

           await _imageResolverScrapeResponseProvider.SendImagePackages(new ImageResolverScrapeResponseMessage(imageDto.FullName, ScrapeStatusMessage.Success.ToString()));
        }
        
        catch (DockerHubRateLimitException e)
        {
            // A rate-limit error leads to DeleteNode with baseDirectory, a wait, an error log if
            // the method is still running, and then a Failed message carrying the image DTO.
            _logger.Warning($"Node rate limit exceeded for image: {imageDto.ImageName}:{imageDto.ImageTag}. Begin Delete Node.", e);

            // Runs synchronously; only the result's Output is used, for the log line below.
            var kubectlResult = _kubectlCommandExcecuter.DeleteNode(baseDirectory);
            
            _logger.Info($"Finished run kubctl command for delete node. Output response: {kubectlResult.Output}");

            // Waits 60000 ms, that is 60 seconds, before the lines below run; the stopwatch is not
            // stopped on this path.
            await Task.Delay(60000);

            _logger.Error($"Pod should have died, code shouldn't have reached here for image: {imageDto.ImageName}:{imageDto.ImageTag}.");

            await _imageResolverScrapeResponseProvider.SendImagePackages(new ImageResolverScrapeResponseMessage(imageDto.FullName, ScrapeStatusMessage.Failed.ToString(), imageDto));
        }
        catch (ManifestUnknownException e)
        {
            // Unknown manifests are only logged: no scrape status message is sent for them, unlike
            // the success, rate-limit and general failure paths.
            sw.Stop();
            _logger.Error("Failed to Scrape single image in single pod due to Manifest Unknown Exception.", e, new { image = imageDto.FullName});
        }
        catch (Exception ex)
        {
            // Any other failure sends a Failed message carrying the DTO, and the log includes
            // NumberOfAttempts, which this method does not change.
            sw.Stop();
            _logger.Error("Failed to Scrape single image in single pod.", ex, new { image = imageDto.FullName, attempts = imageDto.NumberOfAttempts });
            await _imageResolverScrapeResponseProvider.SendImagePackages(new ImageResolverScrapeResponseMessage(imageDto.FullName, ScrapeStatusMessage.Failed.ToString(), imageDto));
        }
    }

    /// <summary>
    /// Azure and ACR stages get no registry prefix; any other registry gets its host followed by a
    /// slash.
    /// </summary>
    private static string GetRegistry(ContainerStage containerStage)
    {
        return containerStage.ContainerRegistry != Domain.Registry.ContainerRegistry.AzureRegistry
            && containerStage.ContainerRegistry != Domain.Registry.ContainerRegistry.AcrRegistry
            ? containerStage.ContainerRegistryHost + "/"
            : "";
    }

    /// <summary>
    /// Lazy iterator over every stage's layer ids in map order; a layer shared by two stages is
    /// yielded twice, and it runs only when the cache handler walks the sequence.
    /// </summary>
    private static IEnumerable<string> GetLayersIds(
        IDictionary<ContainerStage, IDictionary<string, LayerNode>> allLayers)
    {
        foreach (var (_, containerLayers) in allLayers)
        {
            foreach (var (_, layerNode) in containerLayers)
            {
                yield return layerNode.LayerId;
            }
        }
    }
}
