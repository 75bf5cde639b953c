/*
 * Prepares the project folder for analysis by extracting its archives first, so their contents
 * join the file listing. It registers the extracted folders in the project context so they can be
 * deleted later, then filters every file through the exclusion patterns. CollectFileMetadata goes
 * further and analyzes the kept files in parallel, recording each one's relative path, size and
 * fingerprints. CollectFilesList stops after filtering and returns full paths.
 */
using System.IO.Abstractions;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.FolderAnalysis.FileExtract;
using Peldera.SourceResolver.FolderAnalysis.FingerprintCollectors;
using Peldera.SourceResolver.Infrastructure.Extensions;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.Infrastructure.Utils;

namespace Peldera.SourceResolver.FolderAnalysis;

/// <inheritdoc />
public sealed class FolderAnalyzer : IFolderAnalyzer
{
    private readonly ICompressedFileExtractor _compressedFileExtractor;

    private readonly IFingerprintService _fingerprintService;

    private readonly IProjectContextProvider _projectContextProvider;

    private readonly IExtendedLogger _logger;

    private readonly IFileSystem _fileSystem;

    /// <summary>
    /// Initializes a new instance of the <see cref="FolderAnalyzer"/> class.
    /// </summary>
    public FolderAnalyzer(ICompressedFileExtractor compressedFileExtractor, IProjectContextProvider projectContextProvider,
        IFingerprintService fingerprintService, IExtendedLogger logger, IFileSystem fileSystem)
    {
        _projectContextProvider = projectContextProvider;
        _compressedFileExtractor = compressedFileExtractor;
        _fingerprintService = fingerprintService;
        _logger = logger;
        _fileSystem = fileSystem;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<FileMetadata>> CollectFileMetadata(FolderAnalyzerParameters parameters)
    {
        var projectContext = _projectContextProvider.GetProjectContext();
        var projectPath = projectContext.ProjectPath;

        Ensure.NotNullOrWhitespace(nameof(projectPath), projectPath);
        Ensure.DirectoryExists(projectPath);

        _logger.StartMessage(nameof(FolderAnalyzer), nameof(CollectFileMetadata), null,
            new { ProjectPath = projectPath });

        // Extraction must happen before the listing, or files inside archives would not be found.
        var extractedFolders = await _compressedFileExtractor.ExtractArchives(projectPath);

        var disposableFolders = new DisposableFolders(extractedFolders, _logger, _fileSystem);
        // Stores the same DisposableFolders object whether the key is new or already present, so a
        // later call replaces the folders registered by an earlier one.
        projectContext.AddOrUpdateContextValue("DELETE_EXTRACTED_FOLDERS", () => disposableFolders, _ => disposableFolders);

        // Searches every subfolder, including folders just extracted from archives.
        var files = _fileSystem.Directory
            .GetFiles(projectPath, "*.*", SearchOption.AllDirectories)
            .Where(s => ShouldAnalyzeFile(s, parameters))
            .ToList();

        _logger.Info($"Found a total of {files.Count} files to analyze");
        var analyzedFiles = new BlockingSegmentedList<FileMetadata>(-1);

        // At most eight files are analyzed at once. Results are added as tasks finish, so their
        // order need not follow the file listing.
        await Parallel.ForEachAsync(files, new ParallelOptions { MaxDegreeOfParallelism = 8 }, async (filename, _) =>
        {
            await AnalyzeFileAsync(filename, projectPath, analyzedFiles);
        });

        _logger.FinishMessage(nameof(FolderAnalyzer), nameof(CollectFileMetadata), null,
            new { ProjectPath = projectPath, FileCount = analyzedFiles.Count });


        // A file that failed analysis is missing from the result, so the count can be lower than
        // the number of files found.
        return analyzedFiles;
    }

    /// <inheritdoc />
    public async Task<IEnumerable<string>> CollectFilesList(FolderAnalyzerParameters parameters)
    {
        // Performs the same extraction, cleanup registration and filtering as CollectFileMetadata,
        // but without reading any file contents.
        var projectContext = _projectContextProvider.GetProjectContext();
        var projectPath = projectContext.ProjectPath;

        Ensure.NotNullOrWhitespace(nameof(projectPath), projectPath);
        Ensure.DirectoryExists(projectPath);

        _logger.StartMessage(nameof(FolderAnalyzer), nameof(CollectFilesList), null,
            new { ProjectPath = projectPath });

        var extractedFolders = await _compressedFileExtractor.ExtractArchives(projectPath);

        var disposableFolders = new DisposableFolders(extractedFolders, _logger, _fileSystem);
        projectContext.AddOrUpdateContextValue("DELETE_EXTRACTED_FOLDERS", () => disposableFolders, _ => disposableFolders);

        var files = _fileSystem.Directory
            .GetFiles(projectPath, "*.*", SearchOption.AllDirectories)
            .Where(s => ShouldAnalyzeFile(s, parameters))
            .ToList();

        _logger.Info($"Found a total of {files.Count} files to analyze");

        return files;
    }

    /// <summary>
    /// AnalyzeFileAsync.
    /// </summary>
    /// <param name="fullFilePath">full file path.</param>
    /// <param name="scanPath">scan path.</param>
    /// <param name="blockingSegmentedList">parallel collection to store metadata.</param>
    private async Task AnalyzeFileAsync(string fullFilePath, string scanPath, BlockingSegmentedList<FileMetadata> blockingSegmentedList)
    {
        try
        {
            _logger.Debug($"Analyzing file: {fullFilePath}");
            // Example: scan path "/p" and file "/p/lib/a.js" give "lib/a.js".
            var relativeFilePath = _fileSystem.Path.GetRelativePath(scanPath, fullFilePath);

            var fileSize = _fileSystem.FileInfo.New(fullFilePath).Length;

            var fingerprints = await _fingerprintService.CollectFingerprintsAsync(fullFilePath);
            // The fingerprint flag comes from the configured extensions, independent of which
            // collectors produced fingerprints.
            var fileMetadata = new FileMetadata(relativeFilePath, fileSize, fingerprints, _fingerprintService.IsFingerprint(fullFilePath));

            blockingSegmentedList.Add(fileMetadata);
        }
        catch (Exception ex)
        {
            // Errors are logged and swallowed per file, so one unreadable file does not stop the
            // parallel loop.
            _logger.Error($"Could not analyze file: {fullFilePath}", ex);
        }
    }

    /// <summary>
    /// User exclusions are checked first, then the constant ones. Any file matching neither is
    /// analyzed.
    /// </summary>
    private bool ShouldAnalyzeFile(string fullPath, FolderAnalyzerParameters folderAnalyzerParameters)
    {
        if (folderAnalyzerParameters.UserExcludePattern.IsMatchingAnyPattern(fullPath))
        {
            _logger.Debug($"FolderAnalyzer excluded {fullPath} by user excluded patterns");
            return false;
        }

        if (folderAnalyzerParameters.ExcludePattern.IsMatchingAnyPattern(fullPath))
        {
            _logger.Debug($"FolderAnalyzer excluded {fullPath} by const excluded patterns");
            return false;
        }

        if (folderAnalyzerParameters.IncludePattern.IsMatchingAnyPattern(fullPath))
        {
            _logger.Debug($"FolderAnalyzer included {fullPath} by const include patterns");
            return true;
        }

        _logger.Debug($"FolderAnalyzer included {fullPath} by unmatching any patterns");
        return true;
    }
}
