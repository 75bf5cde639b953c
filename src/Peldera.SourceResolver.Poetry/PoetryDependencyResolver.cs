/*
 * Resolves one Poetry manifest's dependencies and reports the outcome as a resolution result,
 * timed by the execution-time collector. BuildDependencyResolutionResults resets the shared
 * resolution service, rejects options that are not Poetry ones, and short-circuits files marked
 * not to be resolved. Otherwise it lets the Poetry service fill that shared service with the tree.
 * Failures become statuses instead of propagating, and every outcome except the rejection is
 * finished through GetDependencyResolutionResult.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.Poetry.Services;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.Poetry;

public sealed class PoetryDependencyResolver : IDependencyResolver
{
    /// <summary>
    /// Stateful builder used across one call: it is reset at the start, filled by the Poetry
    /// service during resolution, then stamped with status fields and ended to produce the result.
    /// </summary>
    private readonly IDependencyResolutionService _dependencyResolutionService;
    private readonly IPoetryService _poetryService;
    private readonly IExtendedLogger _logger;
    private readonly IExecutionTimeCollector _executionTimeCollector;

    public PoetryDependencyResolver(
        IDependencyResolutionService dependencyResolutionService, 
        IPoetryService poetryService,       
        IExtendedLogger logger,
        IExecutionTimeCollector executionTimeCollector)
    {
        _dependencyResolutionService = dependencyResolutionService;
        _poetryService = poetryService;
        _logger = logger;
        _executionTimeCollector=executionTimeCollector;
    }

    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(string baseDirectory, string relativeFilePath, ResolveOptions resolveOptions)
    {
        // The cast gives a null environment when the options are not Poetry ones, and that case
        // returns before the environment is used. The collector also receives the flow name, the
        // manifest path and the package-manager label.
        return _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(() => BuildDependencyResolutionResults(resolveOptions, baseDirectory, relativeFilePath, (resolveOptions as PoetryResolveOptions)?.TargetExecutionEnvironment), "DependencyResolver", relativeFilePath, "Poetry");
    }

    private async Task<IEnumerable<DependencyResolutionResult>> BuildDependencyResolutionResults(
        ResolveOptions resolveOptions,
        string baseDirectory,
        string relativeFilePath,
        ExecutionEnvironment? executionEnvironment)
    {
        _logger.Info("Started Poetry ResolveDependencies");

        // Clears whatever an earlier manifest left in the shared service, so status, file or tree
        // from a prior call cannot carry into this result.
        _dependencyResolutionService.ResetDependencyResolution();

        if(resolveOptions is not PoetryResolveOptions poetryResolveOptions || resolveOptions.DependencyType != Infrastructure.DependencyType.poetry)
        {
            _logger.Debug("This project should not be resolved by Poetry");
            return new DependencyResolutionResult(null).ToArray();
        }

        // The options analyzer sets this when the entry is the poetry.lock file itself, so it is
        // reported as NotAProjectFile instead of being resolved.
        if (poetryResolveOptions.FileShouldNotBeResolved)
        {
            return GetDependencyResolutionResult(DependencyResolverStatus.NotAProjectFile, relativeFilePath).ToArray();
        }

        try
        {
            // The Poetry service writes the dependency tree into the shared resolution service.
            // The environment comes from the Poetry options, because the cast above succeeded.
            await _poetryService.ResolveDependencyTree(poetryResolveOptions, 
                baseDirectory, 
                relativeFilePath,
                _dependencyResolutionService,
                executionEnvironment!);

            return GetDependencyResolutionResult(DependencyResolverStatus.Completed, relativeFilePath).ToArray();
        }
        catch (PackageManagerException packageManagerException)
        {
            packageManagerException.Log(_logger);

            return GetDependencyResolutionResult(
                packageManagerException.Status,
                relativeFilePath,
                packageManagerException.Message).ToArray();
        }
        catch (Exception exception)
        {
            _logger.Warning(exception.Message, exception);
            return GetDependencyResolutionResult(
                dependencyResolverStatus: DependencyResolverStatus.ErrorOnResolvingDependencies,
                relativeFilePath,
                exception.Message).ToArray();
        }
    }

    /// <summary>
    /// A null message is stored as an empty string. The four setters run before
    /// EndDependencyResolution, which produces the result.
    /// </summary>
    private DependencyResolutionResult GetDependencyResolutionResult(DependencyResolverStatus dependencyResolverStatus, string manifestFileRelativePath, string? message = null)
    {
        _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.Poetry);
        _dependencyResolutionService.SetDependencyResolverStatus(dependencyResolverStatus);
        _dependencyResolutionService.SetPackageManagerFile(manifestFileRelativePath);
        _dependencyResolutionService.SetMessage(message ?? string.Empty);

        return _dependencyResolutionService.EndDependencyResolution();
    }
}
