/*
 * Exercises the NuGet plugin through the container. It covers planning resolve options for a set
 * of manifest files, finding their execution environments, and resolving packages.config and SDK
 * projects. It also checks the reported dotnet version. Host builds the host module with an
 * optional store folder and configuration-file map plus the NuGet registrar. Resolve picks a
 * dependency resolver by name and expects exactly one result.
 */
using Autofac;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Nuget;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Security.Tests;

public class NugetPluginTests
{
    /// <summary>
    /// Minimal SDK project with one direct package; tests swap the framework text to choose the
    /// expected environment.
    /// </summary>
    private const string Project = """
        <Project Sdk="Microsoft.NET.Sdk">
          <PropertyGroup><TargetFramework>net10.0</TargetFramework></PropertyGroup>
          <ItemGroup><PackageReference Include="Newtonsoft.Json.Bson" Version="1.0.2" /></ItemGroup>
        </Project>
        """;

    private static IContainer Host(string path, string? storeFolder = null, Dictionary<string, string>? configurationFiles = null) =>
        PluginHost.Build(new SourceResolverHostModule(path, storeFolder: storeFolder, configurationFiles: configurationFiles), new NugetRegistrarModule());

    private static async Task<DependencyResolutionResult> Resolve(IContainer host, string resolver, string path, string file, ResolveOptions options) =>
        (await host.ResolveNamed<IDependencyResolver>(resolver).ResolveDependencies(path, file, options)).Single();

    [Fact]
    public async Task NugetManifestsArePlannedAndTheirEnvironmentsFound()
    {
        using var folder = new TestFolder();
        folder.Write("api/Api.csproj", Project.Replace("net10.0", "net8.0"));
        folder.Write("api/NuGet.Config", "<configuration />");
        folder.Write("apitools/Tools.vbproj", Project);
        folder.Write("web/Web.csproj", Project);
        folder.Write("web/packages.lock.json", "{}");
        folder.Write("legacy/packages.config", "<packages />");
        folder.Write("Directory.Build.props", "<Project />");
        var files = new[] { "api/Api.csproj", "api/NuGet.Config", "apitools/Tools.vbproj", "web/Web.csproj", "web/packages.lock.json", "legacy/packages.config", "Directory.Build.props" };
        var store = Path.Combine(folder.Path, "stored");
        // The map supplies a NuGet.Config path for projects with none beside them; store is where
        // every listed file is expected to be copied.
        using var host = Host(folder.Path, store, new() { ["NuGet.Config"] = "/home/user/NuGet.Config" });

        // The NuGet analyzer is picked from all registered analyzers by its concrete type.
        var plan = await host.Resolve<IEnumerable<IResolveOptionsAnalyzer>>().OfType<NugetResolveOptionsAnalyzer>().Single().GenerateResolveOptions(files, folder.Path);

        var api = (NugetResolveOptions)plan.FileResolveConfigurations["api/Api.csproj"];
        // api has its own NuGet.Config, which wins over the mapped one; net8.0 maps to Dotnet8.
        Assert.Equal((Path.Combine(folder.Path, "api/NuGet.Config"), ExecutionEnvironment.Dotnet8), (api.NugetConfigFullPath.Value, api.ExecutionEnvironment));
        var web = (NugetResolveOptions)plan.FileResolveConfigurations["web/Web.csproj"];
        // web has no local config and gets the mapped path with Dotnet10; apitools shows a sibling
        // folder whose name starts with api does not pick up api/NuGet.Config.
        Assert.Equal(("/home/user/NuGet.Config", ExecutionEnvironment.Dotnet10), (web.NugetConfigFullPath.Value, web.ExecutionEnvironment));
        Assert.Equal("/home/user/NuGet.Config", ((NugetResolveOptions)plan.FileResolveConfigurations["apitools/Tools.vbproj"]).NugetConfigFullPath.Value);
        // packages.config is routed to the legacy resolver, and Directory.Build.props is planned
        // but skipped.
        Assert.Equal("NugetLegacyDependencyResolver", plan.FileResolveConfigurations["legacy/packages.config"].DependencyResolver);
        Assert.True(plan.FileResolveConfigurations["Directory.Build.props"].SkipResolution);
        // Only the config found in the folder is listed, not the mapped one.
        Assert.Equal(new[] { "api/NuGet.Config" }, plan.ConfigurationFiles);
        Assert.All(files, file => Assert.True(File.Exists(Path.Combine(store, file)), file));

        var environments = await host.Resolve<IEnumerable<IExecutionEnvironmentAnalyzer>>().Single().GetExecutionEnvironment(files, folder.Path);
        // One environment per project file in file order: api, apitools, web.
        Assert.Equal(new[] { ExecutionEnvironment.Dotnet8, ExecutionEnvironment.Dotnet10, ExecutionEnvironment.Dotnet10 }, environments);
    }

