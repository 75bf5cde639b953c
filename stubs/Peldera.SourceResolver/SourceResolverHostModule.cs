// Stand-in for the source-resolver host: one Autofac module registering the host's services, so that a host (the example,
// a test) can load it beside the plug-in modules. The providers return the settings given here; scanned manifests are stored
// under storeFolder when one is given; configurationFiles names the user configuration files (e.g. "NuGet.Config" → its path).
using System.IO.Abstractions;
using Autofac;
using Peldera.CommandLineExecution.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.Factories;
using Peldera.SourceResolver.Infrastructure.FeatureFlags;
using Peldera.SourceResolver.Infrastructure.Json;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.ConfigurationManager.Legacy;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.StoreScanFiles;

namespace Peldera.SourceResolver.Infrastructure;

public sealed class SourceResolverHostModule(string projectPath, SourceResolverConfiguration? configuration = null,
    ScanArguments? scanArguments = null, string? storeFolder = null, IReadOnlyDictionary<string, string>? configurationFiles = null,
    FeatureFlags.FeatureFlags? featureFlags = null) : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<ConsoleLogger>().As<IExtendedLogger>().SingleInstance();
        builder.RegisterType<FileSystem>().As<IFileSystem>().SingleInstance();
        builder.RegisterInstance(configuration ?? new SourceResolverConfiguration()).As<ISourceResolverConfiguration>();
        var arguments = scanArguments ?? new ScanArguments();
        builder.RegisterInstance(arguments).As<IScanArguments>();
        builder.RegisterInstance(new ScanArgumentsProvider(arguments)).As<IScanArgumentsProvider>();
        builder.RegisterInstance(new ProjectContextProvider(new ProjectContext(projectPath))).As<IProjectContextProvider>();
        builder.RegisterType<CustomConverter>().As<ICustomConverter>().SingleInstance();
        builder.RegisterType<CommandLineService>().As<ICommandLineService>().SingleInstance();
        builder.RegisterType<LocalCommandExecutorFactory>().As<ICommandExecutorFactory>().SingleInstance();
        builder.RegisterType<DependencyResolutionService>().As<IDependencyResolutionService>().InstancePerDependency();
        builder.RegisterType<ExecutionTimeCollector>().As<IExecutionTimeCollector>().SingleInstance();
        builder.RegisterType<ExecutionEnvironmentCollector>().As<IExecutionEnvironmentCollector>().AsSelf().SingleInstance();
        builder.Register(c => new StoreScanFilesToFolder(c.Resolve<IFileSystem>(), storeFolder)).As<IStoreScanFiles>().SingleInstance();
        builder.RegisterInstance(new FeatureFlagsProvider(featureFlags ?? new FeatureFlags.FeatureFlags())).As<IFeatureFlagsProvider>();
        builder.RegisterInstance(new CancellationTokenProvider(CancellationToken.None)).As<ICancellationTokenProvider>();
        builder.RegisterInstance(new ConfigurationFileProvider(configurationFiles ?? new Dictionary<string, string>())).As<IConfigurationFileProvider>();
    }
}
