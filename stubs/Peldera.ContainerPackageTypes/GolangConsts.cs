// Stand-in for the maker's Peldera.ContainerPackageTypes library: Go package constants and package manager types.
namespace Peldera.ContainerPackageTypes;

public static class GolangConsts
{
    public const string StdLibPkgName = "stdlib";
    public const string StdlibGoVersionName = "go";
}

public enum PackageManagerType
{
    Go
}
