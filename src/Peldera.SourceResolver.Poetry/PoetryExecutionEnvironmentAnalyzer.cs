/*
 * Chooses the execution environment for running Poetry from the first qualifying manifest among
 * the given paths, the feature flags and the project's Python version. GetExecutionEnvironment
 * keeps only pyproject.toml and poetry.lock names. It drops pyproject files with no [tool.poetry]
 * line and entries that are their own directory's existing poetry.lock. It then returns one
 * environment for the first manifest that gets through, or an empty sequence.
 */
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using System.IO.Abstractions;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.FeatureFlags;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;
using System.Diagnostics.CodeAnalysis;

namespace Peldera.SourceResolver.Poetry;

[ExcludeFromCodeCoverage]
internal sealed class PoetryExecutionEnvironmentAnalyzer : IExecutionEnvironmentAnalyzer
{
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;
    private readonly IScanArguments _scanArguments;
    private readonly IFeatureFlags _featureFlags;
    private readonly CancellationTokenContext _cancellationToken;

    public PoetryExecutionEnvironmentAnalyzer(
        IFileSystem fileSystem,
        IExtendedLogger logger,
        IScanArgumentsProvider scanArgumentsProvider,
        IFeatureFlagsProvider featureFlagsProvider,
        ICancellationTokenProvider cancellationTokenProvider)
    {
        _logger = logger;
        _fileSystem = fileSystem;
        // Scan arguments, flags and the cancellation context are read once here and reused for
        // every call.
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _featureFlags = featureFlagsProvider.GetFeatureFlags();
        _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();
    }

    public async Task<IEnumerable<ExecutionEnvironment>> GetExecutionEnvironment(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var manifests = GetManifests(relativeFilePaths);

        foreach (var manifestFileRelativePath in manifests)
        {
            try
            {
                var manifestFilePath = _fileSystem.Path.Combine(baseDirectory, manifestFileRelativePath);

                // A pyproject.toml with no [tool.poetry] line is skipped. Paths ending in
                // poetry.lock pass this check, and a path that does not exist counts as Poetry.
                if (await IsNotPoetry(manifestFilePath) && !manifestFilePath.EndsWith("poetry.lock"))
                {
                    continue;
                }

                var lockFilePath = GetLockFilePath(manifestFilePath);

                // An existing poetry.lock entry resolves to itself here and is skipped, so it
                // never selects the environment. A missing lock file gives null and does not
                // match.
                if (manifestFilePath == lockFilePath)
                {
                    continue;
                }
            }
            catch (Exception exception)
            {
                _logger.ExecutionEnvironmentAnalyzerFailed(exception);

                continue;
            }

            try
            {
                // Without the flag the result is Python 3.11. With the flag the fallback becomes
                // 3.13, and the project setting maps 3.11 through 3.14. For example "3.12" gives
                // PoetryPython312, while "3.10" or an empty value keeps PoetryPython313.
                var defaultExecutionEnvironment = ExecutionEnvironment.PoetryPython311;
                if (_featureFlags.LanguageVersionsEnable)
                {
                    defaultExecutionEnvironment = ExecutionEnvironment.PoetryPython313;
                    var pythonLanguageVersion = _scanArguments.ProjectSettings.LanguageVersions.PythonLanguageVersion;
                    if (!string.IsNullOrEmpty(pythonLanguageVersion))
                    {
                        defaultExecutionEnvironment = pythonLanguageVersion switch
                        {
                            "3.11" => ExecutionEnvironment.PoetryPython311,
                            "3.12" => ExecutionEnvironment.PoetryPython312,
                            "3.13" => ExecutionEnvironment.PoetryPython313,
                            "3.14" => ExecutionEnvironment.PoetryPython314,
                            _ => defaultExecutionEnvironment
                        };
                    }
                }
                _logger.ExecutionEnvironmentAdded(defaultExecutionEnvironment);
                // Returning on the first qualifying manifest means the result holds at most one
                // environment. If choosing throws, the failure is logged and the next manifest is
                // tried.
                return defaultExecutionEnvironment.ToSingleItemArray();
            }
            catch (Exception)
            {
                _logger.ExecutionEnvironmentNoFound();
            }
        }
        return Enumerable.Empty<ExecutionEnvironment>();
    }

    private IEnumerable<string> GetManifests(IEnumerable<string> relativeFilePaths) =>
        relativeFilePaths.Where(filePath => _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase("pyproject.toml") || _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase("poetry.lock"));

    private string? GetLockFilePath(string manifestFilePath)
    {
        // A null directory becomes an empty string, which gives a bare poetry.lock path. The
        // method returns that path only when the file exists.
        var baseDirectory = _fileSystem.Path.GetDirectoryName(manifestFilePath) ?? string.Empty;
        var lockFilePath = _fileSystem.Path.Combine(baseDirectory, "poetry.lock");

        if (!_fileSystem.File.Exists(lockFilePath))
        {
            return null;
        }

        return lockFilePath;
    }

    /// <summary>
    /// Reads lines lazily under the scan cancellation token and stops at the first non-empty line
    /// whose trimmed text starts with [tool.poetry]. If no such line exists, the result is null and
    /// so true. A line such as [tool.poetry.dependencies] does not match, and a missing file
    /// returns false.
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
