/*
 * Exercises offline Dockerfile image resolution on temporary folders. The pieces are a
 * build-argument replacement service fed by env files, a collector of Dockerfile ARG defaults, and
 * an image extractor holding three registry extractors. These are wired into an image-extractor
 * step, which an offline resolver wraps. Tests write Dockerfiles and env files into a disposable
 * TestFolder. They then compare the resolver's (image, path, origin) tuples, or the collectors'
 * dictionaries, with exact expected values. The logger and file system are static and shared by
 * all tests, while the helpers build a new object graph on each call.
 */
using ImageResolver.BusinessLogic;
using ImageResolver.BusinessLogic.BuildArguments;
using ImageResolver.BusinessLogic.HttpRequests;
using ImageResolver.BusinessLogic.ImageExtractor;
using ImageResolver.BusinessLogic.ImageExtractor.RegistryExtractor;
using ImageResolver.Domain;
using Peldera.Logging.Abstractions.Interfaces;
using LocalFileSystem = ImageResolver.BusinessLogic.FileSystem.FileSystem.FileSystem;

namespace Security.Tests;

public class DockerfileImagesTests
{
    private static readonly IExtendedLogger Logger = new ConsoleLogger();
    private static readonly LocalFileSystem FileSystem = new();

    /// <summary>
    /// Supplies the registry host handed to the Docker Hub extractor; the expected results below
    /// show unqualified names such as alpine gaining that host and a library/ prefix.
    /// </summary>
    private sealed class RegistryConfiguration : IRegistryCredentialsConfiguration
    {
        public string ContainersRegistryName => "registry-1.docker.io";
        public string ContainersRegistryUserName => "";
        public string ContainersRegistryPassword => "";
    }

    /// <summary>
    /// The replacement service is a parameter rather than built here, so a caller can give the same
    /// instance to the extractor and to the step, as OfflineImageResolver does.
    /// </summary>
    public static ImageExtractor ImageExtractor(IBuildArgumentReplacementService replacement) =>
        new(FileSystem, replacement, [new DockerHubRepositoryExtractor(new RegistryConfiguration()), new AwsEcrRepositoryExtractor(), new PrivateRepositoryExtractor()]);

    private static OfflineImageResolver OfflineImageResolver()
    {
        var replacement = new BuildArgumentReplacementService(new BuildArgumentsEnvCollector(FileSystem, Logger));
        // One replacement instance is shared by the step and the extractor built for it.
        var step = new ImageExtractorStep(replacement, new BuildArgumentsDockerfileCollector(FileSystem), ImageExtractor(replacement), Logger);
        return new OfflineImageResolver(step, new ProxySettingsProvider());
    }

    [Fact]
    public void TheBaseImagesOfDockerfilesAreListedWithTheirBuildArguments()
    {
        using var folder = new TestFolder();
        // The stages cover what the assertion expects: a --platform flag with a ${VAR} tag, a FROM
        // naming the earlier stage build (no image added), a registry host with a $VAR tag, a host
        // with a port and no tag (latest appended), and scratch, which adds no entry.
        folder.Write("app/Dockerfile", """
            ARG BASE_TAG=3.18
            FROM --platform=linux/amd64 alpine:${BASE_TAG} AS build
            FROM build AS test
            FROM 123456789012.dkr.ecr.eu-west-1.amazonaws.com/team/api:$BASE_TAG
            FROM registry.example.test:5000/tools/builder
            FROM scratch
            COPY --from=build / /
            """);
        // The root .env sets BASE_TAG=3.19, and the expectations show it beats the ARG default
        // 3.18 in both Dockerfiles, e.g. alpine:${BASE_TAG} becomes library/alpine:3.19.
        folder.Write(".env", "BASE_TAG=3.19");
        folder.Write("other/Dockerfile", "ARG BASE_TAG=3.18\nFROM bitnami/redis:$BASE_TAG");
        // other/sub/.env sets BASE_TAG=9, yet the expected redis tag is 3.19, not 9.
        folder.Write("other/sub/.env", "BASE_TAG=9");

        // missing/Dockerfile does not exist and contributes nothing; nginx:1.25 is explicit and
        // comes back unchanged with path N/A and origin Explicitly.
        var images = OfflineImageResolver().GetImageNamesAndPaths(folder.Path, ["app/Dockerfile", "other/Dockerfile", "missing/Dockerfile"],
            ["nginx:1.25"], [".env", "other/sub/.env"]);

        // Sequence equality checks order too: Dockerfile images in file and line order, explicit
        // images last.
        Assert.Equal(new[]
        {
            ("registry-1.docker.io/library/alpine:3.19", "app/Dockerfile", ImageOrigin.Dockerfile),
            ("123456789012.dkr.ecr.eu-west-1.amazonaws.com/team/api:3.19", "app/Dockerfile", ImageOrigin.Dockerfile),
            ("registry.example.test:5000/tools/builder:latest", "app/Dockerfile", ImageOrigin.Dockerfile),
            ("registry-1.docker.io/bitnami/redis:3.19", "other/Dockerfile", ImageOrigin.Dockerfile),
            ("nginx:1.25", "N/A", ImageOrigin.Explicitly),
        }, images.Select(i => (i.Image, i.Path, i.ImageOrigin)));
    }

