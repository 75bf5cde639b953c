/*
 * Base for resolvers that read one package-database file out of a layer tar and turn it into
 * package records. A subclass supplies the file path, the name and version regexes, and the type
 * label. ResolvePackages reads the file through the file system and returns an empty list when the
 * content is null or empty. Otherwise it parses the content, pairing each name match with a
 * version found before the next name.
 */
using ImageResolver.Domain;
using Peldera.Logging.Abstractions.Interfaces;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ImageResolver.BusinessLogic.FileSystem.FileSystem;

namespace ImageResolver.BusinessLogic.PackageExtractor.Strategies;

public abstract class AbstractResolver : ILayerPackageResolver
{
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;

    protected abstract Regex PackageRegex { get; }
    protected abstract Regex VersionRegex { get; }
    protected abstract string StatusFile { get; }
    protected abstract string Type { get; }

    protected AbstractResolver(IFileSystem fileSystem, IExtendedLogger logger)
    {
        _fileSystem = fileSystem;
        _logger = logger;
    }

    public override string ToString()
    {
        // This text is the key FileSystemPackageExtractor uses to drop duplicate resolvers.
        return GetType().Name ?? "";
    }

    public IList<SystemPackageDto> ResolvePackages(string extractedLayerPath)
    {
        var statusFileContent = GetStatusFileContent(extractedLayerPath);

        if (!string.IsNullOrEmpty(statusFileContent))
        {
            return ParseStatusFile(statusFileContent);
        }

        return new List<SystemPackageDto>();
    }

    private List<SystemPackageDto> ParseStatusFile(string statusFileContent)
    {
        var result = new List<SystemPackageDto>();
        
        var packageMatches = PackageRegex.Matches(statusFileContent);
        var versionMatches = VersionRegex.Matches(statusFileContent);

        // Each name match starts a record that runs until the next name match or the end of the
        // text.
        for (var i = 0; i < packageMatches.Count; i++)
        {
            var name = packageMatches[i].Groups[1].Value.Trim();
            // With names at 0 and 50 and a version at 20, the first package gets that version. A
            // package with no version match in its range gets an empty version.
            var end = i + 1 < packageMatches.Count ? packageMatches[i + 1].Index : statusFileContent.Length;
            var versionMatch = versionMatches.FirstOrDefault(match => match.Index > packageMatches[i].Index && match.Index < end);
            var version = versionMatch?.Groups[1].Value.Trim() ?? string.Empty;
            
            var package = new SystemPackageDto(name, version, Type);
            _logger.Debug($"Found package {package}");
            
            result.Add(package);
        }

        return result;
    }

    private string GetStatusFileContent(string layerPath)
    {
        return _fileSystem.GetFileFromTar(layerPath, StatusFile);
    }
}
