using Autofac;
using Autofac.Core;
using Peldera.SourceResolver.Infrastructure;

namespace Security.Tests;

// Does the source-resolver host's part: a container from the host stand-in module and the plug-in modules given.
public static class PluginHost
{
    public static IContainer Build(SourceResolverHostModule host, params IModule[] plugins)
    {
        var builder = new ContainerBuilder();
        builder.RegisterModule(host);
        foreach (var plugin in plugins)
            builder.RegisterModule(plugin);
        return builder.Build();
    }
}
