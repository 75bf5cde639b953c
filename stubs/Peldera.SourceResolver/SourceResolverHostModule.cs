// Stand-in for the source-resolver host: one Autofac module registering the host's services, so that a host (the example,
// a test) can load it beside the plug-in modules. The providers return the settings given here.
using System.IO.Abstractions;
using Autofac;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.Infrastructure;

public sealed class SourceResolverHostModule(string projectPath, SourceResolverConfiguration? configuration = null,
    ScanArguments? scanArguments = null) : Module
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
    }
}
