/*
 * Checks the domain layer on its own. It covers finding Dockerfiles, env files, compose files and
 * Helm templates under a folder with regex excludes, and turning flattened YAML key/value maps
 * into image references. It also covers reading Syft JSON into packages, licences, layers and a
 * distribution string, renaming packages through per-ecosystem mappers, and reading a stored
 * resolution result through its JSON converter. Each test builds its own inputs, in a TestFolder
 * or as literal objects and strings. The exact expected outputs document the parsing rules.
 */
using System.Text;
using System.Text.RegularExpressions;
using ImageResolver.Domain;
using ImageResolver.Domain.FileExtractors.DockerCompose;
using ImageResolver.Domain.FileExtractors.Dockerfile;
using ImageResolver.Domain.FileExtractors.FilesExtractor;
using ImageResolver.Domain.FileExtractors.Helm;
using ImageResolver.Domain.Models;
using ImageResolver.Domain.PackageNameExtractor;
using ImageResolver.Domain.PackageNameExtractor.Extractors;
using ImageResolver.Domain.Syft;
using ImageResolver.Domain.Yaml;
using Newtonsoft.Json;
using Peldera.Logging.Abstractions.Interfaces;

namespace Security.Tests;

public class DomainTests
{
    private static readonly IExtendedLogger Logger = new ConsoleLogger();

    [Fact]
    public void FilesExtractorFindsContainerFilesAndHonoursExcludes()
    {
        using var folder = new TestFolder();
        folder.Write("Dockerfile", "FROM alpine");
        folder.Write("svc/Dockerfile.dev", "FROM debian");
        folder.Write("svc/.env", "TAG=1");
        folder.Write("svc/.env_dormevia-container-build-args", "TAG=2");
        folder.Write("docker-compose.yml", "services: {}");
        folder.Write("deploy/docker-compose.prod.yaml", "services: {}");
        folder.Write("chart/templates/deployment.yaml", "kind: Deployment");
        folder.Write("chart/templates/service.yml", "kind: Service");
        folder.Write("chart/templates/tests/test-connection.yaml", "kind: Pod");
        folder.Write("docs/email-templates/welcome.yaml", "subject: hi");
        folder.Write("chart/values.yaml", "image: {}");
        folder.Write("chart/values-prod.yaml", "image: {}");
        folder.Write("old/templates/x.yaml", "kind: Job");
        var helm = new HelmFileExtractor(Logger);
        var extractor = new FilesExtractor(helm, new DockerComposeFileExtractor(Logger), new DockerFileExtractor(Logger));

        // Dockerfile paths are relative to the folder and suffixed names like Dockerfile.dev match
        // too; Order() is used because enumeration order is not part of the contract tested.
        Assert.Equal(new[] { "Dockerfile", "svc/Dockerfile.dev" }, extractor.ExtractDockerfilesPaths(folder.Path).Order());
        // Both .env and the suffixed build-args env file are listed as Dockerfile env paths.
        Assert.Equal(new[] { "svc/.env", "svc/.env_dormevia-container-build-args" }, extractor.ExtractDockerfilesEnvPaths(folder.Path).Order());
        // Without excludes both docker-compose.yml and deploy/docker-compose.prod.yaml are found.
        Assert.Equal(2, extractor.ExtractDockerComposeFilesPaths(folder.Path).Count());
        var excludes = new List<Regex> { new("prod"), new("old") };
        // Compose paths come back as full paths, unlike Dockerfile paths; the prod regex removes
        // the deploy file.
        Assert.Equal(new[] { Path.Combine(folder.Path, "docker-compose.yml") }, extractor.ExtractDockerComposeFilesPaths(folder.Path, excludes));

        // Only chart/templates is returned: old/templates matches the old regex and
        // docs/email-templates is not taken as a templates folder.
        var templates = extractor.ExtractHelmTemplateFilePaths(folder.Path, excludes).ToList();
        Assert.Equal(new[] { Path.Combine(folder.Path, "chart", "templates") }, templates);
        // Three YAML files count as deployment files, including tests/test-connection.yaml in a
        // subfolder.
        Assert.Equal(3, helm.SearchDeploymentFilesInTemplatesFolder(templates[0]).Length);
        // The values files are found in the chart folder above templates, and values-prod.yaml is
        // returned because this method is given no excludes.
        Assert.Equal(new[] { "values-prod.yaml", "values.yaml" }, helm.GetValuesYamlFileForDeploymentFile(templates[0]).Select(Path.GetFileName).Order());
    }

