/*
 * Builds Poetry resolve options for each matching manifest in a scan and stores the scanned files.
 * GenerateResolveOptions times GenerateResolveOptionsAnalyzer. That method picks one execution
 * environment, then creates a PoetryResolveOptions for each pyproject.toml or poetry.lock that
 * passes the Poetry check. It also records any sibling poetry.toml once as a configuration file.
 * Finally it hands every name-matched manifest and the configuration files to the file store
 * before returning the configuration.
 */
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.FeatureFlags;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.StoreScanFiles;
using System.IO.Abstractions;

namespace Peldera.SourceResolver.Poetry;

public sealed class PoetryResolveOptionsAnalyzer : IResolveOptionsAnalyzer
{
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IScanArguments _scanArguments;
    private readonly IStoreScanFiles _storeScanFiles;
    private readonly CancellationTokenContext _cancellationToken;
    private readonly PoetryExecutionEnvironmentAnalyzer _executionEnvironmentAnalyzer;

    public PoetryResolveOptionsAnalyzer(
        IFileSystem fileSystem,
        IExtendedLogger logger,
        IExecutionTimeCollector executionTimeCollector,
        IScanArgumentsProvider scanArgumentsProvider,
        IStoreScanFiles storeScanFiles,
        ICancellationTokenProvider cancellationTokenProvider,
        IFeatureFlagsProvider featureFlagsProvider)
    {
        _fileSystem = fileSystem;
        _logger = logger;
        _executionTimeCollector = executionTimeCollector;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _storeScanFiles = storeScanFiles;
        _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();
        // The environment analyzer is built here from the same providers, so it uses the same file
        // system, scan arguments, flags and cancellation token as this class.
        _executionEnvironmentAnalyzer = new PoetryExecutionEnvironmentAnalyzer(_fileSystem,_logger, scanArgumentsProvider, featureFlagsProvider, cancellationTokenProvider);
    }

    public bool IsQuickAnalyzer => false;
    public async Task<DependencyResolutionConfiguration> GenerateResolveOptions(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        // Labels the timing with Poetry as the package manager.
        var metricTags = new Dictionary<string, string>
        {
            { "PackageManager", "Poetry" }
        };

        return await _executionTimeCollector.CollectExecutionTimeForPackageManagerAsync(
                    () => GenerateResolveOptionsAnalyzer(relativeFilePaths, baseDirectory),
                    "ResolveOptionsAnalyzerPM",
                    metricTags);
    }