    [Fact]
    public async Task PackagesConfigMergesFrameworksAndReportsAnUnreadableFile()
    {
        using var folder = new TestFolder();
        // Newtonsoft.Json appears twice and merges into one dependency; net4.7.2 is normalised to
        // net472.
        folder.Write("packages.config", """
            <packages>
              <package id="Newtonsoft.Json" version="13.0.3" targetFramework="net45" />
              <package id="Newtonsoft.Json" version="13.0.3" targetFramework="net4.7.2" />
              <package id="xunit" version="2.9.3" developmentDependency="true" />
            </packages>
            """);
        // Truncated XML makes the legacy resolver return an Error result with a message rather
        // than throw.
        folder.Write("broken/packages.config", "<packages><package");
        using var host = Host(folder.Path);
        var options = new ResolveOptions(DependencyType.Direct, "NugetLegacyDependencyResolver");

        var result = await Resolve(host, "NugetLegacyDependencyResolver", folder.Path, "packages.config", options);
        var broken = await Resolve(host, "NugetLegacyDependencyResolver", folder.Path, "broken/packages.config", options);

        Assert.Equal(DependencyResolverStatus.Success, result.Status);
        Assert.Equal(new[] { "net45", "net472" }, result.Dependencies.Single(d => d.Id.Name == "Newtonsoft.Json").TargetFrameworks.Order());
        var xunit = result.Dependencies.Single(d => d.Id.Name == "xunit");
        // Without targetFramework the framework is any; developmentDependency marks xunit as
        // development, and legacy entries stay unresolved.
        Assert.Equal(("any", true, false), (xunit.TargetFrameworks.Single(), xunit.IsDevelopment, xunit.IsResolved));
        Assert.Equal(DependencyResolverStatus.Error, broken.Status);
        Assert.StartsWith("NugetLegacyDependencyResolver failed", broken.Message);
    }

    [Fact]
    public async Task ProjectsResolveThroughRestoreAndQuicklyFromTheirReferences()
    {
        using var folder = new TestFolder();
        folder.Write("app/App.csproj", Project);
        using var host = Host(folder.Path);
        var options = new NugetResolveOptions(Maybe<string>.None, ExecutionEnvironment.Dotnet10);

        var restored = await Resolve(host, "NugetDependencyResolver", folder.Path, "app/App.csproj", options);
        var quick = await Resolve(host, "NugetQuickDependencyResolver", folder.Path, "app/App.csproj", options);

        Assert.Equal(DependencyResolverStatus.Success, restored.Status);
        var bson = restored.Dependencies.Single(d => d.Id.Name == "Newtonsoft.Json.Bson");
        var json = restored.Dependencies.Single(d => d.Id.Name == "Newtonsoft.Json");
        // Bson is direct, while Newtonsoft.Json appears only as its transitive child, linked to it
        // by node id and taking net10.0 from the project.
        Assert.Equal((true, false, "net10.0"), (bson.IsDirect, json.IsDirect, json.TargetFrameworks.Single()));
        Assert.Equal(json.NodeId, bson.Children.Single().NodeId);
        // The quick resolver reads only the PackageReference and returns Bson alone.
        Assert.Equal("Newtonsoft.Json.Bson@1.0.2", quick.Dependencies.Single().Id.ToString());
        // Corrupting the project after the earlier runs makes the restore resolver report Error.
        File.WriteAllText(Path.Combine(folder.Path, "app/App.csproj"), "<Project");
        Assert.Equal(DependencyResolverStatus.Error, (await Resolve(host, "NugetDependencyResolver", folder.Path, "app/App.csproj", options)).Status);
    }

    [Fact]
    public async Task TheDotnetVersionOfAnEnvironmentIsReported()
    {
        using var host = Host(Path.GetTempPath());

        var version = await host.Resolve<IExecutionEnvironmentInfoRequestHandler<NugetExecutionEnvironmentInfoRequest>>()
            .Handle(new NugetExecutionEnvironmentInfoRequest(ExecutionEnvironment.Dotnet10));

        // The version starts with three dotted numbers, and the collector records the same value
        // under Dotnet10.
        Assert.Matches(@"^\d+\.\d+\.\d+", version);
        Assert.Equal(version, host.Resolve<ExecutionEnvironmentCollector>().ToolVersions["Dotnet10"]);
    }
}
