// Stand-in for the source-resolver host: the services it hands the plug-ins, doing plain real work. The dependency-resolution
// service collects what a resolver adds and hands it back as the result; the execution-time collector just runs the function;
// the store-scan-files service copies the named files to the folder it is given; the providers return the settings given.
using System.IO.Abstractions;
using System.Text.Json;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder
{
    public interface IDependencyResolutionService
    {
        void ResetDependencyResolution();
        void SetPackageManagerFile(string packageManagerFile);
        void SetResolvingModuleType(ResolvingModuleType resolvingModuleType);
        void SetDependencyResolverStatus(DependencyResolverStatus status);
        void SetMessage(string message);
        void AddDependency(ResolvedDependencyV2 dependency);
        void AddChildDependency(ResolvedDependencyV2 parent, ResolvedDependencyV2 child);
        DependencyResolutionResult EndDependencyResolution();
    }

    public sealed class DependencyResolutionService : IDependencyResolutionService
    {
        private readonly List<ResolvedDependencyV2> _dependencies = new();
        private readonly HashSet<Guid> _nodeIds = new();
        private string? _packageManagerFile;
        private ResolvingModuleType? _resolvingModuleType;
        private DependencyResolverStatus? _status;
        private string? _message;

        public void ResetDependencyResolution()
        {
            _dependencies.Clear();
            _nodeIds.Clear();
            (_packageManagerFile, _resolvingModuleType, _status, _message) = (null, null, null, null);
        }

        public void SetPackageManagerFile(string packageManagerFile) => _packageManagerFile = packageManagerFile;
        public void SetResolvingModuleType(ResolvingModuleType resolvingModuleType) => _resolvingModuleType = resolvingModuleType;
        public void SetDependencyResolverStatus(DependencyResolverStatus status) => _status = status;
        public void SetMessage(string message) => _message = message;

        public void AddDependency(ResolvedDependencyV2 dependency)
        {
            if (_nodeIds.Add(dependency.NodeId))
                _dependencies.Add(dependency);
        }

        public void AddChildDependency(ResolvedDependencyV2 parent, ResolvedDependencyV2 child)
        {
            AddDependency(parent);
            AddDependency(child);
            if (!parent.Children.Any(known => known.NodeId == child.NodeId))
                parent.Children.Add(new ChildDependencyId(child.NodeId, child.Id.Name, child.Id.Version));
        }

        public DependencyResolutionResult EndDependencyResolution()
        {
            var result = new DependencyResolutionResult(_dependencies)
            {
                PackageManagerFile = _packageManagerFile,
                ResolvingModuleType = _resolvingModuleType,
                Status = _status,
                Message = _message
            };
            ResetDependencyResolution();
            return result;
        }
    }
}

namespace Peldera.SourceResolver.PackageManagersDomain.StoreScanFiles
{
    public interface IStoreScanFiles
    {
        Task Store(string baseDirectory, IScanArguments scanArguments, IEnumerable<string> relativeFilePaths);
    }

    // Copies the named files, by their relative paths, under the folder given; without a folder it stores nothing.
    public sealed class StoreScanFilesToFolder(IFileSystem fileSystem, string? storeFolder) : IStoreScanFiles
    {
        public Task Store(string baseDirectory, IScanArguments scanArguments, IEnumerable<string> relativeFilePaths)
        {
            foreach (var relativePath in storeFolder is null ? [] : relativeFilePaths.Distinct())
            {
                var source = fileSystem.Path.Combine(baseDirectory, relativePath);
                var destination = fileSystem.Path.Combine(storeFolder, relativePath);
                if (!fileSystem.File.Exists(source))
                    continue;
                fileSystem.Directory.CreateDirectory(fileSystem.Path.GetDirectoryName(destination)!);
                fileSystem.File.Copy(source, destination, overwrite: true);
            }

            return Task.CompletedTask;
        }
    }
}

namespace Peldera.SourceResolver.PackageManagersDomain.ConfigurationManager.Legacy
{
    public interface IConfigurationFileProvider
    {
        string? GetConfigurationFilePath(string baseDirectory, string fileName, ResolvingModuleType resolvingModuleType);
    }

    // Returns the path of the user configuration file given for that file name, if any.
    public sealed class ConfigurationFileProvider(IReadOnlyDictionary<string, string> configurationFiles) : IConfigurationFileProvider
    {
        public string? GetConfigurationFilePath(string baseDirectory, string fileName, ResolvingModuleType resolvingModuleType) =>
            configurationFiles.TryGetValue(fileName, out var path) ? path : null;
    }
}

namespace Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo
{
    using Peldera.Logging.Abstractions.Interfaces;
    using Peldera.SourceResolver.Infrastructure.MetricsCollectors;

    public interface IExecutionEnvironmentInfoRequest
    {
        ExecutionEnvironment ExecutionEnvironment { get; }
    }

    public interface IExecutionEnvironmentInfoCommandExecutor
    {
        Task<string> GetToolVersion(ExecutionEnvironment executionEnvironment);
    }

    public interface IExecutionEnvironmentInfoRequestHandler<in TRequest> where TRequest : IExecutionEnvironmentInfoRequest
    {
        Task<string> Handle(TRequest request);
    }

    // Asks the package manager's executor for its tool version in the environment and hands it to the collector.
    public abstract class BaseExecutionEnvironmentInfoRequestHandler<TRequest>(IExecutionEnvironmentInfoCommandExecutor commandExecutor,
        IExtendedLogger logger, IExecutionEnvironmentCollector executionEnvironmentCollector) : IExecutionEnvironmentInfoRequestHandler<TRequest>
        where TRequest : IExecutionEnvironmentInfoRequest
    {
        public async Task<string> Handle(TRequest request)
        {
            var version = await commandExecutor.GetToolVersion(request.ExecutionEnvironment);
            logger.Info($"Tool version in {request.ExecutionEnvironment}: {version}");
            executionEnvironmentCollector.Collect(request.ExecutionEnvironment, version);
            return version;
        }
    }
}

namespace Peldera.SourceResolver.Infrastructure.MetricsCollectors
{
    public interface IExecutionTimeCollector
    {
        Task<T> CollectExecutionTimeForManifestFileByFlowAsync<T>(Func<Task<T>> function, string flow, string manifestFile, string packageManager, bool isLegacy = false);
        Task<T> CollectExecutionTimeForPackageManagerAsync<T>(Func<Task<T>> function, string flow, IDictionary<string, string> tags);
    }

    public sealed class ExecutionTimeCollector : IExecutionTimeCollector
    {
        public Task<T> CollectExecutionTimeForManifestFileByFlowAsync<T>(Func<Task<T>> function, string flow, string manifestFile, string packageManager, bool isLegacy = false) => function();
        public Task<T> CollectExecutionTimeForPackageManagerAsync<T>(Func<Task<T>> function, string flow, IDictionary<string, string> tags) => function();
    }

    public interface IExecutionEnvironmentCollector
    {
        void Collect(ExecutionEnvironment executionEnvironment, string toolVersion);
    }

    public sealed class ExecutionEnvironmentCollector : IExecutionEnvironmentCollector
    {
        public Dictionary<string, string> ToolVersions { get; } = new();

        public void Collect(ExecutionEnvironment executionEnvironment, string toolVersion) => ToolVersions[executionEnvironment.Name] = toolVersion;
    }
}

namespace Peldera.SourceResolver.Infrastructure.Utils
{
    public static class TaskExtensions
    {
        public static Task<IEnumerable<T>> ToTask<T>(this IEnumerable<T> items) => Task.FromResult(items);
    }
}
