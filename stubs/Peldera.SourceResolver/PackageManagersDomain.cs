// Stand-in for the source-resolver host (Peldera.SourceResolver.PackageManagersDomain): the resolution contracts that the
// plug-ins implement, and the models they hand back.
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.Infrastructure
{
    public enum DependencyType
    {
        Direct,
        poetry,
        Unity
    }
}

namespace Peldera.SourceResolver.PackageManagersDomain
{
    public enum ResolvingModuleType
    {
        NugetDependencyResolver,
        Poetry,
        UnityDependencyResolver
    }

    public enum DependencyResolverStatus
    {
        Running,
        Success,
        Successful,
        Completed,
        NotAProjectFile,
        Error,
        ErrorOnResolvingDependencies
    }
}

namespace Peldera.SourceResolver.PackageManagersDomain.Models
{
    public class ResolveOptions(DependencyType dependencyType, string dependencyResolver, bool skipResolution = false)
    {
        public DependencyType DependencyType { get; } = dependencyType;

        // The name under which the resolver of this file is registered; empty when nothing resolves it.
        public string DependencyResolver { get; } = dependencyResolver;
        public bool SkipResolution { get; } = skipResolution;

        public ExecutionEnvironment? ExecutionEnvironment { get; init; }
    }

    // The result of a package manager's service for one file, in the service's own row type.
    public sealed class DependencyServiceResolutionResult<T>
    {
    }

    public sealed class DependencyResolutionResult(IEnumerable<ResolvedDependencyV2>? dependencies)
    {
        public IReadOnlyList<ResolvedDependencyV2> Dependencies { get; } = (dependencies ?? []).ToList();
        public string? PackageManagerFile { get; init; }
        public ResolvingModuleType? ResolvingModuleType { get; init; }
        public DependencyResolverStatus? Status { get; init; }
        public string? Message { get; init; }
    }

    public static class DependencyResolutionResultExtensions
    {
        public static DependencyResolutionResult[] ToArray(this DependencyResolutionResult result) => [result];
    }
}

namespace Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan
{
    public sealed record DependencyId(string Name, string Version)
    {
        public override string ToString() => $"{Name}@{Version}";
    }

    public sealed record ChildDependencyId(Guid NodeId, string Name, string Version);

    public sealed class ResolvedDependencyV2(Guid nodeId, string name, string version, bool isDirect, bool isResolved,
        ResolvingModuleType resolvingModuleType, bool isDevelopment = false, bool isTest = false, string? scope = null,
        IEnumerable<ChildDependencyId>? children = null, IEnumerable<string>? targetFrameworks = null)
    {
        public Guid NodeId { get; } = nodeId;
        public DependencyId Id { get; } = new(name, version);
        public bool IsDirect { get; } = isDirect;
        public bool IsResolved { get; } = isResolved;
        public ResolvingModuleType ResolvingModuleType { get; } = resolvingModuleType;
        public bool IsDevelopment { get; } = isDevelopment;
        public bool IsTest { get; } = isTest;
        public string? Scope { get; } = scope;
        public List<ChildDependencyId> Children { get; } = (children ?? []).ToList();
        public HashSet<string> TargetFrameworks { get; } = new(targetFrameworks ?? []);
    }
}

namespace Peldera.SourceResolver.PackageManagersDomain.DependencyResolution
{
    public interface IDependencyResolver
    {
        Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(string baseDirectory, string relativeFilePath, ResolveOptions resolveOptions);
    }

    public sealed class DependencyResolutionConfiguration
    {
        public Dictionary<string, ResolveOptions> FileResolveConfigurations { get; } = new();
        public List<string> ConfigurationFiles { get; } = new();
    }

    public interface IResolveOptionsAnalyzer
    {
        bool IsQuickAnalyzer { get; }
        Task<DependencyResolutionConfiguration> GenerateResolveOptions(IEnumerable<string> relativeFilePaths, string baseDirectory);
    }

    public interface IResolutionConfiguration
    {
        ScanFilePattern SupportedFilePatterns { get; }
    }

    public interface IExecutionEnvironmentAnalyzer
    {
        Task<IEnumerable<ExecutionEnvironment>> GetExecutionEnvironment(IEnumerable<string> relativeFilePaths, string baseDirectory);
    }
}

namespace Peldera.SourceResolver.PackageManagersDomain.Exceptions
{
    public class PackageManagerException(DependencyResolverStatus status, string message, Exception? innerException = null)
        : Exception(message, innerException)
    {
        public DependencyResolverStatus Status { get; } = status;

        public void Log(IExtendedLogger logger) => logger.Warning($"{Status}: {Message}", InnerException);
    }
}

namespace Peldera.SourceResolver.PackageManagersDomain.Extensions
{
    public static class ExecutionEnvironmentExtensions
    {
        public static T[] ToSingleItemArray<T>(this T item) => [item];

        public static void ExecutionEnvironmentAdded(this IExtendedLogger logger, ExecutionEnvironment executionEnvironment) =>
            logger.Info($"Execution environment {executionEnvironment} added");

        public static void ExecutionEnvironmentAnalyzerFailed(this IExtendedLogger logger, Exception exception) =>
            logger.Warning("Execution environment analysis failed", exception);

        public static void ExecutionEnvironmentNoFound(this IExtendedLogger logger) =>
            logger.Warning("No execution environment found");
    }
}