    private async Task<DependencyResolutionConfiguration> GenerateResolveOptionsAnalyzer(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var dependencyResolutionConfiguration = new DependencyResolutionConfiguration();

        // Only partial-result scans ask the environment analyzer, taking its first environment or
        // the type's default when it finds none. Other scans use ExecutionEnvironment.Default. The
        // one value is shared by every manifest in this call.
        var executionEnvironment =
            _scanArguments.ShouldResolvePartialResults
            ? (await _executionEnvironmentAnalyzer.GetExecutionEnvironment(relativeFilePaths, baseDirectory)).FirstOrDefault()
            : ExecutionEnvironment.Default;

        // The filter is lazy, so it runs again when the files to store are gathered.
        var manifestFilesRelativePaths = GetManifestsRelativePaths(relativeFilePaths);
        foreach (var manifestFileRelativePath in manifestFilesRelativePaths)
        {
            try
            {
                var manifestFileFullPath = _fileSystem.Path.Combine(baseDirectory, manifestFileRelativePath);

                // A pyproject.toml without a [tool.poetry] line is skipped. Paths ending in
                // poetry.lock, and paths that do not exist, are kept.
                if (await IsNotPoetry(manifestFileFullPath) && !manifestFileFullPath.EndsWith("poetry.lock"))
                {
                    continue;
                }

                var lockFileFullPath = GetLockFileFullPath(manifestFileFullPath);
                // For "app/poetry.lock" that exists, the lock path equals the manifest path, so
                // the flag is true and the resolver reports NotAProjectFile. For
                // "app/pyproject.toml" beside a lock file, LockFile is set and the flag is false.
                // Without a lock file, LockFile is null.
                var fileShouldNotBeResolved = manifestFileFullPath == lockFileFullPath;
                var resolveOptions = new PoetryResolveOptions(manifestFileFullPath, executionEnvironment, lockFileFullPath, fileShouldNotBeResolved);
                dependencyResolutionConfiguration.FileResolveConfigurations.Add(manifestFileRelativePath, resolveOptions);

                var configurationFileRelativePath = GetConfigurationFileRelativePath(baseDirectory, manifestFileFullPath);
                // pyproject.toml and poetry.lock in the same folder both find the same
                // poetry.toml, and the Contains check keeps it to one entry.
                if (!string.IsNullOrEmpty(configurationFileRelativePath) && !dependencyResolutionConfiguration.ConfigurationFiles.Contains(configurationFileRelativePath))
                {
                    dependencyResolutionConfiguration.ConfigurationFiles.Add(configurationFileRelativePath);
                }
            }
            catch (Exception exception)
            {
                // A manifest that throws is logged and left out, and the loop goes on with the
                // rest.
                _logger.Warning("Fail to add " + manifestFileRelativePath + " to resolution", exception);
            }
        }

        // Every name-matched manifest is stored, including ones skipped as non-Poetry or that
        // failed above, together with each distinct poetry.toml.
        var filesToStore = manifestFilesRelativePaths.Concat(dependencyResolutionConfiguration.ConfigurationFiles);
        await _storeScanFiles.Store(baseDirectory, _scanArguments, filesToStore);

        return dependencyResolutionConfiguration;
    }

    private IEnumerable<string> GetManifestsRelativePaths(IEnumerable<string> relativeFilePaths) =>
        relativeFilePaths.Where(filePath => _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase("pyproject.toml") || _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase("poetry.lock"));

    private string? GetLockFileFullPath(string manifestFilePath)
    {
        var baseDirectory = _fileSystem.Path.GetDirectoryName(manifestFilePath) ?? string.Empty;
        var lockFilePath = _fileSystem.Path.Combine(baseDirectory, "poetry.lock");

        if (!_fileSystem.File.Exists(lockFilePath))
        {
            return null;
        }

        return lockFilePath;
    }

    /// <summary>
    /// Returns the sibling poetry.toml relative to the scan root, or null if it does not exist. For
    /// example, root "/repo" and manifest "/repo/app/pyproject.toml" give "app/poetry.toml".
    /// </summary>
    private string? GetConfigurationFileRelativePath(string baseDirectory, string manifestFilePath)
    {
        var manifestFileDirectory = _fileSystem.Path.GetDirectoryName(manifestFilePath) ?? string.Empty;
        var poetryTomlPath = _fileSystem.Path.Combine(manifestFileDirectory, "poetry.toml");

        if (!_fileSystem.File.Exists(poetryTomlPath))
        {
            return null;
        }

        return _fileSystem.Path.GetRelativePath(baseDirectory, poetryTomlPath);
    }

    /// <summary>
    /// This is the same test as in the environment analyzer: true only for an existing file that
    /// has no line starting with [tool.poetry].
    /// </summary>
    private async Task<bool> IsNotPoetry(string manifestFilePath)
    {
        if (!_fileSystem.File.Exists(manifestFilePath))
        {
            return false;
        }

        return string.IsNullOrEmpty(await _fileSystem.File.ReadLinesAsync(manifestFilePath, _cancellationToken.ScanCombinedCancellationToken)
            .Where(c => !string.IsNullOrEmpty(c))
            .FirstOrDefaultAsync(s => s.Trim().StartsWith("[tool.poetry]"), _cancellationToken.ScanCombinedCancellationToken));
    }
}
