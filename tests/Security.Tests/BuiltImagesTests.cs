using System.Security.Cryptography;
using System.Text;
using ImageResolver.BusinessLogic.BuiltImagesResolver.DockerCommandExecuter;
using ImageResolver.BusinessLogic.BuiltImagesResolver.LayerSettings;
using ImageResolver.BusinessLogic.BuildArguments;
using ImageResolver.BusinessLogic.Cache;
using ImageResolver.BusinessLogic.DistributionExtractor;
using ImageResolver.BusinessLogic.Exceptions;
using ImageResolver.BusinessLogic.LayerDownloader;
using ImageResolver.BusinessLogic.PackageExtractor;
using ImageResolver.BusinessLogic.ResultBuilder;
using ImageResolver.Domain;
using Newtonsoft.Json;
using Peldera.CommandLineExecution.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using LocalFileSystem = ImageResolver.BusinessLogic.FileSystem.FileSystem.FileSystem;
using Resolver = ImageResolver.BusinessLogic.BuiltImagesResolver.BuiltImagesResolver;
using LayersExtractor = ImageResolver.BusinessLogic.LayersPackageExtractor.LayersPackageExtractor;

namespace Security.Tests;

public class BuiltImagesTests
{
    private static readonly IExtendedLogger Logger = new ConsoleLogger();
    /// <summary>
    /// Local file system used both by the resolver and by the build-argument collector.
    /// </summary>
    private static readonly LocalFileSystem FileSystem = new();

    /// <summary>
    /// The steps run in this order: packages from each layer, then the distribution, then the
    /// result built from both; the first two reuse the setups from LayerTests.
    /// </summary>
    private static LayersExtractor LayersPackageExtractor() =>
        new(new PackageExtractorStep(LayerTests.PackageExtractor()), new DistributionExtractorStep(LayerTests.DistributionExtractor()), new ResultBuilderStep());

    // Puts the docker stand-in first on PATH, answering from the given folder of saved images.
    private static Resolver BuiltImagesResolver(string imagesFolder)
    {
        // Walks up from the test output folder to the one holding Security.sln, so stubs/docker is
        // found whatever the build output path.
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Security.sln"))) root = Path.GetDirectoryName(root)!;
        var dockerStandIn = Path.Combine(root, "stubs", "docker");
        if (!Environment.GetEnvironmentVariable("PATH")!.StartsWith(dockerStandIn))
            Environment.SetEnvironmentVariable("PATH", dockerStandIn + ":" + Environment.GetEnvironmentVariable("PATH"));
        Environment.SetEnvironmentVariable("DOCKER_STAND_IN_IMAGES", imagesFolder);
        // Build-argument replacement fed by environment collection, handed to the Dockerfile image
        // extractor that DockerfileImagesTests sets up.
        var replacement = new BuildArgumentReplacementService(new BuildArgumentsEnvCollector(FileSystem, Logger));
        // The executor runs docker as a real command line, so the PATH change above decides which
        // docker answers.
        return new Resolver(new DockerCommandExecutor(new CommandLineService(), Logger), LayersPackageExtractor(),
            DockerfileImagesTests.ImageExtractor(replacement), FileSystem, new LayerSettings());
    }

