using System.IO.Abstractions;
using NuGet.ProjectModel;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Nuget.Services;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.Nuget;

/// <summary>
/// Resolves a project file: `dotnet restore` (with the NuGet config of its options, when there is one), then the dependency
/// tree of every target framework from obj/project.assets.json.
/// </summary>
public sealed class NugetDependencyResolver : IDependencyResolver
{
    private readonly IDependencyResolutionService _dependencyResolutionService;
    private readonly INugetCommandExecutor _nugetCommandExecutor;
    private readonly IExtendedLogger _logger;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IFileSystem _fileSystem;

    public NugetDependencyResolver(IDependencyResolutionService dependencyResolutionService,
        INugetCommandExecutor nugetCommandExecutor,
        IExtendedLogger logger,
        IExecutionTimeCollector executionTimeCollector,
        IFileSystem fileSystem)
    {
        _dependencyResolutionService = dependencyResolutionService;
        _nugetCommandExecutor = nugetCommandExecutor;
        _logger = logger;
        _executionTimeCollector = executionTimeCollector;
        _fileSystem = fileSystem;
    }

    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(string baseDirectory, string relativeFilePath,
        ResolveOptions resolveOptions)
    {
        return _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(() => Resolve(baseDirectory, relativeFilePath, resolveOptions), "DependencyResolver", relativeFilePath, "Nuget");
    }

    private async Task<IEnumerable<DependencyResolutionResult>> Resolve(string baseDirectory, string relativeFilePath, ResolveOptions resolveOptions)
    {
        _dependencyResolutionService.ResetDependencyResolution();
        _dependencyResolutionService.SetPackageManagerFile(relativeFilePath);
        _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.NugetDependencyResolver);
        _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.Error);

        try
        {
            var projectFullPath = _fileSystem.Path.Combine(baseDirectory, relativeFilePath);
            var projectDirectory = _fileSystem.Path.GetDirectoryName(projectFullPath)!;
            var nugetConfig = (resolveOptions as NugetResolveOptions)?.NugetConfigFullPath ?? default;
            var configFileArgument = nugetConfig.HasValue ? $" --configfile \"{nugetConfig.Value}\"" : string.Empty;

            var restore = await _nugetCommandExecutor.ExecuteCommand(projectDirectory, $"restore \"{projectFullPath}\"{configFileArgument}",
                resolveOptions.ExecutionEnvironment ?? ExecutionEnvironment.Default);
            if (restore.ExitCode != 0)
            {
                throw new InvalidOperationException($"dotnet restore failed: {restore.Output} {restore.Error}".Trim());
            }

            var assets = new LockFileFormat().Read(_fileSystem.Path.Combine(projectDirectory, "obj", "project.assets.json"));
            foreach (var dependency in GetDependencyTree(assets))
            {
                _dependencyResolutionService.AddDependency(dependency);
            }

            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.Success);
        }
        catch (Exception e)
        {
            _logger.Warning("NugetDependencyResolver failed.", e, new { relativeFilePath });
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.Error);
            _dependencyResolutionService.SetMessage($"NugetDependencyResolver failed - {e.Message}");
        }

        return _dependencyResolutionService.EndDependencyResolution().ToArray();
    }

    // One node per package and version over all target frameworks: direct when a framework references it,
    // its children the packages it depends on in each framework.
    private static IEnumerable<ResolvedDependencyV2> GetDependencyTree(LockFile assets)
    {
        var nodes = new Dictionary<string, PackageNode>(StringComparer.OrdinalIgnoreCase);
        PackageNode Node(LockFileTargetLibrary library) =>
            nodes.TryGetValue($"{library.Name}@{library.Version}", out var node)
                ? node
                : nodes[$"{library.Name}@{library.Version}"] = new PackageNode(library.Name!, library.Version!.ToNormalizedString());

        foreach (var target in assets.Targets.Where(target => target.RuntimeIdentifier is null))
        {
            var framework = target.TargetFramework.GetShortFolderName();
            var directNames = assets.PackageSpec.TargetFrameworks
                .FirstOrDefault(spec => spec.FrameworkName == target.TargetFramework)?.Dependencies
                .Select(dependency => dependency.Name).ToHashSet(StringComparer.OrdinalIgnoreCase) ?? [];
            var packages = target.Libraries.Where(library => library.Type == "package")
                .ToDictionary(library => library.Name!, StringComparer.OrdinalIgnoreCase);

            foreach (var library in packages.Values)
            {
                var node = Node(library);
                node.TargetFrameworks.Add(framework);
                node.IsDirect |= directNames.Contains(library.Name!);
                foreach (var dependency in library.Dependencies.Where(dependency => packages.ContainsKey(dependency.Id)))
                {
                    var child = Node(packages[dependency.Id]);
                    node.Children[child.NodeId] = new ChildDependencyId(child.NodeId, child.Name, child.Version);
                }
            }
        }

        return nodes.Values.Select(node => ResolvedDependencyCreator.CreateNuget(node.NodeId, node.Name, node.Version, node.IsDirect,
            node.Children.Values, node.TargetFrameworks));
    }

    private sealed class PackageNode(string name, string version)
    {
        public Guid NodeId { get; } = Guid.NewGuid();
        public string Name { get; } = name;
        public string Version { get; } = version;
        public bool IsDirect { get; set; }
        public Dictionary<Guid, ChildDependencyId> Children { get; } = new();
        public HashSet<string> TargetFrameworks { get; } = new();
    }
}
