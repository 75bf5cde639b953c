using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Tomlyn;
using Tomlyn.Model;

namespace Peldera.SourceResolver.Poetry.Services;

public interface IPoetryService
{
    Task ResolveDependencyTree(PoetryResolveOptions options, string baseDirectory, string relativeFilePath,
        IDependencyResolutionService dependencyResolutionService, ExecutionEnvironment executionEnvironment);
}

/// <summary>
/// Makes the lock file with `poetry lock` when the project has none, then adds the direct dependencies of the
/// [tool.poetry] dependency tables, with their children from poetry.lock.
/// </summary>
public sealed class PoetryService : IPoetryService
{
    private const string LockFileName = "poetry.lock";

    private readonly IPoetryCommandExecutorService _commandExecutor;
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;

    public PoetryService(IPoetryCommandExecutorService commandExecutor, IFileSystem fileSystem, IExtendedLogger logger)
    {
        _commandExecutor = commandExecutor;
        _fileSystem = fileSystem;
        _logger = logger;
    }

    public async Task ResolveDependencyTree(PoetryResolveOptions options, string baseDirectory, string relativeFilePath,
        IDependencyResolutionService dependencyResolutionService, ExecutionEnvironment executionEnvironment)
    {
        var projectDirectory = _fileSystem.Path.GetDirectoryName(options.ManifestFile)!;
        var lockFile = options.LockFile ?? await MakeLockFile(projectDirectory, executionEnvironment);

        var lockedPackages = (Get<TomlTableArray>(Parse(lockFile), "package") ?? [])
            .ToDictionary(package => Normalize((string)package["name"]), StringComparer.OrdinalIgnoreCase);
        var nodes = new Dictionary<string, ResolvedDependencyV2>(StringComparer.OrdinalIgnoreCase);
        var directDependencies = new List<(ResolvedDependencyV2 Dependency, TomlTable Package)>();

        foreach (var (name, isDevelopment) in GetDirectDependencies(Parse(options.ManifestFile)))
        {
            if (!lockedPackages.TryGetValue(Normalize(name), out var package))
            {
                _logger.Debug($"{name} is not in {LockFileName}", new { relativeFilePath });
                continue;
            }

            var dependency = new ResolvedDependencyV2(Guid.NewGuid(), (string)package["name"], (string)package["version"], true, true,
                ResolvingModuleType.Poetry, isDevelopment);
            if (nodes.TryAdd(Normalize(name), dependency))
            {
                dependencyResolutionService.AddDependency(dependency);
                directDependencies.Add((dependency, package));
            }
        }

        // The direct nodes are known before any children, so that a direct package is also the child node of the ones that depend on it.
        foreach (var (dependency, package) in directDependencies)
        {
            AddChildren(dependency, package, lockedPackages, nodes, dependencyResolutionService);
        }
    }

    private async Task<string> MakeLockFile(string projectDirectory, ExecutionEnvironment executionEnvironment)
    {
        var output = await _commandExecutor.ExecuteCommand(projectDirectory, "lock", executionEnvironment);
        if (output.ExitCode != 0)
        {
            throw new PackageManagerException(DependencyResolverStatus.Error, $"poetry lock failed: {output.Error} {output.Output}".Trim());
        }

        return _fileSystem.Path.Combine(projectDirectory, LockFileName);
    }

    // The children of a locked package are the locked packages it depends on; each package is one node.
    private static void AddChildren(ResolvedDependencyV2 parent, TomlTable package, IDictionary<string, TomlTable> lockedPackages,
        IDictionary<string, ResolvedDependencyV2> nodes, IDependencyResolutionService dependencyResolutionService)
    {
        var dependencies = Get<TomlTable>(package, "dependencies") ?? [];
        foreach (var childName in dependencies.Keys.Select(Normalize))
        {
            if (!lockedPackages.TryGetValue(childName, out var childPackage))
            {
                continue;
            }

            var isNew = !nodes.TryGetValue(childName, out var child);
            child ??= nodes[childName] = new ResolvedDependencyV2(Guid.NewGuid(), (string)childPackage["name"], (string)childPackage["version"],
                false, true, ResolvingModuleType.Poetry);
            dependencyResolutionService.AddChildDependency(parent, child);
            if (isNew)
            {
                AddChildren(child, childPackage, lockedPackages, nodes, dependencyResolutionService);
            }
        }
    }

    // [tool.poetry.dependencies] (but python itself), [tool.poetry.dev-dependencies] and [tool.poetry.group.<name>.dependencies].
    private static IEnumerable<(string Name, bool IsDevelopment)> GetDirectDependencies(TomlTable pyproject)
    {
        var poetry = Get<TomlTable>(Get<TomlTable>(pyproject, "tool") ?? [], "poetry") ?? [];
        var tables = new List<(TomlTable? Table, bool IsDevelopment)>
        {
            (Get<TomlTable>(poetry, "dependencies"), false),
            (Get<TomlTable>(poetry, "dev-dependencies"), true)
        };
        tables.AddRange((Get<TomlTable>(poetry, "group") ?? []).Values.OfType<TomlTable>()
            .Select(group => (Get<TomlTable>(group, "dependencies"), true)));

        return tables.Where(table => table.Table != null)
            .SelectMany(table => table.Table!.Keys.Where(name => !name.Equals("python", StringComparison.OrdinalIgnoreCase))
                .Select(name => (name, table.IsDevelopment)));
    }

    private static T? Get<T>(TomlTable table, string key) where T : class => table.TryGetValue(key, out var value) ? value as T : null;

    private TomlTable Parse(string path) => TomlSerializer.Deserialize<TomlTable>(_fileSystem.File.ReadAllText(path))!;

    private static string Normalize(string name) => name.Replace('_', '-').Replace('.', '-').ToLowerInvariant();
}