    // docker save writes the layer folders sorted by name: here the top layer's folder comes first.
    private static string SaveImage(TestFolder folder, params string[] tags)
    {
        // The base layer carries an os-release (ID debian, VERSION_ID 12) and a dpkg status
        // listing base-files only.
        var baseLayer = File.ReadAllBytes(folder.WriteTar("build/l1.tar", ("etc/os-release", "ID=debian\nVERSION_ID=\"12\"\n"),
            ("var/lib/dpkg/status", "Package: base-files\nVersion: 12.4\n")));
        // The top layer's dpkg status lists base-files and curl together, in the form of a full
        // status file.
        var topLayer = File.ReadAllBytes(folder.WriteTar("build/l2.tar",
            ("var/lib/dpkg/status", "Package: base-files\nVersion: 12.4\n\nPackage: curl\nVersion: 7.88.1-10\n")));
        var config = """{"rootfs":{"type":"layers"}}""";
        // The config file is named by the lowercase hex SHA-256 of its bytes, and sha256: plus
        // that digest is returned as the image id the tests expect.
        var configDigest = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(config)));
        // Layers lists the base first, l1 then l2; RepoTags holds the tags as a JSON array, so one
        // saved image answers to all of them.
        var manifest = $$"""[{"Config":"{{configDigest}}.json","RepoTags":{{JsonConvert.SerializeObject(tags)}},"Layers":["l1/layer.tar","l2/layer.tar"]}]""";
        folder.WriteTar("images/app.tar", ("l2/layer.tar", topLayer), ("l1/layer.tar", baseLayer),
            ($"{configDigest}.json", config), ("manifest.json", manifest));
        return "sha256:" + configDigest;
    }

    [Fact]
    public async Task ThePackagesOfBuiltImagesAreResolvedThroughDocker()
    {
        using var folder = new TestFolder();
        // Two tags, one of them with a registry host and port, both naming the same saved image.
        var imageId = SaveImage(folder, "team/app:1.0", "localhost:5000/team/api:3");
        var output = Path.Combine(folder.Path, "out", "result.json");

        // The cache folder is created first and passed by its full path; the result is also
        // written to output.
        var result = await BuiltImagesResolver(Path.Combine(folder.Path, "images"))
            .GetPackagesFromBuiltImages(["team/app:1.0", "localhost:5000/team/api:3"], Directory.CreateDirectory(Path.Combine(folder.Path, "cache")).FullName, "scan-1", "tenant", output);

        // Each tag gives its own image path, even though both name one image.
        Assert.Equal(2, result.ImagePaths.Count);
        // Each image has one stage, ending at the top layer l2, with distribution debian:12, which
        // matches ID and VERSION_ID in l1's os-release.
        Assert.All(result.ImagePaths.Select(image => image.Stages.Single()),
            stage => Assert.Equal((imageId, "l2", "debian:12"), (stage.ImageId, stage.LayerId, stage.Distribution)));
        // An empty parent id marks the base layer; l2 points back to l1, following the manifest
        // order.
        Assert.Equal("", result.Layers["l1"].ParentLayerId);
        Assert.Equal("l1", result.Layers["l2"].ParentLayerId);
        // l2's packages are read from its own status file: base-files, then curl.
        Assert.Equal(new[] { "base-files@12.4", "curl@7.88.1-10" }, result.Layers["l2"].Packages.Select(p => $"{p.Name}@{p.Version}"));
        // Every package in either layer carries the image id, the image's distribution and the deb
        // type.
        Assert.All(result.Layers.Values.SelectMany(l => l.Packages), p => Assert.Equal((imageId, "debian:12", "deb"), (p.ImageId, p.Distribution, p.Type)));
        // Reading the written file back with the result converter gives the same two layers.
        var written = JsonConvert.DeserializeObject<ContainerResolutionResult>(File.ReadAllText(output), new ContainerResolutionResultConverter())!;
        Assert.Equal(2, written.Layers.Count);
    }

    [Fact]
    public async Task AnImageThatDockerDoesNotKnowFails()
    {
        using var folder = new TestFolder();
        SaveImage(folder, "team/app:1.0");

        var error = await Assert.ThrowsAsync<ImageResolutionException>(() => BuiltImagesResolver(Path.Combine(folder.Path, "images"))
            .GetPackagesFromBuiltImages(["team/other:2"], folder.Path, "scan-2", "tenant", Path.Combine(folder.Path, "r.json")));
        // The expected message names the tag with Docker Hub's registry host in front.
        Assert.Contains("pull access denied for registry-1.docker.io/team/other:2", error.Message);
    }

    [Fact]
    public async Task CachedLayersTakeTheirPackagesAndDistributionFromTheCache()
    {
        using var folder = new TestFolder();
        // Only the top layer gets a tar, and that tar lists curl alone.
        var top = folder.WriteTar("top.tar", ("var/lib/dpkg/status", "Package: curl\nVersion: 8\n"));
        var stage = new ContainerStage(ImageResolver.Domain.Registry.ContainerRegistry.DockerHub, "registry-1.docker.io", "library/app", "1", "sha256:1");
        // Keyed by the stage's key. The base node points at gone.tar, which is never written, so
        // its packages can only come from the cache entry with the same layer id.
        var layers = new Dictionary<string, ICollection<LayerNode>> { [stage.GetKey()] = [new LayerNode(Path.Combine(folder.Path, "gone.tar"), "base", ""), new LayerNode(top, "top", "base")] };
        // Cache entry for layer base: musl as an apk package, with distribution alpine:3.19.
        var cache = new Dictionary<string, DockerCacheDto> { ["base"] = new([new SystemPackageDto("musl", "1.2", "apk")], "alpine:3.19") };

        var result = await LayersPackageExtractor().GetPackagesByLayers(layers, cache, [new ResolvedDockerImage("Dockerfile", [stage])]);

        // The extractor writes into the stage itself, setting its layer to the last node, top. The
        // top tar holds no os-release, so the only distribution the test supplies is the cached
        // alpine:3.19.
        Assert.Equal(("top", "alpine:3.19"), (stage.LayerId, stage.Distribution));
        // base keeps exactly the cached package and top exactly the one from its tar, so cached
        // and read layers are not mixed.
        Assert.Equal("musl", result.Layers["base"].Packages.Single().Name);
        Assert.Equal("curl", result.Layers["top"].Packages.Single().Name);
    }
}
