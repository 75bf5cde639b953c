/*
 * Finds archives under a project folder, extracts each one next to itself, and repeats the search
 * inside every extracted folder until the configured depth runs out. Scan arguments take
 * precedence over configuration for the depth and built-in extensions, while extra extensions and
 * the extensionless option come only from scan arguments. One extraction budget is created per
 * call and shared by every nested extraction. The returned list holds only folders this run
 * created, including nested ones, so the caller can remove them later without touching folders
 * that already existed.
 */
using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.FolderAnalysis.FileExtract;

/// <summary>
/// Service in charge of extracting compressed files in a project.
/// </summary>
public sealed class CompressedFileExtractorService : ICompressedFileExtractor
{
    private readonly IScanArgumentsProvider _scanArgumentsProvider;
    private readonly ISourceResolverConfiguration _sourceResolverConfiguration;
    private readonly IFileExtractorFactory _fileExtractorFactory;
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="CompressedFileExtractorService"/> class.
    /// </summary>
    public CompressedFileExtractorService(IScanArgumentsProvider scanArgumentsProvider, ISourceResolverConfiguration sourceResolverConfiguration,
        IFileExtractorFactory fileExtractorFactory, IFileSystem fileSystem, IExtendedLogger logger)
    {
        _scanArgumentsProvider = scanArgumentsProvider;
        _sourceResolverConfiguration = sourceResolverConfiguration;
        _fileExtractorFactory = fileExtractorFactory;
        _fileSystem = fileSystem;
        _logger = logger;
    }

    public async Task<IReadOnlyList<string>> ExtractArchives(string projectPath)
    {
        var scanArguments = _scanArgumentsProvider.GetScanArguments();

        // Null scan arguments fall back to configuration, where the extension list is a
        // comma-separated string, for example "zip, jar" becomes ["zip", "jar"] after trimming.
        var extractDepth = scanArguments?.ExtractDepth ?? _sourceResolverConfiguration.ExtractDepth;
        var extractArchives = scanArguments?.ExtractArchives ?? ParseEnvVariables(_sourceResolverConfiguration.ExtractArchives);
        // These extensions come only from scan arguments and are matched separately so that each
        // hit can be logged with the rule that caught it.
        var includeArchivesFiles = scanArguments?.IncludeArchiveFiles ?? new HashSet<string>();
        var includeExtensionlessArchives = scanArguments?.IncludeExtensionlessArchives ?? false;

        _logger.Debug($@"Configured extensions: {string.Join(',', extractArchives)}");
        _logger.Debug($"Configured depth: {extractDepth}");

        // Built once and passed down the whole recursion, so nested archives draw on the same
        // budget as top-level ones.
        var budget = new ExtractionBudget(_sourceResolverConfiguration);

        return await ExtractArchivesRecursively(projectPath, extractDepth, extractArchives, includeArchivesFiles, includeExtensionlessArchives, budget);
    }

    private static List<string> ParseEnvVariables(string extensions)
    {
        return [.. extensions.Split(',').Select(x => x.Trim())];
    }

    /// <summary>
    /// Depth counts levels. With depth 2, archives in the project are extracted, then archives
    /// found inside those folders, and the call at depth 0 returns an empty list.
    /// </summary>
    private async Task<List<string>> ExtractArchivesRecursively(string path, int depth,
        ICollection<string> archivesExtensions, ICollection<string> configurableExtensions, bool includeExtensionlessArchives, ExtractionBudget budget)
    {
        if (depth <= 0 || !_fileSystem.Directory.Exists(path))
        {
            return new List<string>();
        }

        // Searches all subfolders, so an archive anywhere below the path is found, not just at its
        // top level.
        var filesInPath = _fileSystem.Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories).ToList();
        var pathsExtractedArchives = new List<string>();

        var archivesToExtract = ArchivesToExtract(
            archivesExtensions,
            configurableExtensions,
            includeExtensionlessArchives,
            filesInPath);

