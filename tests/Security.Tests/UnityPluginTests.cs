using Autofac;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.Unity;

namespace Security.Tests;

public class UnityPluginTests
{
    [Fact]
    public async Task UnityManifestsArePlannedAndResolvedFromTheLockOrThePackageFolders()
    {
        using var folder = new TestFolder();
        // game has a lock that records textmeshpro's dependency on ugui, so the lock supplies its
        // children.
        folder.Write("game/Packages/manifest.json", """{"dependencies": {"com.unity.textmeshpro": "3.0.6", "com.unity.ugui": "1.0.0"}}""");
        folder.Write("game/Packages/packages-lock.json", """
            {"dependencies": {
              "com.unity.textmeshpro": {"version": "3.0.6", "depth": 0, "source": "registry", "dependencies": {"com.unity.ugui": "1.0.0"}},
              "com.unity.ugui": {"version": "1.0.0", "depth": 0, "source": "builtin", "dependencies": {}}}}
            """);
        // tool has no lock. Its only dependency points with file: at a folder under Packages, and
        // the plan must list that folder's package.json as a transitive manifest.
        folder.Write("tool/Packages/manifest.json", """{"dependencies": {"com.company.core": "file:com.company.core"}}""");
        folder.Write("tool/Packages/com.company.core/package.json", """{"name": "com.company.core", "dependencies": {"com.unity.mathematics": "1.2.6"}}""");
        // This manifest.json sits outside a Packages folder, holds package-style fields and must
        // not be planned.
        folder.Write("web/manifest.json", """{"name": "web", "version": "1.0.0"}""");
        var files = new[] { "game/Packages/manifest.json", "game/Packages/packages-lock.json", "tool/Packages/manifest.json", "tool/Packages/com.company.core/package.json", "web/manifest.json" };
        using var host = PluginHost.Build(new SourceResolverHostModule(folder.Path), new UnityRegistrarModule());

        var plan = await host.Resolve<IEnumerable<IResolveOptionsAnalyzer>>().Single().GenerateResolveOptions(files, folder.Path);

        Assert.Equal(new[] { "game/Packages/manifest.json", "tool/Packages/manifest.json" }, plan.FileResolveConfigurations.Keys.Order());
        var game = (UnityResolveOptions)plan.FileResolveConfigurations["game/Packages/manifest.json"];
        var tool = (UnityResolveOptions)plan.FileResolveConfigurations["tool/Packages/manifest.json"];
        Assert.True(game.HasLockFile);
        Assert.Equal((false, "tool/Packages/com.company.core/package.json"), (tool.HasLockFile, tool.TransitiveManifestPaths.Single()));

        var resolver = host.ResolveNamed<IDependencyResolver>("UnityDependencyResolver");
        var locked = (await resolver.ResolveDependencies(folder.Path, "game/Packages/manifest.json", game)).Single();
        var fromFolders = (await resolver.ResolveDependencies(folder.Path, "tool/Packages/manifest.json", tool)).Single();

        Assert.Equal(new[] { "com.unity.ugui@1.0.0" }, locked.Dependencies.Single(d => d.Id.Name == "com.unity.textmeshpro").Children.Select(c => $"{c.Name}@{c.Version}"));
        Assert.Equal((DependencyResolverStatus.Successful, DependencyResolverStatus.Successful), (locked.Status, fromFolders.Status));
        // The file: dependency must resolve under the name in its package.json, and that package's
        // own dependencies become its children.
        var core = fromFolders.Dependencies.Single(d => d.IsDirect);
        Assert.Equal(("com.company.core", "com.unity.mathematics"), (core.Id.Name, core.Children.Single().Name));
    }
}
