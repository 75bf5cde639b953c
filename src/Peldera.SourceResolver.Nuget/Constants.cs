using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.Nuget;

public static class Constants
{
    public static readonly ScanFilePattern ManifestFilePattern = new("*.csproj,*.fsproj,*.vbproj");
    public static readonly ScanFilePattern LegacyManifestFilePattern = new("packages.config");
    public static readonly ScanFilePattern DirectoryPropsFilePattern = new("directory.build.props,directory.packages.props");
    public static readonly ScanFilePattern PackageLockFilePattern = new("packages.lock.json");
}
