/*
 * Reads a legacy NuGet manifest as XML and reports its package entries as direct dependencies
 * through the shared dependency resolution service. ResolveDependencies times the work. Resolve
 * resets the service, marks the status Error in advance, deserializes the packages and merges
 * entries that share a name and version so their target frameworks are combined. It then adds the
 * merged entries and switches the status to Success. If anything throws, the status stays Error
 * and a message is attached. The service's collected result is returned in both cases.
 */
using System.IO.Abstractions;
using System.Xml.Serialization;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.Factories;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.Nuget.Models;
using Peldera.SourceResolver.Nuget.Services;
using Peldera.SourceResolver.Nuget.TargetFramework;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.Nuget;

    public sealed class NugetLegacyDependencyResolver : IDependencyResolver
    {
        /// <summary>
        /// Resolve runs this service through a full sequence on every call: reset, set the file,
        /// module and status, add the dependencies, then end the resolution.
        /// </summary>
        private readonly IDependencyResolutionService _dependencyResolutionService;
        private readonly ITargetFrameworkProvider _targetFrameworkProvider;
        private readonly IExtendedLogger _logger;
        private readonly IExecutionTimeCollector _executionTimeCollector;
        private readonly IFileSystem _fileSystem;

        public NugetLegacyDependencyResolver(IDependencyResolutionService dependencyResolutionService,
            ITargetFrameworkProvider targetFrameworkProvider,
            IExtendedLogger logger,
            IExecutionTimeCollector executionTimeCollector,
            IFileSystem fileSystem)
        {
            _dependencyResolutionService = dependencyResolutionService;
            _targetFrameworkProvider = targetFrameworkProvider;
            _executionTimeCollector = executionTimeCollector;
            _logger = logger;
            _fileSystem = fileSystem;
        }

        public Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(string baseDirectory, string relativeFilePath,
            ResolveOptions resolveOptions)
        {
            // Times the resolution under the "DependencyResolver" flow, keyed by the relative
            // manifest path and tagged "Nuget".
            return _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(() => Resolve(baseDirectory, relativeFilePath), "DependencyResolver", relativeFilePath, "Nuget", true);
        }

        private Task<IEnumerable<DependencyResolutionResult>> Resolve(string baseDirectory, string relativeFilePath)
        {
            _dependencyResolutionService.ResetDependencyResolution();
            _dependencyResolutionService.SetPackageManagerFile(relativeFilePath);
            _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.NugetDependencyResolver);
            // The status starts as Error so that a throw anywhere before the Success line already
            // leaves a failed result.
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.Error);

            try
            {
                // Path.Combine drops the base directory if relativeFilePath is rooted.
                var fullFilePath = _fileSystem.Path.Combine(baseDirectory, relativeFilePath);
                // Every entry becomes a new node with a fresh Guid, marked direct (the fourth
                // argument is the isDirect position used by ResolvedDependencyCreator). Each node
                // keeps the entry's development flag and a new mutable set holding its normalized
                // target framework, and the merge step later extends that set in place.
                var resolvedDependencies = ResolveDependenciesWithMultipleTargetFrameworksV2(
                    GetDirectDependenciesFromFile(fullFilePath).Select(p => new ResolvedDependencyV2(
                        Guid.NewGuid(),
                        p.Name,
                        p.Version,
                        true,
                        false,
                        ResolvingModuleType.NugetDependencyResolver,
                        p.IsDevelopment,
                        false,
                        null,
                        null,
                        new HashSet<string> { _targetFrameworkProvider.UniformedLegacyTargetFramework(p.TargetFramework) })
                    ).ToList());
                // Dependencies are added only after the whole file has parsed and merged, so a
                // parse failure adds nothing to the service.
                foreach (var resolvedDependency in resolvedDependencies)
                {
                    _dependencyResolutionService.AddDependency(resolvedDependency);
                }

                _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.Success);
            }
            catch (Exception e)
            {
                // The warning records the relative path, and the exception text is stored as the
                // result message for callers.
                _logger.Warning($"NugetLegacyDependencyResolver failed.", e, new { relativeFilePath });
                _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.Error);
                _dependencyResolutionService.SetMessage($"NugetLegacyDependencyResolver failed - {e.Message}");
            }
            // The method runs synchronously. The ended result is materialized into an array and
            // returned as a task.
            return _dependencyResolutionService.EndDependencyResolution().ToArray().ToTask();
        }

        private List<NugetLegacyPackage> GetDirectDependenciesFromFile(string fullFilePath)
        {
            // FileMode.Open throws if the file is missing, and the catch in Resolve turns that
            // into an Error result.
            using var fileStream = _fileSystem.FileStream.New(fullFilePath, FileMode.Open);
            var serializer = new XmlSerializer(typeof(NugetLegacyPackages));
            var nugetPackages = (NugetLegacyPackages)serializer.Deserialize(fileStream);

            // A null deserialization result and a root without a Packages list are both treated as
            // malformed input.
            if (nugetPackages?.Packages == null)
            {
                throw new Exception("Unexpected content in nuget legacy manifest file");
            }
            return nugetPackages.Packages;
        }
        
        /// <summary>
        /// Merges entries that share a name and version. For example, Foo 1.0 listed once for net45
        /// and once for net472 becomes one node holding both frameworks. The first entry's node,
        /// Guid and flags are kept, and later duplicates contribute only their frameworks.
        /// </summary>
        private static IEnumerable<ResolvedDependencyV2> ResolveDependenciesWithMultipleTargetFrameworksV2(IEnumerable<ResolvedDependencyV2> resolvedDependencies)
        {
            var resolvedDependenciesMap = new Dictionary<string, ResolvedDependencyV2>();
            foreach (var resolvedDependency in resolvedDependencies)
            {
                // The dictionary's default comparer is case-sensitive, so Foo:1.0 and foo:1.0 stay
                // separate nodes.
                var key = $"{resolvedDependency.Id.Name}:{resolvedDependency.Id.Version}";
                if (resolvedDependenciesMap.TryGetValue(key, out var existingDependency))
                {
                    foreach (var targetFramework in resolvedDependency.TargetFrameworks)
                    {
                        existingDependency.TargetFrameworks.Add(targetFramework);
                    }
                }
                else
                {
                    resolvedDependenciesMap[key] = resolvedDependency;
                }
            }
            // The output holds one node per distinct name:version key.
            return resolvedDependenciesMap.Values.ToList();
        }
    }
