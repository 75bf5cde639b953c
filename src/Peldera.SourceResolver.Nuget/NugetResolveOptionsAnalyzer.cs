/*
 * Builds the per-file resolution configuration for a NuGet scan. NuGet.Config files are recorded
 * as configuration files, and manifests under a config's directory are paired with that config and
 * their dotnet execution environment, deepest config first. Manifests left over fall back to the
 * user configuration file path, or to none. Legacy manifests and props files get fixed resolve
 * options. All relevant files, including lock files, are then stored before the configuration is
 * returned, and the whole run is timed under the Nuget package-manager tag.
 */
using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Nuget.DotnetFramework;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.ConfigurationManager.Legacy;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.StoreScanFiles;

namespace Peldera.SourceResolver.Nuget;

public sealed class NugetResolveOptionsAnalyzer : IResolveOptionsAnalyzer
{
    private readonly IDotnetFrameworkProvider _dotnetFrameworkProvider;
    private readonly IConfigurationFileProvider _configurationFileProvider;
    private readonly IExtendedLogger _logger;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    /// <summary>
    /// Scan arguments are read once in the constructor and reused for every Store call.
    /// </summary>
    private readonly IScanArguments _scanArguments;
    private readonly IStoreScanFiles _storeScanFiles;
    private readonly IFileSystem _fileSystem;

    public NugetResolveOptionsAnalyzer(IDotnetFrameworkProvider dotnetFrameworkProvider,
        IConfigurationFileProvider configurationFileProvider,
        IExtendedLogger logger,
        IExecutionTimeCollector executionTimeCollector,
        IScanArgumentsProvider scanArgumentsProvider,
        IStoreScanFiles storeScanFiles,
        IFileSystem fileSystem)
    {
        _dotnetFrameworkProvider = dotnetFrameworkProvider;
        _configurationFileProvider = configurationFileProvider;
        _logger = logger;
        _executionTimeCollector = executionTimeCollector;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _storeScanFiles = storeScanFiles;
        _fileSystem = fileSystem;
    }

    public bool IsQuickAnalyzer => false;

    public Task<DependencyResolutionConfiguration> GenerateResolveOptions(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var collectionTags = new Dictionary<string, string>
        {
            {"PackageManager", "Nuget"}
        };
        return _executionTimeCollector.CollectExecutionTimeForPackageManagerAsync(() => GenerateResolveOptionsAnalyzer(relativeFilePaths, baseDirectory), "ResolveOptionsAnalyzerPM", collectionTags);
    }

    private async Task<DependencyResolutionConfiguration> GenerateResolveOptionsAnalyzer(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var dependencyResolutionConfiguration = new DependencyResolutionConfiguration();
        // This path can be null, and the fallback loop turns null into Maybe.None.
        var userConfigurationFileFullPath = _configurationFileProvider.GetConfigurationFilePath(baseDirectory, "NuGet.Config", ResolvingModuleType.NugetDependencyResolver);
        
        // The ordered query is not materialized, so it is re-evaluated on each enumeration: by
        // AddRange, by the loop and by the final Concat.
        var nugetConfigFilesRelativePaths = GetNugetConfigFilesRelativePaths(relativeFilePaths);
        dependencyResolutionConfiguration.ConfigurationFiles.AddRange(nugetConfigFilesRelativePaths);

        // Materialized into a set because manifests are removed from it as configs claim them, and
        // the leftovers feed the fallback loop.
        var manifestFilesRelativePaths = GetManifestsFilesRelativePaths(relativeFilePaths).ToHashSet();
        foreach (var nugetConfigRelativePath in nugetConfigFilesRelativePaths)
        {
            try
            {
                // A config at the scan root, such as "NuGet.Config", has an empty directory name,
                // and an empty directory matches every manifest.
                var nugetFileDirectory = _fileSystem.Path.GetDirectoryName(nugetConfigRelativePath) ?? string.Empty;
                // The separator is appended so that "src/app" does not match
                // "src/application/x.csproj". The prefix comparison ignores case.
                var manifestFilesSameDirectory = manifestFilesRelativePaths.Where(s => nugetFileDirectory == string.Empty
                    || s.StartsWith(nugetFileDirectory + _fileSystem.Path.DirectorySeparatorChar, StringComparison.InvariantCultureIgnoreCase));

                var nugetConfigFullPath = _fileSystem.Path.Combine(baseDirectory, nugetConfigRelativePath);
                foreach (var csprojFile in manifestFilesSameDirectory)
                {
                    var executionEnvironment = await _dotnetFrameworkProvider.GetDotnetEnvironment(baseDirectory, csprojFile);
                    // TryAdd keeps any existing entry, so a manifest already bound stays with the
                    // first config that claimed it.
                    dependencyResolutionConfiguration.FileResolveConfigurations.TryAdd(csprojFile,
                        new NugetResolveOptions(Maybe<string>.Set(nugetConfigFullPath), executionEnvironment));
                    manifestFilesRelativePaths.Remove(csprojFile);
                }
            }
            catch (Exception e)
            {
                // A failure is logged per config, and the loop then continues with the next
                // config.
                LogException(nugetConfigRelativePath, e);
            }
        }
        
        // ToArray snapshots the manifests that no config claimed.
        foreach (var manifestFileRelativePath in manifestFilesRelativePaths.ToArray())
        {
            try
            {
                // Every remaining manifest gets the same config choice: the user configuration
                // file when one was found, otherwise None.
                var nugetConfigFullPath = userConfigurationFileFullPath == null ?
                    Maybe<string>.None :
                    Maybe<string>.Set(userConfigurationFileFullPath);

                var executionEnvironment = await _dotnetFrameworkProvider.GetDotnetEnvironment(baseDirectory, manifestFileRelativePath);
                dependencyResolutionConfiguration.FileResolveConfigurations.TryAdd(manifestFileRelativePath,
                    new NugetResolveOptions(nugetConfigFullPath, executionEnvironment));
            }
            catch (Exception e)
            {
                LogException(manifestFileRelativePath, e);
            }
        }

        // Unlike the TryAdd calls above, Add throws on a key that is already present, and nothing
        // in this method catches that.
        var legacyManifestFilesRelativePaths = GetLegacyManifestFilesRelativePaths(relativeFilePaths);
        foreach (var legacyManifestFilesRelativePath in legacyManifestFilesRelativePaths)
        {
            // Legacy manifests are routed by name to NugetLegacyDependencyResolver, which matches
            // the named registration in NugetRegistrarModule.
            dependencyResolutionConfiguration.FileResolveConfigurations.Add(legacyManifestFilesRelativePath,
                new ResolveOptions(DependencyType.Direct, "NugetLegacyDependencyResolver", false));
        }

        var propsFilesRelativePaths = GetPropsFilesRelativePaths(relativeFilePaths);
        foreach (var propsFilesRelativePath in propsFilesRelativePaths)
        {
            // Props files carry an empty resolver name and set the last flag to true, unlike the
            // manifest and legacy entries.
            dependencyResolutionConfiguration.FileResolveConfigurations.Add(propsFilesRelativePath,
                new ResolveOptions(DependencyType.Direct, String.Empty, true));
        }
        
        // Lock files get no resolve options and are only stored.
        var lockFilesRelativePaths = GetLockFilesRelativePaths(relativeFilePaths);
        // The manifest query runs again here, so manifests bound to configs are still stored.
        // Config paths are included both directly and through ConfigurationFiles, so they can
        // appear twice.
        var relativeFilePathsToStore = GetManifestsFilesRelativePaths(relativeFilePaths)
            .Concat(nugetConfigFilesRelativePaths)
            .Concat(legacyManifestFilesRelativePaths)
            .Concat(propsFilesRelativePaths)
            .Concat(lockFilesRelativePaths)
            .Concat(dependencyResolutionConfiguration.ConfigurationFiles);
        await _storeScanFiles.Store(baseDirectory, _scanArguments, relativeFilePathsToStore);
        return dependencyResolutionConfiguration;
    }

