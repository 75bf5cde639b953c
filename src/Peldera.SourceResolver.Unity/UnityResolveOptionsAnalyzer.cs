/*
 * Turns a scan's file list into Unity resolve options. It keeps manifest.json files whose JSON has
 * a "dependencies" map. For each one it prefers a sibling packages-lock.json, and without it
 * collects package.json files exactly one folder below the manifest's folder. Options are keyed by
 * the manifest's relative path, a failure for one manifest is logged and skipped, and finally the
 * manifests plus all collected configuration files are stored for the scan. The run is timed under
 * a Unity label.
 */
using System.IO.Abstractions;
using Peldera.Infra;
using Peldera.SourceResolver.Infrastructure.Json;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.StoreScanFiles;
using Peldera.SourceResolver.Unity.DependencyResolution.Models;
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.SourceResolver.Unity;

public sealed class UnityResolveOptionsAnalyzer : IResolveOptionsAnalyzer
{
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IScanArguments _scanArguments;
    private readonly IStoreScanFiles _storeScanFiles;
    private readonly ICustomConverter _customConverter;

    public UnityResolveOptionsAnalyzer(IFileSystem fileSystem, IExtendedLogger logger,
        IExecutionTimeCollector executionTimeCollector, IScanArgumentsProvider scanArgumentsProvider,
        IStoreScanFiles storeScanFiles, ICustomConverter customConverter)
    {
        _fileSystem = fileSystem;
        _logger = logger;
        _executionTimeCollector = executionTimeCollector;
        // Scan arguments are read once at construction and reused for every store call.
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _storeScanFiles = storeScanFiles;
        _customConverter = customConverter;
    }

    public bool IsQuickAnalyzer => false;

    public async Task<DependencyResolutionConfiguration> GenerateResolveOptions(IEnumerable<string> relativeFilePaths,
        string baseDirectory)
    {
        var customLabels = new Dictionary<string, string>(){{"PackageManager", "Unity"}};
        return await _executionTimeCollector.CollectExecutionTimeForPackageManagerAsync(
            async () => await GenerateResolveOptionsAnalyzer(relativeFilePaths, baseDirectory),
            "ResolveOptionsAnalyzerPM", customLabels);
    }

    private async Task<DependencyResolutionConfiguration> GenerateResolveOptionsAnalyzer(
        IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var supportedFilesConfiguration = new DependencyResolutionConfiguration();
        var existingManifestFilesRelativePaths =
            await GetManifestFilesRelativePaths(baseDirectory, relativeFilePaths);
        foreach (var existingManifestRelativePath in existingManifestFilesRelativePaths)
        {
            try
            {
                var fullManifestFilePath =
                    _fileSystem.Path.Combine(baseDirectory, existingManifestRelativePath);
                var lockFileFullPath = GetLockFileFullPath(fullManifestFilePath);
                if (_fileSystem.File.Exists(lockFileFullPath))
                {
                    supportedFilesConfiguration.ConfigurationFiles.Add(_fileSystem.Path.GetRelativePath(baseDirectory,
                        lockFileFullPath!));
                }

                var hasLockFile = _fileSystem.File.Exists(lockFileFullPath);
                // With a lock file present no package.json files are collected, since the resolver
                // then reads only the lock file.
                var transitiveRelativeFilePaths = hasLockFile
                    ? new List<string>()
                    : GetPackageManifestTransitiveDependenciesFilesRelativePaths(relativeFilePaths,
                        existingManifestRelativePath);

                supportedFilesConfiguration.ConfigurationFiles.AddRange(transitiveRelativeFilePaths);

                // The manifest and lock paths given here are full paths, while the configuration
                // key below is relative. The lock path is passed even when that file is missing,
                // and the flag tells the resolver to ignore it.
                var unityResolveOptions =
                    new UnityResolveOptions(fullManifestFilePath, lockFileFullPath, hasLockFile,
                        transitiveRelativeFilePaths);
                // A second entry under the same relative path would make Add throw; the catch
                // below would log it.
                supportedFilesConfiguration.FileResolveConfigurations.Add(existingManifestRelativePath,
                    unityResolveOptions);
            }
            catch (Exception e)
            {
                // Catching per manifest lets the remaining manifests still be configured.
                _logger.Warning("Fail to add " + existingManifestRelativePath + " to resolution", e);
            }
        }

        // Includes every matched manifest, even one that failed above, together with the lock and
        // package.json files gathered for the others.
        var scanArgumentFiles = existingManifestFilesRelativePaths
            .Concat(supportedFilesConfiguration.ConfigurationFiles);
        await _storeScanFiles.Store(baseDirectory, _scanArguments, scanArgumentFiles);

        return supportedFilesConfiguration;
    }

    private IEnumerable<string> GetPackageManifestTransitiveDependenciesFilesRelativePaths(
        IEnumerable<string> relativeFilePaths,
        string manifestFile)
    {
        var manifestDirectory =
            _fileSystem.Path.GetDirectoryName(manifestFile) ?? string.Empty;
        // Example: for manifest "P/Packages/manifest.json" the folder is "P/Packages".
        // "P/Packages/com.x/package.json" is kept because its grandparent folder equals it, while
        // "P/Packages/com.x/sub/package.json" is dropped. A root manifest has folder "" and keeps
        // "com.x/package.json". The file name must match exactly, case included.
        return relativeFilePaths.Where(filename =>
                _fileSystem.Path.GetFileName(filename).Equals(Constants.TransitiveManifestFileName))
            .Where(filename => filename.StartsWith(manifestDirectory))
            .Where(filename => manifestDirectory.Equals(
                _fileSystem.Path.GetDirectoryName(_fileSystem.Path.GetDirectoryName(filename))));
    }

    /// <summary>
    /// The lock file is expected beside the manifest; a path with no directory yields just the bare
    /// lock file name.
    /// </summary>
    private string GetLockFileFullPath(string manifestFilePath)
    {
        return _fileSystem.Path.Combine(
            _fileSystem.Path.GetDirectoryName(manifestFilePath) ?? string.Empty,
            Constants.LockFileName);
    }

    private ValueTask<List<string>> GetManifestFilesRelativePaths(
        string baseDirectory,
        IEnumerable<string> relativeFilePaths)
    {
        // Matches the exact file name first, so only candidates are opened and parsed, each waited
        // on synchronously.
        return relativeFilePaths.ToAsyncEnumerable()
            .Where(filename => Constants.ManifestFileName.Equals(_fileSystem.Path.GetFileName(filename)))
            .Where(f => IsUnityManifest(baseDirectory, f).Result)
            .ToListAsync();
    }

    private async ValueTask<bool> IsUnityManifest(string baseDirectory, string relativePath)
    {
        var manifestPath = _fileSystem.Path.Combine(baseDirectory, relativePath);
        var unityDependencies =
            await _customConverter.DeserializeFromJsonFile<UnityDependencies>(manifestPath);

        // A manifest.json counts as Unity only if it has a non-null "dependencies" map; a null
        // result or a missing property excludes it.
        return unityDependencies?.Dependencies != null;
    }
}