    [Fact]
    public void FindersGiveNothingForAMissingFolder()
    {
        // A fresh GUID under the temp folder gives a path that does not exist; each finder must
        // return empty rather than throw.
        var missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Assert.Empty(new DockerComposeFileExtractor(Logger).FindDockerComposeFiles(missing));
        Assert.Empty(new HelmFileExtractor(Logger).FindTemplateDirectories(missing, "templates"));
        Assert.Empty(new DockerFileExtractor(Logger).ExtractDockerfilesPathsForPattern(missing, ["Dockerfile*"]));
    }

    /// <summary>
    /// Rows cover repository plus tag, repository without tag (latest appended, pullPolicy
    /// ignored), name plus tag, and fullName values whose quotes and a leading $ are stripped.
    /// </summary>
    [Theory]
    [InlineData("image.repository", "nginx", "image.tag", "1.25", "nginx:1.25")]
    [InlineData("image.repository", "team/app", "image.pullPolicy", "Always", "team/app:latest")]
    [InlineData("image.name", "redis", "image.tag", "7", "redis:7")]
    [InlineData("image.fullName", "\"$redis:7\"", "x", "y", "redis:7")]
    [InlineData("image.fullName", "'busybox'", "x", "y", "busybox:latest")]
    public void YamlImageFieldsBuildTheImageReference(string key1, string value1, string key2, string value2, string expected)
    {
        var infos = ImageBuilder.BuildImageInfosFromYamlObject(new Dictionary<string, string> { [key1] = value1, [key2] = value2 }, "values.yaml", ImageOrigin.Helm);

        // Single() also asserts that one map yields exactly one ImageInfo.
        var image = YamlImage.CreateFromImageInfo(infos.Single());

        Assert.Equal(expected, image.Image);
        Assert.Equal("values.yaml", image.Location);
        Assert.Equal(ImageOrigin.Helm, image.ImageOrigin);
    }

    [Fact]
    public void ImageReferencesTakeTheRegistryPrefixAndSingleFields()
    {
        // A registry is joined in front with a slash: my.reg.io, team/app and 2 give
        // my.reg.io/team/app:2.
        var info = new ImageInfo { Registry = "my.reg.io", Repository = "team/app", Tag = "2" };
        Assert.Equal("my.reg.io/team/app:2", YamlImage.CreateFromImageInfo(info).Image);
        // A full name of only :1, with no repository, gives a null image instead of a reference.
        Assert.Null(YamlImage.CreateFromImageInfo(new ImageInfo { ImageFullName = ":1" }).Image);
        Assert.Empty(ImageBuilder.BuildImageInfosFromYamlObject(new Dictionary<string, string>(), "a", ImageOrigin.Helm));

        // Keys are grouped by the part before the dot, so web and db give two infos in that order;
        // Fullname and Tag match despite their casing, and an info from only a tag has an empty
        // full name.
        var many = ImageBuilder.BuildImageInfosForMultipleImageStrings(new Dictionary<string, string> { ["web.Fullname"] = "nginx:1", ["db.Tag"] = "5" }, "c.yml", ImageOrigin.DockerComposeFile).ToList();
        Assert.Equal("nginx:1", many[0].ImageFullName);
        Assert.Equal("5", many[1].Tag);
        Assert.Equal("", many[1].ImageFullName);
    }

    /// <summary>
    /// musl carries apk origin metadata, libc6 dpkg source metadata, bash empty dpkg metadata and
    /// left-pad none. musl's licences include an AND operator and its locations repeat a layer id.
    /// </summary>
    private const string SyftJson = """
    {
      "artifacts": [
        { "name": "musl", "version": "1.2.4-r2", "type": "apk", "metadataType": "ApkMetadata",
          "metadata": { "originPackage": "musl-src", "version": "1.2.4" },
          "licenses": [ { "value": "MIT" }, { "value": "AND" }, { "value": "BSD" } ],
          "locations": [ { "layerId": "sha256:aaa" }, { "layerId": "sha256:aaa" }, { "layerId": "sha256:bbb" } ] },
        { "name": "libc6", "version": "2.36-9", "type": "deb", "metadataType": "DpkgMetadata",
          "metadata": { "source": "glibc", "sourceVersion": "2.36-9+deb12u4" } },
        { "name": "bash", "version": "5.2", "type": "deb", "metadataType": "DpkgMetadata", "metadata": { } },
        { "name": "left-pad", "version": "1.3.0", "type": "npm", "metadataType": "NpmMetadata" }
      ],
      "source": { "metadata": { "layers": [ { "digest": "sha256:aaa", "size": 10 }, { "digest": "sha256:bbb", "size": 20 } ] } },
      "distro": { "id": "debian", "versionID": "12" }
    }
    """;

