/*
 * Finds a layer's OS distribution by trying each registered release-file parser in turn and
 * returning the first result as lowercase name, colon, version: a name of "Ubuntu" with version
 * "22.04" gives "ubuntu:22.04". A missing release file is logged at debug level and an unparsable
 * one as an error. In both cases the next parser is tried, and if none succeeds a warning is
 * logged and an empty string is returned.
 */
using ImageResolver.Domain;
using Peldera.Logging.Abstractions.Interfaces;

namespace ImageResolver.BusinessLogic.DistributionExtractor;

public sealed class FileSystemDistributionExtractor : IDistributionExtractor
{
    private readonly IEnumerable<IDistributionFileParser> _fileParsers;
    private readonly IExtendedLogger _logger;

    public FileSystemDistributionExtractor(IEnumerable<IDistributionFileParser> fileParsers, IExtendedLogger logger)
    {
        // Drops any parser whose ToString matches an earlier one. For AbstractParser subclasses
        // this is the type name, so a parser registered twice runs only once.
        _fileParsers = fileParsers.DistinctBy(x => x.ToString());
        _logger = logger;
    }

    public string GetDistribution(string layerPath)
    {
        if (string.IsNullOrEmpty(layerPath))
        {
            return string.Empty;
        }

        var layerName = Path.GetFileNameWithoutExtension(layerPath);

        _logger.Debug($"Start parsing layer {layerName}");

        foreach (var parser in _fileParsers)
        {
            try
            {
                var distribution = parser.ParseDistribution(layerPath);

                if (distribution != null)
                {
                    return FormatDistribution(distribution);
                }
            }
            catch (FileNotFoundException fileNotFoundException)
            {
                _logger.Debug(fileNotFoundException.Message);
            }
            catch (InvalidOsFileException invalidOsFileException)
            {
                _logger.Error(invalidOsFileException.Message, invalidOsFileException);
            }
        }

        _logger.Warning("Could not find distribution for layer: " + layerPath);
        
        return string.Empty;
    }

    private static string FormatDistribution(DistributionDto dist)
    {
        return dist.Name.ToLower() + ":" + dist.Version;
    }
}
