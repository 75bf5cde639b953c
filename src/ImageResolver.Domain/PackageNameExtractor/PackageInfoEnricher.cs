/*
 * Derives a package name from a Syft artifact. It picks the first injected mapper whose Names
 * include the artifact's lower-cased type and hands the work to that mapper. If no mapper matches,
 * or if the lookup or the mapping throws, the artifact's own name is returned instead.
 */
using System.Collections.Generic;
using System.Linq;
using Peldera.Logging.Abstractions.Interfaces;
using ImageResolver.Domain.Syft;
using ImageResolver.Domain.PackageNameExtractor.Extractors;

namespace ImageResolver.Domain.PackageNameExtractor;

public class PackageInfoEnricher : IPackageInfoEnricher
{
    private readonly IEnumerable<IPackageInfoMapper> _mappers;
    private readonly IExtendedLogger _logger;

    public PackageInfoEnricher(IEnumerable<IPackageInfoMapper> mappers, IExtendedLogger logger)
    {
        _mappers = mappers;
        _logger = logger;
    }

    public string EnrichPackage(SyftArtifact syftPackage, SyftDistro distro)
    {
        try
        {
            // The first matching mapper wins, so injection order decides when two mappers list the
            // same type. A null Type throws here, and the catch below handles it.
            var mapper = _mappers.FirstOrDefault(e => e.Names.Contains(syftPackage.Type.ToLower()));
            if (mapper == null)
                return syftPackage.Name;

            // The log is written only when a mapper matched.
            _logger.Info("enriching container package", new
            {
                syftPackage.Name,
                syftPackage.Version,
                syftPackage.Type,
                MapperType = mapper.GetType().ToString(),
            });

            return mapper.ExtractName(syftPackage, distro);
        }
        catch (System.Exception e)
        {
            // The error log uses null-conditional access for metadata, so a missing Metadata or
            // PomProperties does not throw a second time.
            _logger.Error("could not map package info", e, new
            {
                syftPackage.Name,
                syftPackage.Type,
                syftPackage.Purl,
                syftPackage.Metadata?.PomProperties?.GroupId
            });
            return syftPackage.Name;
        }
    }
}
