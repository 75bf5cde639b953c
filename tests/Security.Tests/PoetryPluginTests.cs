using Autofac;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Poetry;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.ExecutionEnvironmentInfo;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Security.Tests;

public class PoetryPluginTests
{
    /// <summary>
    /// Both app and lonely use this lock. requests declares one dependency as a plain constraint
    /// string and one as an inline table, so both forms must be read. certifi is wanted by
    /// requests, by pytest and directly by the manifest.
    /// </summary>
    private const string Lock = """
        [[package]]
        name = "requests"
        version = "2.31.0"
        [package.dependencies]
        certifi = ">=2017.4.17"
        urllib3 = {version = ">=1.21.1,<3", optional = false}

        [[package]]
        name = "certifi"
        version = "2024.2.2"

        [[package]]
        name = "urllib3"
        version = "2.2.1"

        [[package]]
        name = "pytest"
        version = "8.0.0"
        [package.dependencies]
        certifi = "*"
        """;

    [Fact]
    public async Task PoetryManifestsArePlannedAndResolvedFromTheLock()
    {
        using var folder = new TestFolder();
        // The manifest spells Requests with a capital while the lock says requests, yet the tree
        // must show requests as direct, so the names must match without regard to case. pytest
        // comes from the dev group and must be marked as development.
        folder.Write("app/pyproject.toml", """
            [tool.poetry]
            name = "app"
            [tool.poetry.dependencies]
            python = "^3.11"
            Requests = "^2.31"
            certifi = "*"
            [tool.poetry.group.dev.dependencies]
            pytest = "^8"
            """);
        folder.Write("app/poetry.lock", Lock);
        folder.Write("app/poetry.toml", "[virtualenvs]\nin-project = true\n");
        // other has only a [project] table and must drop out of the plan. lonely has a lock with
        // no manifest and is still planned. broken has a [tool.poetry] table with no name and no
        // lock, and is also planned.
        folder.Write("other/pyproject.toml", "[project]\nname = \"other\"\n");
        folder.Write("lonely/poetry.lock", Lock);
        folder.Write("broken/pyproject.toml", "[tool.poetry]\ndescription = \"no name\"\n");
        var files = new[] { "app/pyproject.toml", "app/poetry.lock", "app/poetry.toml", "other/pyproject.toml", "lonely/poetry.lock", "broken/pyproject.toml" };
        using var host = PluginHost.Build(new SourceResolverHostModule(folder.Path), new PoetryRegistrarModule());

        var plan = await host.Resolve<IEnumerable<IResolveOptionsAnalyzer>>().Single().GenerateResolveOptions(files, folder.Path);

        Assert.Equal(new[] { "app/poetry.lock", "app/pyproject.toml", "broken/pyproject.toml", "lonely/poetry.lock" }, plan.FileResolveConfigurations.Keys.Order());
        // poetry.toml is reported as a configuration file, not planned as a file to resolve.
        Assert.Equal(new[] { "app/poetry.toml" }, plan.ConfigurationFiles);
        var app = (PoetryResolveOptions)plan.FileResolveConfigurations["app/pyproject.toml"];
        // The plan keys stay relative, but the lock path in the options is absolute, joined onto
        // the folder.
        Assert.Equal((Path.Combine(folder.Path, "app/poetry.lock"), false), (app.LockFile, app.FileShouldNotBeResolved));

        var resolver = host.ResolveNamed<IDependencyResolver>("PoetryDependencyResolver");
        async Task<DependencyResolutionResult> Resolve(string file, ResolveOptions options) => (await resolver.ResolveDependencies(folder.Path, file, options)).Single();
        var tree = await Resolve("app/pyproject.toml", app);

        Assert.Equal(DependencyResolverStatus.Completed, tree.Status);
        var requests = tree.Dependencies.Single(d => d.Id.Name == "requests");
        Assert.Equal((true, "2.31.0"), (requests.IsDirect, requests.Id.Version));
        Assert.Equal(new[] { "certifi", "urllib3" }, requests.Children.Select(c => c.Name).Order());
        Assert.True(tree.Dependencies.Single(d => d.Id.Name == "pytest").IsDevelopment);
        // certifi is direct and also a child of requests and pytest, yet it must appear once at
        // the top level, and the child entry must carry the same node id.
        var certifi = Assert.Single(tree.Dependencies, d => d.Id.Name == "certifi");
        Assert.True(certifi.IsDirect);
        Assert.Contains(requests.Children, c => c.NodeId == certifi.NodeId);
        // A planned lock with no manifest answers NotAProjectFile. Options that are not
        // PoetryResolveOptions still give one result, but with no status and no dependencies.
        Assert.Equal(DependencyResolverStatus.NotAProjectFile, (await Resolve("lonely/poetry.lock", plan.FileResolveConfigurations["lonely/poetry.lock"])).Status);
        var other = await Resolve("x", new ResolveOptions(DependencyType.Direct, "PoetryDependencyResolver"));
        Assert.Equal((null, 0), (other.Status, other.Dependencies.Count));
        // The failure for broken comes back as an Error result with a message, not as an
        // exception.
        var broken = await Resolve("broken/pyproject.toml", plan.FileResolveConfigurations["broken/pyproject.toml"]);
        Assert.Equal(DependencyResolverStatus.Error, broken.Status);
        Assert.StartsWith("poetry lock failed", broken.Message);
    }

    [Fact]
    public async Task ThePoetryVersionIsReported()
    {
        using var host = PluginHost.Build(new SourceResolverHostModule(Path.GetTempPath()), new PoetryRegistrarModule());

        var version = await host.Resolve<IExecutionEnvironmentInfoRequestHandler<PoetryExecutionEnvironmentInfoRequest>>()
            .Handle(new PoetryExecutionEnvironmentInfoRequest(ExecutionEnvironment.PoetryPython311));

        // Only the prefix and a major.minor number are checked, so any patch number or suffix
        // passes.
        Assert.Matches(@"^Poetry \(version \d+\.\d+", version);
    }
}
