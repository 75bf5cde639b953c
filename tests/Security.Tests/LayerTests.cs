/*
 * Checks how a container layer tar yields its distribution and OS packages. DistributionExtractor
 * builds the os-release and lsb-release parsers, and PackageExtractor builds the apk, dpkg and rpm
 * resolvers, all around the shared file system and logger. Both are public so other tests can
 * reuse them. Layers are written as tars in a TestFolder, with Link entries for symlinks, and RPM
 * databases come from binary files in Data/rpm.
 */
using ImageResolver.BusinessLogic.DistributionExtractor;
using ImageResolver.BusinessLogic.DistributionExtractor.Strategies;
using ImageResolver.BusinessLogic.PackageExtractor;
using ImageResolver.BusinessLogic.PackageExtractor.Strategies;
using ImageResolver.BusinessLogic.PackageExtractor.Strategies.Rpm;
using ImageResolver.BusinessLogic.PackageExtractor.Strategies.Rpm.Berkeley;
using ImageResolver.BusinessLogic.PackageExtractor.Strategies.Rpm.RpmPackage;
using ImageResolver.BusinessLogic.PackageExtractor.Strategies.Rpm.SqLite;
using Peldera.Logging.Abstractions.Interfaces;
using LocalFileSystem = ImageResolver.BusinessLogic.FileSystem.FileSystem.FileSystem;

namespace Security.Tests;

public class LayerTests
{
    private static readonly IExtendedLogger Logger = new ConsoleLogger();
    private static readonly LocalFileSystem FileSystem = new();
    private static byte[] RpmData(string name) => File.ReadAllBytes(Path.Combine("Data", "rpm", name));

    public static FileSystemDistributionExtractor DistributionExtractor() =>
        new([new OsReleaseParser(FileSystem, Logger), new LsbReleaseParser(FileSystem, Logger)], Logger);

    public static FileSystemPackageExtractor PackageExtractor() =>
        new([new AlpineResolver(FileSystem, Logger), new DpkgResolver(FileSystem, Logger),
            new RpmDatabaseParser(Logger, new BerkeleyDatabaseParser(), FileSystem, new SqLiteDatabaseParser(Logger))], Logger);

    [Fact]
    public void TheDistributionOfALayerIsReadFromOsReleaseOrLsbRelease()
    {
        using var folder = new TestFolder();
        // etc/os-release is a relative symlink to usr/lib/os-release, so the parser must follow
        // links inside the tar to give debian:12.
        var debian = folder.WriteTar("debian.tar", ("./etc/os-release", new Link("../usr/lib/os-release")),
            ("./usr/lib/os-release", "PRETTY_NAME=\"Debian GNU/Linux 12\"\nVERSION_ID=\"12\"\nID=debian\n"));
        // Without os-release, DISTRIB_ID is lower-cased and joined with DISTRIB_RELEASE:
        // ubuntu:22.04.
        var ubuntu = folder.WriteTar("ubuntu.tar", ("etc/lsb-release", "DISTRIB_ID=Ubuntu\nDISTRIB_RELEASE=22.04\n"));
        var none = folder.WriteTar("none.tar", ("usr/bin/app", "binary"));
        // An os-release without ID or VERSION_ID, a layer with no release file and an empty path
        // all give an empty string.
        var invalid = folder.WriteTar("invalid.tar", ("etc/os-release", "NAME=broken\n"));
        var extractor = DistributionExtractor();

        Assert.Equal("debian:12", extractor.GetDistribution(debian));
        Assert.Equal("ubuntu:22.04", extractor.GetDistribution(ubuntu));
        Assert.Equal("", extractor.GetDistribution(none));
        Assert.Equal("", extractor.GetDistribution(invalid));
        Assert.Equal("", extractor.GetDistribution(""));
    }

    [Fact]
    public void TheOsPackagesOfALayerAreListed()
    {
        using var folder = new TestFolder();
        // One layer holds all three formats; var/lib/rpm is a symlink to usr/lib/sysimage/rpm,
        // where the SQLite database lies.
        var layer = folder.WriteTar("layer.tar",
            ("lib/apk/db/installed", "C:Q1\nP:musl\nV:1.2.4-r2\n\nP:busybox\nV:1.36.1-r5\n"),
            ("var/lib/dpkg/status", "Package: bash\nStatus: install ok installed\nVersion: 5.2.15-2\n\n" +
                "Package: old-tools\nStatus: deinstall ok config-files\nVersion: 1.0-1\nConfig-Version: 1.0-1\n\nPackage: gone\nStatus: purge ok not-installed\n\nPackage: zlib1g\nVersion: 1:1.2.13\n"),
            ("var/lib/rpm", new Link("../../usr/lib/sysimage/rpm")),
            ("usr/lib/sysimage/rpm/rpmdb.sqlite", RpmData("rpmdb.sqlite")));

        var packages = PackageExtractor().GetPackages(layer).Select(p => p.ToString()).Order();

        // The dpkg results show old-tools with only config files is kept, purged gone has an empty
        // version, and zlib1g without a Status line keeps its epoch 1:; the rpm epoch shows as 2:
        // for tiny-tools.
        Assert.Equal(new[] { "bash@5.2.15-2 [deb]", "busybox@1.36.1-r5 [apk]", "gone@ [deb]", "hello@1.0-3 [rpm]", "musl@1.2.4-r2 [apk]", "old-tools@1.0-1 [deb]", "tiny-tools@2:2.5-1 [rpm]", "zlib1g@1:1.2.13 [deb]" }, packages);
    }

    [Fact]
    public void RpmPackagesComeFromSqliteBeforeBerkeleyDb()
    {
        using var folder = new TestFolder();
        // a.tar holds a valid SQLite database next to a bogus Packages file; two packages back
        // means SQLite was read first.
        var sqliteFirst = folder.WriteTar("a.tar", ("var/lib/rpm/rpmdb.sqlite", RpmData("rpmdb.sqlite")), ("var/lib/rpm/Packages", "not a database"));
        var berkeley = folder.WriteTar("b.tar", ("var/lib/rpm/Packages", RpmData("Packages")));
        var broken = folder.WriteTar("c.tar", ("var/lib/rpm/Packages", "not a database"));
        var parser = new RpmDatabaseParser(Logger, new BerkeleyDatabaseParser(), FileSystem, new SqLiteDatabaseParser(Logger));

        Assert.Equal(2, parser.ResolvePackages(sqliteFirst).Count);
        Assert.Equal(new[] { "hello@1.0-3 [rpm]", "tiny-tools@2:2.5-1 [rpm]" }, parser.ResolvePackages(berkeley).Select(p => p.ToString()).Order());
        // An unreadable Berkeley file gives an empty list, not an exception.
        Assert.Empty(parser.ResolvePackages(broken));
    }

    [Fact]
    public void RpmHeaderBlobsThatAreNoPackageOrMalformedAreTold()
    {
        // The first hash-database value is one package header blob.
        var header = new BerkeleyDatabaseParser().GetHashDbValues(RpmData("Packages"))[0];

        Assert.NotNull(RpmPackageParser.GetPackageInfo(header));
        // A four-byte blob gives null, while half of a real header throws RpmParserException.
        Assert.Null(RpmPackageParser.GetPackageInfo([0, 0, 0, 3]));
        Assert.Throws<RpmParserException>(() => RpmPackageParser.GetPackageInfo(header[..(header.Length / 2)]));
    }
}