        foreach (var archive in archivesToExtract)
        {
            // GetFileNameWithoutExtension strips only the last extension, so "lib/data.tar.gz"
            // extracts into "lib/data.tar".
            var extractedFolderPath = _fileSystem.Path.Combine(_fileSystem.Path.GetDirectoryName(archive) ?? string.Empty,
                _fileSystem.Path.GetFileNameWithoutExtension(archive));

            // If a file already has that name, for example a sibling "lib/data.tar", the folder
            // becomes "lib/data.tar_" instead.
            if (_fileSystem.File.Exists(extractedFolderPath))
            {
                extractedFolderPath += "_"; // Avoid folder name collision
            }

            // Recorded before extraction so the cleanup below and the returned list only involve
            // folders this run creates.
            var directoryExistsBeforeExtract = _fileSystem.Directory.Exists(extractedFolderPath);

            try
            {
                _logger.Debug($"Extracting: {archive}");

                if (directoryExistsBeforeExtract)
                {
                    _logger.Debug($"{extractedFolderPath} already exists folder removal will be skipped");
                }
                else
                {
                    // The folder is recorded before the extractor lookup and before extraction
                    // succeeds.
                    pathsExtractedArchives.Add(extractedFolderPath);
                    _logger.Debug($"Scheduling folder removal for {extractedFolderPath}");
                }
                // A null extractor means the archive is logged and skipped, and the loop moves on
                // to the next archive.
                var extractor = await _fileExtractorFactory.GetExtractor(archive);
                if (extractor is null)
                {
                    _logger.Warning($"{archive} extraction is not supported");
                    continue;
                }

                await extractor.Extract(archive, extractedFolderPath, budget, null);

                // Only the freshly extracted folder is scanned at one level less depth, so
                // already-searched project files are not revisited.
                var extractedPathsFromArchive = await ExtractArchivesRecursively(
                    extractedFolderPath, depth - 1, archivesExtensions, configurableExtensions, includeExtensionlessArchives, budget);

                pathsExtractedArchives.AddRange(extractedPathsFromArchive);
            }
            catch (Exception ex)
            {
                _logger.Warning($"Could not extract from file: {archive}", ex);
                // A failed extraction removes partial output only if the folder did not exist
                // beforehand. The exception is logged, not rethrown, so other archives still get
                // processed.
                if (_fileSystem.Directory.Exists(extractedFolderPath) && !directoryExistsBeforeExtract)
                {
                    _fileSystem.Directory.Delete(extractedFolderPath, recursive: true);
                }
            }
        }

        return pathsExtractedArchives;
    }

    /// <summary>
    /// Gathers candidates from three sources: built-in extensions, configurable extensions and, if
    /// enabled, files with no extension. Suffix matching is case-insensitive, so "zip" matches
    /// "A.ZIP".
    /// </summary>
    private IEnumerable<string> ArchivesToExtract(IEnumerable<string> archivesExtensions,
        ICollection<string> configurableExtensions,
        bool includeExtensionlessArchives,
        IReadOnlyList<string> filesInPath)
    {
        var builtInArchives = archivesExtensions
            .SelectMany(archiveExtensions => filesInPath.Where(s => s.EndsWith("." + archiveExtensions, StringComparison.InvariantCultureIgnoreCase)));

        var configurableArchives =
            configurableExtensions.SelectMany(configurableExtension => filesInPath
                    .Where(s => s.EndsWith("." + configurableExtension, StringComparison.InvariantCultureIgnoreCase))
                    .Select(file => (file, configurableExtension)))
                .ToList();

        configurableArchives
            .ForEach(x => _logger.Info($"File {x.file} matched by rule : {x.configurableExtension}"));

        // Any file whose path has no extension is treated as an archive candidate here, such as a
        // file named "LICENSE".
        List<string> extensionlessArchives = includeExtensionlessArchives
            ? filesInPath.Where(s => string.IsNullOrEmpty(_fileSystem.Path.GetExtension(s))).ToList()
            : new List<string>();

        extensionlessArchives.ForEach(extensionlessFile => _logger.Info($"File {extensionlessFile} matched by --include-extensionless-archives flag"));

        // Distinct removes files that several rules matched, for example both "gz" and "tar.gz",
        // so each archive is extracted once.
        return builtInArchives.Concat(extensionlessArchives).Concat(configurableArchives.Select(x => x.file)).Distinct();
    }
}