    [Fact]
    public void BuildArgumentsComeFromDockerfileArgsAndEnvFiles()
    {
        using var folder = new TestFolder();
        // BASE_TAG is declared twice and only the first default 3.18 is expected; ARG NO_DEFAULT,
        // having no value, is left out.
        folder.Write("Dockerfile", "ARG BASE_TAG=3.18\nARG NO_DEFAULT\nFROM alpine:$BASE_TAG AS build\nARG BASE_TAG=3.17\nFROM alpine:$BASE_TAG");
        // README.md holds ARG text but is expected to yield an empty dictionary.
        folder.Write("README.md", "ARG X=1");
        // A is set twice and the later value 3 wins; the quotes around two words are stripped.
        folder.Write(".env", "A=1\nB=\"two words\"\nA=3");
        folder.Write("sub/.env_dormevia-container-build-args", "C=4");
        // settings.txt and the unterminated quote in broken/.env both give an empty dictionary
        // rather than an exception.
        folder.Write("settings.txt", "D=5");
        folder.Write("broken/.env", "E=\"unterminated");

        var dockerfileArguments = new BuildArgumentsDockerfileCollector(FileSystem).CollectArguments(folder.Path, ["Dockerfile", "README.md"]);
        var envArguments = new BuildArgumentsEnvCollector(FileSystem, Logger).CollectArguments(folder.Path,
            [".env", "sub/.env_dormevia-container-build-args", "settings.txt", "broken/.env"]);

        Assert.Equal(new Dictionary<string, string> { ["BASE_TAG"] = "3.18" }, dockerfileArguments["Dockerfile"]);
        Assert.Empty(dockerfileArguments["README.md"]);
        Assert.Equal(new Dictionary<string, string> { ["A"] = "3", ["B"] = "two words" }, envArguments[".env"]);
        Assert.Equal(new Dictionary<string, string> { ["C"] = "4" }, envArguments["sub/.env_dormevia-container-build-args"]);
        Assert.Empty(envArguments["settings.txt"]);
        Assert.Empty(envArguments["broken/.env"]);
    }

    [Fact]
    public void BuiltImageLinesResolveToOneStage()
    {
        var replacement = new BuildArgumentReplacementService(new BuildArgumentsEnvCollector(FileSystem, Logger));

        // FROM localhost/app AS deps parses to one stage: host localhost, image app, default tag
        // latest, name deps and no image id.
        var stage = ImageExtractor(replacement).GetResolvedDockerFromBuiltImage("FROM localhost/app AS deps").Stages.Single();

        Assert.Equal(("localhost", "app", "latest", "deps", null), (stage.ContainerRegistryHost, stage.ImageName, stage.ImageTag, stage.Name, stage.ImageId));
    }
}
