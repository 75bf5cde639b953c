/*
 * Builds the Unity dependency graph for one manifest in a shared dependency-resolution service and
 * returns the results that service ends with. When the options carry a lock file, each lock entry
 * becomes a node and its listed dependencies become child edges. Otherwise the manifest's direct
 * dependencies are read first, and each transitive package.json then adds children to the manifest
 * entry whose name matches its folder. A local dictionary lets later steps reuse dependency
 * instances created by earlier ones. Each run is timed.
 */
using System.IO.Abstractions;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.Unity.DependencyResolution;
using Peldera.SourceResolver.Unity.DependencyResolution.Models.LockFile;
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.SourceResolver.Unity;

/// <summary>
///     Represents a concrete strategy for resolving Unity packages.
/// </summary>
public sealed class UnityDependencyResolver : IDependencyResolver
{
    /// <summary>
    /// Shared sink for nodes, edges, file name and status; results are read back through
    /// EndDependencyResolution.
    /// </summary>
    private readonly IDependencyResolutionService _dependencyResolutionService;
    private readonly IUnityPackageManagerClient _client;
    private readonly IExtendedLogger _logger;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IFileSystem _fileSystem;

    public UnityDependencyResolver(IDependencyResolutionService dependencyResolutionService,
        IUnityPackageManagerClient client,
        IExtendedLogger logger,
        IExecutionTimeCollector executionTimeCollector,
        IFileSystem fileSystem)
    {
        _dependencyResolutionService = dependencyResolutionService;
        _client = client;
        _logger = logger;
        _executionTimeCollector = executionTimeCollector;
        _fileSystem = fileSystem;
    }

    /// <summary>
    /// Times the whole resolution, labelled by the manifest's relative path and the Unity flow.
    /// </summary>
    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(string baseDirectory,
        string relativeFilePath,
        ResolveOptions resolveOptions) => _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(
        async () => await Resolve(resolveOptions, baseDirectory, relativeFilePath), "DependencyResolver",
        relativeFilePath, "Unity");

    private async Task<IEnumerable<DependencyResolutionResult>> Resolve(ResolveOptions resolveOptions,
        string baseDirectory, string relativeFilePath)
    {
        // Options of another type cannot be handled, so the service is reset and whatever it then
        // holds is returned after a warning instead of throwing.
        if (resolveOptions is not UnityResolveOptions unityResolveOptions)
        {
            _dependencyResolutionService.ResetDependencyResolution();
            _logger.Warning($"Invalid Unity resolve options for type: {resolveOptions.DependencyType}");
            return _dependencyResolutionService.EndDependencyResolution().ToArray();
        }

        // Lookup used to reuse one instance per package, so that a package reached through several
        // parents keeps one node.
        var dependencies = new Dictionary<string, ResolvedDependencyV2>();

        // The lock file path is taken only when both the flag is set and a path is present; either
        // one alone falls through to the manifest path.
        if (unityResolveOptions is {HasLockFile: true, LockFile: not null})
        {
            return ProcessLockFileContent(baseDirectory, relativeFilePath, unityResolveOptions, dependencies);
        }

        // The manifest must be processed first, because the transitive step finds its parents only
        // among the entries this call adds to the dictionary.
        await ProcessManifest(baseDirectory, relativeFilePath, dependencies);
        await ProcessTransitiveDependencies(baseDirectory, unityResolveOptions, dependencies);
        // Success is recorded after both steps; an exception from either propagates before the
        // status is set.
        SetFileResolution(relativeFilePath, DependencyResolverStatus.Successful);

        return _dependencyResolutionService.EndDependencyResolution().ToArray();
    }

    private async Task ProcessManifest(string baseDirectory, string relativeFilePath,
        IDictionary<string, ResolvedDependencyV2> dependencies)
    {
        // Marks the file as running before reading. A missing manifest yields an empty map, so no
        // dependencies are added.
        SetFileResolution(relativeFilePath, DependencyResolverStatus.Running);
        var packages = await _client.Resolve(baseDirectory, relativeFilePath);
        
        foreach (var (name, version) in packages)
        {
            var resolvedDependency = new ResolvedDependencyV2(
                Guid.NewGuid(),
                name,
                version,
                isDirect: true,
                isResolved: false,
                ResolvingModuleType.UnityDependencyResolver
            );

            // Keyed by package name so the transitive step can look parents and children up by
            // plain name.
            dependencies[resolvedDependency.Id.Name] = resolvedDependency;
            _dependencyResolutionService.AddDependency(resolvedDependency);
        }
    }