    /// <summary>
    /// Matched by file name, ignoring case, and sorted longest path first. For example,
    /// "src/app/NuGet.Config" (20 chars) is processed before "NuGet.Config" (12), so the nested
    /// config claims its manifests before the root config can.
    /// </summary>
    private IOrderedEnumerable<string> GetNugetConfigFilesRelativePaths(IEnumerable<string> relativeFilePaths)
    {
        return relativeFilePaths
            .Where(s => _fileSystem.Path.GetFileName(s).Equals("NuGet.Config", StringComparison.InvariantCultureIgnoreCase))
            .OrderByDescending(s => s.Length);
    }

    /// <summary>
    /// Sorting by length only changes iteration order; the caller turns the result into an
    /// unordered set.
    /// </summary>
    private static IEnumerable<string> GetManifestsFilesRelativePaths(IEnumerable<string> relativeFilePaths)
    {
        return relativeFilePaths
            .Where(s => Constants.ManifestFilePattern.IsMatchingAnyPattern(s))
            .OrderByDescending(s => s.Length);
    }

    private static IEnumerable<string> GetLegacyManifestFilesRelativePaths(IEnumerable<string> relativeFilePaths)
    {
        return relativeFilePaths.Where(s => Constants.LegacyManifestFilePattern.IsMatchingAnyPattern(s));
    }

    private static IEnumerable<string> GetPropsFilesRelativePaths(IEnumerable<string> relativeFilePaths)
    {
        // Props and lock patterns are matched against the lower-cased path, while manifest and
        // legacy patterns get the path unchanged.
        return relativeFilePaths.Where(s => Constants.DirectoryPropsFilePattern.IsMatchingAnyPattern(s.ToLower()));
    }

    private static IEnumerable<string> GetLockFilesRelativePaths(IEnumerable<string> relativeFilePaths)
    {
        return relativeFilePaths.Where(s => Constants.PackageLockFilePattern.IsMatchingAnyPattern(s.ToLower()));
    }

    /// <summary>
    /// Removes every invalid file-name character from the path before logging. "/" is one of them,
    /// so "src/app.csproj" is logged as "srcapp.csproj".
    /// </summary>
    private void LogException(string fileName, Exception ex)
    {
        var sanitizeFileName = _fileSystem.Path.GetInvalidFileNameChars()
            .Select(c => $"{c}")
            .Aggregate(fileName, (acc, cur) => acc.Replace(cur, ""));
        
        _logger.Warning($"Fail to add {sanitizeFileName} to resolution", ex);
    }
}
