/*
 * Collects the images of each Dockerfile. Scan-wide argument sets come first, from the settings
 * files. Then the arguments the Dockerfile collector finds in each file are stored under that
 * file's path before the image extractor resolves it. A Dockerfile that fails is logged as a
 * warning and skipped, so the remaining files are still processed.
 */
using ImageResolver.BusinessLogic.BuildArguments;
using ImageResolver.Domain;
using Peldera.Logging.Abstractions.Interfaces;

namespace ImageResolver.BusinessLogic.ImageExtractor;

public sealed class ImageExtractorStep : IImageExtractorStep
{
    private readonly IBuildArgumentReplacementService _buildArgumentReplacementService;
    private readonly BuildArgumentsDockerfileCollector _dockerfileCollector;
    private readonly IImageExtractor _imageExtractor;
    private readonly IExtendedLogger _logger;

    public ImageExtractorStep(IBuildArgumentReplacementService buildArgumentReplacementService,
        BuildArgumentsDockerfileCollector dockerfileCollector, IImageExtractor imageExtractor, IExtendedLogger logger)
    {
        _buildArgumentReplacementService = buildArgumentReplacementService;
        _dockerfileCollector = dockerfileCollector;
        _imageExtractor = imageExtractor;
        _logger = logger;
    }

    public IList<ResolvedDockerImage> ExtractImages(string baseDirectory, IEnumerable<string> containerFiles, IEnumerable<string> settingsFiles)
    {
        var setOfArguments = _buildArgumentReplacementService.CollectScanArguments(baseDirectory, settingsFiles);
        var images = new List<ResolvedDockerImage>();
        foreach (var dockerFile in containerFiles)
        {
            try
            {
                foreach (var (path, arguments) in _dockerfileCollector.CollectArguments(baseDirectory, [dockerFile]))
                {
                    // Assignment replaces any set already stored under that path, and the
                    // dictionary keeps growing across Dockerfiles.
                    setOfArguments[path] = arguments;
                }

                images.Add(_imageExtractor.ResolveDockerFile(baseDirectory, dockerFile, setOfArguments));
            }
            catch (Exception e)
            {
                // The warning carries the exception and the folder and file as context.
                _logger.Warning($"Could not resolve the images of {dockerFile}", e, new { baseDirectory, dockerFile });
            }
        }

        return images;
    }
}
