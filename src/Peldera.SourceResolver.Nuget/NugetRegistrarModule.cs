/*
 * Registers every type in the assembly containing IAssemblyAnchor under its interfaces, with a new
 * instance per dependency. It then registers the three NuGet resolvers as named
 * IDependencyResolver services, so callers can select one by the resolver name carried in resolve
 * options.
 */
using Autofac;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Nuget.QuickResolution;

namespace Peldera.SourceResolver.Nuget;

[ExcludeFromCodeCoverage]
public sealed class NugetRegistrarModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterAssemblyTypes(typeof(IAssemblyAnchor).Assembly).AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<NugetDependencyResolver>().Named<IDependencyResolver>("NugetDependencyResolver");
        builder.RegisterType<NugetLegacyDependencyResolver>().Named<IDependencyResolver>("NugetLegacyDependencyResolver");
        builder.RegisterType<NugetQuickDependencyResolver>().Named<IDependencyResolver>("NugetQuickDependencyResolver");
    }
}
