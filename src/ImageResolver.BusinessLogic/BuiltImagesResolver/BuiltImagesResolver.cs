/*
 * Gets packages from finished images by pulling each one with docker, saving it to a tar in the
 * cache folder and extracting its layers. Each image string becomes a one-line FROM instruction,
 * so the image extractor parses it like a Dockerfile. The first stage's registry, name and tag
 * form the pull reference, and the image ID docker reports is stored on that stage. The layers per
 * stage and the resolved images go to the layer package extractor with an empty cache. The result
 * is written as JSON to the output path and then returned.
 */
using ImageResolver.BusinessLogic.BuiltImagesResolver.DockerCommandExecuter;
using ImageResolver.BusinessLogic.BuiltImagesResolver.LayerSettings;
using ImageResolver.BusinessLogic.Cache;
using ImageResolver.BusinessLogic.FileSystem.FileSystem;
using ImageResolver.BusinessLogic.ImageExtractor;
using ImageResolver.BusinessLogic.LayerDownloader;
using ImageResolver.BusinessLogic.LayersPackageExtractor;
using ImageResolver.Domain;
using Newtonsoft.Json;

namespace ImageResolver.BusinessLogic.BuiltImagesResolver;

public class BuiltImagesResolver : IBuiltImagesResolver
{
    private readonly IDockerCommandExecutor _dockerCommandExecutor;
    private readonly ILayersPackageExtractor _layersPackageExtractor;
    private readonly IImageExtractor _imageExtractor;
    private readonly IFileSystem _fileSystem;
    private readonly ILayersSettings _layersSettings;

    public BuiltImagesResolver(
        IDockerCommandExecutor dockerCommandExecutor,
        ILayersPackageExtractor layersPackageExtractor,
        IImageExtractor imageExtractor,
        IFileSystem fileSystem,
        ILayersSettings layersSettings)
    {
        _dockerCommandExecutor = dockerCommandExecutor;
        _layersPackageExtractor = layersPackageExtractor;
        _imageExtractor = imageExtractor;
        _fileSystem = fileSystem;
        _layersSettings = layersSettings;
    }

    public async Task<ContainerResolutionResult> GetPackagesFromBuiltImages(
        ICollection<string> images,
        string cacheDir,
        string scanId,
        string tenantId,
        string outputFilePath)
    {
        // The "FROM " prefix lets the FROM pattern parse a bare image reference into a stage.
        var resolvedDockerImages = images
            .Select(image => _imageExtractor.GetResolvedDockerFromBuiltImage("FROM " + image))
            .ToList();

        var layersPerImage = CreateLayersPerImage(resolvedDockerImages, cacheDir, scanId);

        // The empty cache dictionary means no layer is skipped; every layer is analyzed.
        var result = await _layersPackageExtractor.GetPackagesByLayers(layersPerImage, new Dictionary<string, DockerCacheDto>(), resolvedDockerImages);

        await _fileSystem.WriteFileAsync(outputFilePath, JsonConvert.SerializeObject(result));

        return result;
    }

    private Dictionary<string, ICollection<LayerNode>> CreateLayersPerImage(List<ResolvedDockerImage> resolvedDockerImages, string cacheDir, string scanId)
    {
        var layersPerImage = new Dictionary<string, ICollection<LayerNode>>();

        // The tar path and extraction folder depend only on the scan ID, so every image in the
        // loop reuses them. Each tar is extracted before the next image's save writes over it.
        var layersTarFileName = _layersSettings.GetLayersTarFileName(scanId);
        
        
        var layersFilePath = cacheDir + "/" + layersTarFileName;
        var layersTarFilePath = layersFilePath + ".tar";

        foreach (var image in resolvedDockerImages)
        {
            var stage = image.Stages.First();
            var imageName = OfflineImageResolver.GetRegistry(stage) + stage.ImageName + ":" + stage.ImageTag;

            // docker save only works on an image present locally, so the pull comes first.
            _dockerCommandExecutor.ExecuteDockerCommand(cacheDir, "pull " + imageName, false);
            _dockerCommandExecutor.ExecuteDockerCommand(cacheDir, $"save --output {layersTarFilePath} {imageName}", false);

            // Only this call asks for standard output, because the image ID is needed. `--quiet`
            // prints just the ID, and `--no-trunc` prints it in full.
            var imageId = _dockerCommandExecutor
                .ExecuteDockerCommand(cacheDir, "images --no-trunc --quiet " + imageName, true).Output;

            stage.ImageId = imageId;

            var layers = _fileSystem.ReadAndWriteToDirectory(layersTarFilePath ?? "", layersFilePath ?? "");
            // The layer folder names end in '/', e.g. "abc/"; `[..^1]` drops it to give the ID
            // "abc".
            var layerIds = layers.Select(layer => layer[..^1])
                .ToList();

            // Each layer's parent is the layer before it in the list, and the first has an empty
            // parent. For example, IDs [a, b] give parents ["", a] and paths like "<cache>/<tar
            // name>/b/layer.tar".
            ICollection<LayerNode> layerNodes = layerIds.Select((layer, index) => new LayerNode($"{layersFilePath}/{layer}/layer.tar", layer,
                    index == 0 ? "" : (layerIds[index - 1])))
                .ToList();

            // TryAdd keeps the first image when two images give the same stage key.
            layersPerImage.TryAdd(stage.GetKey(), layerNodes);
        }

        return layersPerImage;
    }
}