    [Fact]
    public void SyftOutputIsReadIntoPackagesLicencesLayersAndDistribution()
    {
        var output = JsonConvert.DeserializeObject<SyftOutput>(SyftJson)!;
        var distribution = SyftExtractor.ExtractDistro(output.Distro);

        // Packages keep artifact order, which the indexed assertions below rely on.
        var packages = SyftExtractor.ExtractPackages("img", "hash", distribution, output.Artifacts).ToList();

        Assert.Equal("debian:12", distribution);
        // Source names come from originPackage for apk and from source/sourceVersion for dpkg;
        // empty dpkg metadata gives an empty source name with version falling back to 5.2, and npm
        // gets null.
        Assert.Equal(("musl-src", "1.2.4"), (packages[0].SourceName, packages[0].SourceVersion));
        Assert.Equal(("glibc", "2.36-9+deb12u4"), (packages[1].SourceName, packages[1].SourceVersion));
        Assert.Equal(("", "5.2"), (packages[2].SourceName, packages[2].SourceVersion));
        Assert.Null(packages[3].SourceName);
        Assert.All(packages, p => Assert.Equal(("img", "hash", "debian:12"), (p.ImageId, p.ImageHash, p.Distribution)));
        // The AND operator is dropped, leaving MIT and BSD.
        Assert.Equal(new[] { "MIT", "BSD" }, SyftExtractor.ExtractLicenses(output.Artifacts[0]));
        // Layer ids lose the sha256: prefix and duplicates are removed: aaa, aaa, bbb becomes aaa,
        // bbb.
        Assert.Equal(new[] { "aaa", "bbb" }, SyftExtractor.ExtractLayers(output.Artifacts[0].Locations));

        // History entries pair with diff_ids in order, skipping those marked empty_layer. So ENV
        // A=1 gets no layer id and size 0, and RUN apk add takes bbb with size 20 from the layers
        // list.
        var config = """{"history":[{"created_by":"ADD rootfs"},{"created_by":"ENV A=1","empty_layer":true},{"created_by":"RUN apk add"}],"rootfs":{"type":"layers","diff_ids":["sha256:aaa","sha256:bbb"]}}""";
        output.Source.Metadata.Config = Convert.ToBase64String(Encoding.UTF8.GetBytes(config));
        var layers = SyftExtractor.ExtractLayers(output.Source.Metadata);
        Assert.Equal(new[] { ("aaa", 10L, "ADD rootfs"), (null, 0L, "ENV A=1"), ("bbb", 20L, "RUN apk add") }, layers.Select(l => (l.LayerId, l.Size, l.Command)));
    }

    [Fact]
    public void SyftDistroUsesTheCodenameOnlyWithoutAVersion()
    {
        // Trixie without a version maps to 13 despite the capital letter; an explicit VersionID
        // wins over the codename; an unmapped codename like noble is used as is.
        Assert.Equal("debian:13", new SyftDistro { Id = "debian", VersionCodename = "Trixie" }.Distribution);
        Assert.Equal("debian:12", new SyftDistro { Id = "debian", VersionID = "12", VersionCodename = "trixie" }.Distribution);
        Assert.Equal("ubuntu:noble", new SyftDistro { Id = "ubuntu", VersionCodename = "noble" }.Distribution);
        // With neither version nor codename the distribution text is None.
        Assert.Equal("None", SyftExtractor.ExtractDistro(new SyftDistro { Id = "alpine" }));
    }

