/*
 * Resolves the RPM packages installed in an extracted image layer. It first looks for the SQLite
 * rpmdb, writes it to disk so the SQLite parser can open it by path, and reads its raw header
 * blobs. Only when that file is absent does it fall back to the Berkeley DB Packages file. Blobs
 * from either source go through RpmPackageParser into PackageInfo objects, which are then mapped
 * to SystemPackageDto entries typed "rpm". Every failure ends in an empty list rather than an
 * exception.
 */
using System.Collections.Generic;
using System.Linq;
using ImageResolver.Domain;
using ImageResolver.BusinessLogic.FileSystem.FileSystem;
using ImageResolver.BusinessLogic.PackageExtractor.Strategies.Rpm.Berkeley;
using ImageResolver.BusinessLogic.PackageExtractor.Strategies.Rpm.RpmPackage;
using Peldera.Logging.Abstractions.Interfaces;

namespace ImageResolver.BusinessLogic.PackageExtractor.Strategies.Rpm;

public class RpmDatabaseParser(
    IExtendedLogger logger,
    IBerkeleyDatabaseParser berkeleyDatabaseParser,
    IFileSystem fileSystem,
    SqLite.ISqLiteDatabaseParser sqLiteDatabaseParser) : ILayerPackageResolver
{
    public const string RelativeBerkeleyPackagesFilePath = "var/lib/rpm/Packages";
    public const string RelativePackagesSqLiteFilePath = "var/lib/rpm/rpmdb.sqlite";

    public IList<SystemPackageDto> ResolvePackages(string extractedLayerPath)
    {
        var packagesFile = fileSystem.GetBinaryFileFromTar(extractedLayerPath, RelativePackagesSqLiteFilePath);

        try
        {
            if (packagesFile is { })
            {
                // For extractedLayerPath "/tmp/layers/abc.tar" this gives
                // "/tmp/layers/abc/rpmdb.sqlite", the directory named after the layer file without
                // its extension.
                var pathToWriteFileToTemporarily = Path.GetDirectoryName(extractedLayerPath) + "/"
                                                   + Path.GetFileNameWithoutExtension(extractedLayerPath) +
                                                   "/rpmdb.sqlite";
                // The SQLite parser opens a file path, not bytes, so the blob must be on disk
                // before GetDbValues runs.
                fileSystem.WriteFile(pathToWriteFileToTemporarily, packagesFile);
                var packages = sqLiteDatabaseParser.GetDbValues(pathToWriteFileToTemporarily);

                // GetDbValues returns null when it fails, which becomes an empty result here.
                return packages is { } ? GetPackages(packages) : [];
            }
        }
        catch (Exception e)
        {
            // Any failure on the SQLite path returns an empty list at once, and the Berkeley file
            // is not tried.
            logger.Warning("Failed to extract and write sqlite file for analysis", e);
            return [];
        }

        // Reached only when the SQLite file was not found in the layer.
        var packagesBerkleyHash = fileSystem.GetBinaryFileFromTar(extractedLayerPath, RelativeBerkeleyPackagesFilePath);
        // A missing Packages file, or a null result from the Berkeley parser, both yield an empty
        // list.
        return packagesBerkleyHash == null
            ? []
            : berkeleyDatabaseParser.GetHashDbValues(packagesBerkleyHash) is { } berkeleyPackages
                ? GetPackages(berkeleyPackages)
                : [];
    }

    /// <summary>
    /// Parses each header blob on its own, so one bad blob is counted as skipped instead of
    /// aborting the whole layer.
    /// </summary>
    private List<SystemPackageDto> GetPackages(List<byte[]> packages)
    {
        var skippedPackages = 0;
        var succeededPackages = 0;
        var rpmPackages = new List<PackageInfo>();

        try
        {
            foreach (var package in packages)
            {
                try
                {
                    var parsedRpmPackage = RpmPackageParser.GetPackageInfo(package);
                    if (parsedRpmPackage != null)
                    {
                        rpmPackages.Add(parsedRpmPackage);
                        succeededPackages++;
                    }
                    else
                    {
                        // A null result from the parser counts as skipped, the same as an
                        // exception.
                        skippedPackages++;
                    }
                }
                catch (Exception e)
                {
                    logger.Info("RPM Package skipped due to error:", e);
                    skippedPackages++;
                }
            }

            // For example, 10 blobs where 2 parse to null and 1 throws are logged as 7 processed
            // and 3 skipped.
            logger.Info($"Successfully proccessed {succeededPackages} RPM Pacakges. Skipped: {skippedPackages}");

            return FormatRpmPackages(rpmPackages);
        }
        catch (RpmParserException e)
        {
            logger.Info("Failed to extract packages for RPM Berkeley DB", e);
            return [];
        }
        catch (Exception e)
        {
            logger.Error("Failed to extract packages for RPM", e);
            return [];
        }
    }

    private static List<SystemPackageDto> FormatRpmPackages(IEnumerable<PackageInfo> packages)
    {
        return packages.Select(i => new SystemPackageDto(i.Name, FormatRpmPackageVersion(i), "rpm")).ToList();
    }

    /// <summary>
    /// A null or zero epoch is left out: version "1.2.3" and release "4" give "1.2.3-4", while
    /// epoch 2 gives "2:1.2.3-4".
    /// </summary>
    private static string FormatRpmPackageVersion(PackageInfo packageInfo)
    {
        return packageInfo.Epoch == null || packageInfo.Epoch.Value == 0
            ? $"{packageInfo.Version}-{packageInfo.Release}"
            : $"{packageInfo.Epoch}:{packageInfo.Version}-{packageInfo.Release}";
    }
}
