/*
 * Turns Dockerfile FROM lines into container stages that carry a registry, repository and tag.
 * ResolveDockerFile reads the file and substitutes build arguments into each image reference.
 * GetStages drops scratch and references to an earlier stage's name. It hands each remaining image
 * to the registry extractors in descending Priority, and the first non-null answer decides the
 * registry.
 */
using System.Text.RegularExpressions;
using ImageResolver.BusinessLogic.BuildArguments;
using ImageResolver.BusinessLogic.FileSystem.FileSystem;
using ImageResolver.BusinessLogic.ImageExtractor.RegistryExtractor;
using ImageResolver.Domain;

namespace ImageResolver.BusinessLogic.ImageExtractor;

public sealed class ImageExtractor : IImageExtractor
{
    private const string Scratch = "scratch";
    private const string DefaultTag = "latest";

    private static readonly Regex FromInstruction = new(
        @"^\s*FROM\s+(--platform=\S+\s+)?(?<image>\S+)(\s+AS\s+(?<name>\S+))?\s*$",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);

    private readonly IFileSystem _fileSystem;
    private readonly IBuildArgumentReplacementService _buildArgumentReplacementService;
    private readonly IEnumerable<IRepositoryExtractor> _repositoryExtractors;

    public ImageExtractor(IFileSystem fileSystem, IBuildArgumentReplacementService buildArgumentReplacementService,
        IEnumerable<IRepositoryExtractor> repositoryExtractors)
    {
        _fileSystem = fileSystem;
        _buildArgumentReplacementService = buildArgumentReplacementService;
        // Sorting once here means extractors with a higher Priority are always asked first.
        _repositoryExtractors = repositoryExtractors.OrderByDescending(extractor => extractor.Priority).ToList();
    }

    public ResolvedDockerImage ResolveDockerFile(string projectDirectory, string dockerFile,
        IDictionary<string, IDictionary<string, string>> setOfArguments)
    {
        // `.Result` blocks until the async read completes.
        var lines = _fileSystem.ReadAllLinesAsync(Path.Combine(projectDirectory, dockerFile)).Result;
        return new ResolvedDockerImage(dockerFile, GetStages(lines,
            image => _buildArgumentReplacementService.ReplaceImageName(image, dockerFile, setOfArguments)));
    }

    public ResolvedDockerImage GetResolvedDockerFromBuiltImage(string builtImage)
    {
        var stages = GetStages([builtImage], image => image);
        // The resolved image is named by the reference exactly as written.
        return new ResolvedDockerImage(FromInstruction.Match(builtImage).Groups["image"].Value, stages);
    }

    private List<ContainerStage> GetStages(IEnumerable<string> lines, Func<string, string> replaceImageName)
    {
        var stages = new List<ContainerStage>();
        var stageNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var match in lines.Select(line => FromInstruction.Match(line)).Where(match => match.Success))
        {
            var image = replaceImageName(match.Groups["image"].Value);
            var name = match.Groups["name"].Value;
            // Stage names compare case-insensitively, so "FROM base" after "AS BASE" is treated as
            // a stage reference and skipped.
            if (!image.Equals(Scratch, StringComparison.OrdinalIgnoreCase) && !stageNames.Contains(image))
            {
                var (imageName, tag) = SplitTag(image);
                var registry = _repositoryExtractors.Select(extractor => extractor.GetContainerRegistry(imageName))
                    .FirstOrDefault(info => info != null);
                // An image that no extractor recognizes is dropped without a stage.
                if (registry != null)
                {
                    stages.Add(new ContainerStage(registry.ContainerRegistry, registry.Host, registry.Image, tag, name: name));
                }
            }

            stageNames.Add(name);
        }

        return stages;
    }

    private static (string ImageName, string Tag) SplitTag(string image)
    {
        var tagSeparator = image.LastIndexOf(':');
        // A colon counts as a tag separator only after the last '/'. For example, "app:1.2" gives
        // ("app", "1.2"), "host:5000/app" gives tag "latest", and "host:5000/app:1" gives
        // ("host:5000/app", "1").
        return tagSeparator > image.LastIndexOf('/') ? (image[..tagSeparator], image[(tagSeparator + 1)..]) : (image, DefaultTag);
    }
}