    [Fact]
    public void PackageNamesAreEnrichedByTheirMapper()
    {
        // Artifacts outside the mappers' ecosystems, such as npm, come back with their name
        // unchanged.
        var enricher = new PackageInfoEnricher(new IPackageInfoMapper[] { new MavenPackageNameExtractor(), new IosPackageNameExtractor(), new GoLangPackageNameExtractor(), new PythonNameExtractor() }, Logger);
        var distro = new SyftDistro { Id = "alpine" };

        // A group id from POM properties or the purl namespace is prefixed as group:name, e.g.
        // org.slf4j:slf4j-api; the junit case shows no prefix when group and name are equal.
        Assert.Equal("org.slf4j:slf4j-api", enricher.EnrichPackage(new SyftArtifact { Name = "slf4j-api", Type = "java-archive", Metadata = new Metadata { PomProperties = new PomProperty { GroupId = "org.slf4j" } } }, distro));
        Assert.Equal("com.google:guava", enricher.EnrichPackage(new SyftArtifact { Name = "guava", Type = "maven", Purl = "pkg:maven/com.google/guava@31" }, distro));
        Assert.Equal("Firebase:Core", enricher.EnrichPackage(new SyftArtifact { Name = "Core", Type = "pod", Purl = "pkg:cocoapods/Firebase/Core@1" }, distro));
        Assert.Equal("junit", enricher.EnrichPackage(new SyftArtifact { Name = "junit", Type = "maven", Metadata = new Metadata { PomProperties = new PomProperty { GroupId = "junit" } } }, distro));
        // django becomes Django while flask stays lower case, so Python renaming depends on the
        // specific name.
        Assert.Equal("Django", enricher.EnrichPackage(new SyftArtifact { Name = "django", Type = "python" }, distro));
        Assert.Equal("flask", enricher.EnrichPackage(new SyftArtifact { Name = "flask", Type = "python" }, distro));
        Assert.Equal("left-pad", enricher.EnrichPackage(new SyftArtifact { Name = "left-pad", Type = "npm" }, distro));

        // The Go stdlib artifact is renamed to go and changed in place: version go1.21.5 becomes
        // 1.21.5 and type becomes Go, while an ordinary module keeps its name and type.
        var stdlib = new SyftArtifact { Name = "stdlib", Version = "go1.21.5", Type = "go-module" };
        Assert.Equal("go", enricher.EnrichPackage(stdlib, distro));
        Assert.Equal(("1.21.5", "Go"), (stdlib.Version, stdlib.Type));
        var module = new SyftArtifact { Name = "github.com/x/y", Version = "v1.0.0", Type = "go-module" };
        Assert.Equal("github.com/x/y", enricher.EnrichPackage(module, distro));
        Assert.Equal("go-module", module.Type);
    }

    [Fact]
    public void AMapperThatThrowsLeavesTheNameUnchanged()
    {
        var enricher = new PackageInfoEnricher(new IPackageInfoMapper[] { new GoLangPackageNameExtractor() }, Logger);

        // A null version makes the Go mapper fail; the enricher catches this and returns the
        // original name stdlib.
        Assert.Equal("stdlib", enricher.EnrichPackage(new SyftArtifact { Name = "stdlib", Version = null, Type = "go-module" }, null));
    }

    [Fact]
    public void StoredResolutionResultIsReadInObjectAndArrayForm()
    {
        // Object form: imagePaths with their stages, and layers keyed by id, each naming its
        // parent layer.
        var json = """{"imagePaths":[{"Path":"Dockerfile","Stages":[{"ContainerRegistry":1,"ImageName":"library/alpine","ImageTag":"3","LayerId":"l2"}]}],"layers":{"l2":{"ParentLayerId":"l1","Packages":[{"Name":"musl","Version":"1","Type":"apk"}]}}}""";

        var result = JsonConvert.DeserializeObject<ContainerResolutionResult>(json, new ContainerResolutionResultConverter())!;

        var stage = result.ImagePaths.Single().Stages.Single();
        Assert.Equal(("library/alpine", "3", "l2"), (stage.ImageName, stage.ImageTag, stage.LayerId));
        Assert.Equal("l1", result.Layers["l2"].ParentLayerId);
        Assert.Equal("musl", result.Layers["l2"].Packages.Single().Name);

        // A bare JSON array is accepted and gives empty paths and layers rather than null.
        var empty = JsonConvert.DeserializeObject<ContainerResolutionResult>("[]", new ContainerResolutionResultConverter())!;
        Assert.Empty(empty.ImagePaths);
        Assert.Empty(empty.Layers);
    }
}
