/*
 * Base for distribution parsers: a subclass supplies a release file path and two regexes.
 * ParseDistribution reads that file from the layer tar, takes the first capture group of each
 * regex, and builds a DistributionDto from them.
 */
using System.Text.RegularExpressions;
using ImageResolver.BusinessLogic.FileSystem.FileSystem;
using ImageResolver.Domain;
using Peldera.Logging.Abstractions.Interfaces;

namespace ImageResolver.BusinessLogic.DistributionExtractor.Strategies;

public abstract class AbstractParser : IDistributionFileParser
{
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;

    protected AbstractParser(IFileSystem fileSystem, IExtendedLogger logger)
    {
        _fileSystem = fileSystem;
        _logger = logger;
    }

    protected abstract Regex DistributionRegex { get; }
    protected abstract Regex VersionRegex { get; }
    protected abstract string TargetFile { get; }

    public override string ToString()
    {
        return GetType().Name ?? "";
    }

    public DistributionDto ParseDistribution(string layerPath)
    {
        var releaseFileContent = _fileSystem.GetFileFromTar(layerPath, TargetFile);

        if (string.IsNullOrEmpty(releaseFileContent))
        {
            // An empty read counts as a missing file; FileSystemDistributionExtractor catches this
            // exception and moves on to the next parser.
            throw new FileNotFoundException($"Could not find {TargetFile} in {layerPath}");
        }

        var distributionMatch = DistributionRegex.Match(releaseFileContent);
        var versionMatch = VersionRegex.Match(releaseFileContent);

        if (!distributionMatch.Success || !versionMatch.Success)
        {
            throw new InvalidOsFileException($"Invalid {TargetFile} file found in {layerPath}");
        }

        // TrimEnd strips trailing whitespace such as a carriage return before the surrounding
        // quotes are removed, so the line ID="ubuntu" gives ubuntu.
        var distribution = distributionMatch.Groups[1].Value.TrimEnd().Trim('"');
        var version = versionMatch.Groups[1].Value.TrimEnd().Trim('"');

        var dist = new DistributionDto(distribution, version);

        _logger.Debug($"Found distribution {dist}");

        return dist;
    }
}
