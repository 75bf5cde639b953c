/*
 * Gathers the system packages of one extracted image layer. It runs each injected resolver on the
 * layer path and appends every resolver's results in turn, logging how many each one found.
 * Resolvers are de-duplicated by their ToString text.
 */
using ImageResolver.Domain;
using Peldera.Logging.Abstractions.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace ImageResolver.BusinessLogic.PackageExtractor;

public sealed class FileSystemPackageExtractor : IPackageExtractor
{
    private readonly IEnumerable<ILayerPackageResolver> _resolvers;
    private readonly IExtendedLogger _logger;

    public FileSystemPackageExtractor(IEnumerable<ILayerPackageResolver> resolvers, IExtendedLogger logger)
    {
        // DistinctBy keeps the first resolver for each ToString value. AbstractResolver returns
        // its type name there, so two instances of one resolver type run only once.
        _resolvers = resolvers.DistinctBy(x => x.ToString());
        _logger = logger;
    }

    public IEnumerable<SystemPackageDto> GetPackages(string layerPath)
    {
        var layerFileName = Path.GetFileNameWithoutExtension(layerPath);

        var packages = new List<SystemPackageDto>();

        foreach (var resolver in _resolvers)
        {
            var resolvedPackages = resolver.ResolvePackages(layerPath);
            _logger.Info($"Found {resolvedPackages.Count()} packages for layer {layerFileName} with {resolver}");

            packages.AddRange(resolvedPackages);
        }

        return packages;
    }
}
