// Stand-in for the maker's Peldera.ContainerPackageTypes library: maps a Go standard-library artifact to the Go package.
using System.Text.RegularExpressions;

namespace Peldera.ContainerPackageTypes.PackageMappers;

public static class GolangPackageMapper
{
    private const string GoPackageName = "go";

    // "stdlib" at "go1.21.5" is the Go package at "1.21.5"; the distribution does not change it.
    public static (string name, string version) GetMappedGolangInfo(string name, string version, string? distroId)
    {
        var plainVersion = Regex.Replace(version.Trim(), "^" + GolangConsts.StdlibGoVersionName, string.Empty, RegexOptions.IgnoreCase);
        return (GoPackageName, plainVersion);
    }
}