    private IEnumerable<DependencyResolutionResult> ProcessLockFileContent(string baseDirectory,
        string relativeFilePath,
        UnityResolveOptions unityResolveOptions, IDictionary<string, ResolvedDependencyV2> dependencies)
    {
        // The lock file path from the options is combined with the base directory, and the read is
        // waited on synchronously.
        var packages = _client.ResolveLock(baseDirectory, unityResolveOptions.LockFile!).Result;

        foreach (var (name, entry) in packages)
        {
            // Each lock entry is recorded as direct, whatever its depth value in the lock file.
            var parentDependency = new ResolvedDependencyV2(
                Guid.NewGuid(),
                name,
                entry.Version,
                isDirect: true,
                isResolved: false,
                ResolvingModuleType.UnityDependencyResolver
            );

            // This path keys by the id's string form rather than by name, so children are matched
            // against parents through the same form.
            dependencies[parentDependency.Id.ToString()] = parentDependency;
            _dependencyResolutionService.AddDependency(parentDependency);

            foreach (var transitiveDependency in entry.Dependencies)
            {
                var packageName = transitiveDependency.Key;
                var version = transitiveDependency.Value;

                var childDependency = new ResolvedDependencyV2(
                    Guid.NewGuid(),
                    packageName,
                    version,
                    isDirect: false,
                    isResolved: false,
                    ResolvingModuleType.UnityDependencyResolver
                );

                // If a node with the same id string already exists, that instance is used for the
                // edge instead of the new one.
                if (dependencies.TryGetValue(childDependency.Id.ToString(), out var originalDependency))
                {
                    childDependency = originalDependency;
                }

                dependencies[childDependency.Id.ToString()] = childDependency;
                // Children are only attached as edges here. Unless they also appear as top-level
                // lock entries, they are not added on their own through AddDependency.
                _dependencyResolutionService.AddChildDependency(parentDependency, childDependency);
            }
        }

        // The lock path never sets the running status; it goes straight to successful.
        SetFileResolution(relativeFilePath, DependencyResolverStatus.Successful);
        return _dependencyResolutionService.EndDependencyResolution().ToArray();
    }

    /// <summary>
    /// Uses only the paths the analyzer collected, and attaches the dependencies of each
    /// package.json to the direct dependency named after its folder.
    /// </summary>
    private async Task ProcessTransitiveDependencies(string baseDirectory, UnityResolveOptions unityResolveOptions,
        IDictionary<string, ResolvedDependencyV2> dependencies)
    {
        foreach (var manifestPath in unityResolveOptions.TransitiveManifestPaths)
        {
            // Example: "Packages/com.a.b/package.json" has directory "Packages/com.a.b", whose
            // last segment "com.a.b" is the parent name looked up below.
            var packageDirectory = _fileSystem.Path.GetDirectoryName(manifestPath);
            var transitiveResolveTask = _client.ResolveTransitive(baseDirectory, manifestPath);
            // A package.json whose folder name matches no manifest dependency is skipped, and its
            // read is never awaited.
            if (dependencies.TryGetValue(_fileSystem.Path.GetFileName(packageDirectory)!, out var parentDependency))
            {
                foreach (var (name, version) in await transitiveResolveTask)
                {
                    // Reusing an existing node means a package that is both direct and transitive
                    // keeps one instance. New children are stored so that later package.json files
                    // share them too.
                    if (!dependencies.TryGetValue(name, out var childDependency))
                    {
                        childDependency = new ResolvedDependencyV2(
                            Guid.NewGuid(),
                            name,
                            version,
                            isDirect: false,
                            isResolved: false,
                            ResolvingModuleType.UnityDependencyResolver
                        );

                        dependencies[name] = childDependency;
                    }

                    // The edge is added even when the child already existed, so a package reached
                    // from two parents gets both edges.
                    _dependencyResolutionService.AddChildDependency(parentDependency, childDependency);
                }
            }
        }
    }

    /// <summary>
    /// Sets the file, module type and status together, so every status change also restates which
    /// file and module it belongs to.
    /// </summary>
    private void SetFileResolution(string fileName, DependencyResolverStatus status)
    {
        _dependencyResolutionService.SetPackageManagerFile(fileName);
        _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.UnityDependencyResolver);
        _dependencyResolutionService.SetDependencyResolverStatus(status);
    }
}
