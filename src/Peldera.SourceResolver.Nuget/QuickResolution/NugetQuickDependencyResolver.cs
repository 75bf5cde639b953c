using System.IO.Abstractions;
using System.Xml.Linq;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.Nuget.QuickResolution;

/// <summary>
/// Reads the direct PackageReferences of a project file, without a restore.
/// </summary>
public sealed class NugetQuickDependencyResolver : IDependencyResolver
{
    private readonly IDependencyResolutionService _dependencyResolutionService;
    private readonly IExtendedLogger _logger;
    private readonly IFileSystem _fileSystem;

    public NugetQuickDependencyResolver(IDependencyResolutionService dependencyResolutionService, IExtendedLogger logger, IFileSystem fileSystem)
    {
        _dependencyResolutionService = dependencyResolutionService;
        _logger = logger;
        _fileSystem = fileSystem;
    }

    public async Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(string baseDirectory, string relativeFilePath, ResolveOptions resolveOptions)
    {
        _dependencyResolutionService.ResetDependencyResolution();
        _dependencyResolutionService.SetPackageManagerFile(relativeFilePath);
        _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.NugetDependencyResolver);

        try
        {
            var project = XDocument.Parse(await _fileSystem.File.ReadAllTextAsync(_fileSystem.Path.Combine(baseDirectory, relativeFilePath)));
            foreach (var reference in project.Descendants().Where(element => element.Name.LocalName == "PackageReference" && element.Attribute("Include") != null))
            {
                var version = reference.Attribute("Version")?.Value ?? reference.Elements().FirstOrDefault(e => e.Name.LocalName == "Version")?.Value ?? string.Empty;
                _dependencyResolutionService.AddDependency(ResolvedDependencyCreator.CreateNuget(reference.Attribute("Include")!.Value, version, true));
            }

            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.Success);
        }
        catch (Exception e)
        {
            _logger.Warning("NugetQuickDependencyResolver failed.", e, new { relativeFilePath });
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.Error);
            _dependencyResolutionService.SetMessage($"NugetQuickDependencyResolver failed - {e.Message}");
        }

        return _dependencyResolutionService.EndDependencyResolution().ToArray();
    }
}
