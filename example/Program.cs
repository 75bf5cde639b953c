// Does the caller's part for the image resolver and the host's part for the plug-ins, on the folder given.
using Autofac;
using ImageResolver.BusinessLogic;
using ImageResolver.BusinessLogic.BuildArguments;
using ImageResolver.BusinessLogic.HttpRequests;
using ImageResolver.BusinessLogic.ImageExtractor;
using ImageResolver.BusinessLogic.ImageExtractor.RegistryExtractor;
using ImageResolver.Domain.FileExtractors.DockerCompose;
using ImageResolver.Domain.FileExtractors.Dockerfile;
using ImageResolver.Domain.FileExtractors.FilesExtractor;
using ImageResolver.Domain.FileExtractors.Helm;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.FolderAnalysis;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Nuget;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.Poetry;
using Peldera.SourceResolver.Unity;
using FileSystem = ImageResolver.BusinessLogic.FileSystem.FileSystem.FileSystem;

// With no argument, the current directory is scanned. GetFullPath makes the folder absolute, so
// the relative paths printed later are computed against a rooted path.
var folder = Path.GetFullPath(args.Length > 0 ? args[0] : ".");
IExtendedLogger logger = new ConsoleLogger();

// The image resolver's caller: the Dockerfiles and build-arguments files of the folder, and the images they list.
var filesExtractor = new FilesExtractor(new HelmFileExtractor(logger), new DockerComposeFileExtractor(logger), new DockerFileExtractor(logger));
// The same FileSystem instance is shared by the argument collectors and the image extractor.
var fileSystem = new FileSystem();
var replacement = new BuildArgumentReplacementService(new BuildArgumentsEnvCollector(fileSystem, logger));
// ImageExtractor orders these by Priority, so this list order has no effect: ECR (2) is asked
// first, then Docker Hub (1), then private (0).
var imageExtractor = new ImageExtractor(fileSystem, replacement,
    [new DockerHubRepositoryExtractor(new RegistryCredentials()), new AwsEcrRepositoryExtractor(), new PrivateRepositoryExtractor()]);
var resolver = new OfflineImageResolver(new ImageExtractorStep(replacement, new BuildArgumentsDockerfileCollector(fileSystem), imageExtractor, logger),
    new ProxySettingsProvider());
Console.WriteLine("Images:");
// The Dockerfile paths and the settings-file paths both come from the files extractor over the
// same folder.
foreach (var image in resolver.GetImageNamesAndPaths(folder, filesExtractor.ExtractDockerfilesPaths(folder), settingsFiles: filesExtractor.ExtractDockerfilesEnvPaths(folder)))
{
    Console.WriteLine($"  {image.Image}  ({image.Path})");
}

// The source-resolver host: the folder's files, every plug-in's plan, and the resolver named for each file.
var builder = new ContainerBuilder();
builder.RegisterModule(new SourceResolverHostModule(folder));
builder.RegisterModule(new FolderAnalysisRegistrar());
builder.RegisterModule(new NugetRegistrarModule());
builder.RegisterModule(new PoetryRegistrarModule());
builder.RegisterModule(new UnityRegistrarModule());
// `await using` disposes the container and its components asynchronously when the program ends.
await using var container = builder.Build();

var files = (await container.Resolve<IFolderAnalyzer>().CollectFilesList(new FolderAnalyzerParameters()))
    .Select(file => Path.GetRelativePath(folder, file)).ToList();
Console.WriteLine($"Files: {files.Count}");
// Every registered IResolveOptionsAnalyzer is asked for a plan over the same file list.
foreach (var analyzer in container.Resolve<IEnumerable<IResolveOptionsAnalyzer>>())
{
    var plan = await analyzer.GenerateResolveOptions(files, folder);
    // Entries whose resolver name is empty are skipped.
    foreach (var (file, options) in plan.FileResolveConfigurations.Where(entry => entry.Value.DependencyResolver != string.Empty))
    {
        // ResolveNamed picks the resolver registered under that name; Autofac throws when no
        // component has that name.
        foreach (var result in await container.ResolveNamed<IDependencyResolver>(options.DependencyResolver).ResolveDependencies(folder, file, options))
        {
            // TrimEnd removes the trailing space left when Message is empty.
            Console.WriteLine($"{file} [{options.DependencyResolver}]: {result.Status} {result.Message}".TrimEnd());
            foreach (var dependency in result.Dependencies)
            {
                var children = dependency.Children.Count == 0 ? "" : " -> " + string.Join(", ", dependency.Children.Select(child => $"{child.Name}@{child.Version}"));
                Console.WriteLine($"  {(dependency.IsDirect ? "direct" : "transitive")} {dependency.Id}{children}");
            }
        }
    }
}

// The image resolver's caller hands in its registry configuration: the default names Docker Hub's registry.
internal sealed class RegistryCredentials : IRegistryCredentialsConfiguration
{
    /// <summary>
    /// DockerHubRepositoryExtractor reports this name as the host of every image that names no
    /// registry host.
    /// </summary>
    public string ContainersRegistryName => "registry-1.docker.io";
    public string ContainersRegistryUserName => "";
    public string ContainersRegistryPassword => "";
}
