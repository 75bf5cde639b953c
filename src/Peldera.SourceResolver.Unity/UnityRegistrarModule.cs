using Autofac;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.Unity.DependencyResolution;

namespace Peldera.SourceResolver.Unity;

/// <summary>
/// Represents an Autofac module for registering compatible Unity components and strategies.
/// </summary> 
public sealed class UnityRegistrarModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterAssemblyTypes(typeof(IAssemblyAnchor).Assembly).AsImplementedInterfaces()
            .InstancePerDependency();

        builder.RegisterType<UnityDependencyResolver>().Named<IDependencyResolver>("UnityDependencyResolver");
    }
}
