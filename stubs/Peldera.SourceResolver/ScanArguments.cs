// Stand-in for the source-resolver host (Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration): the scan's
// arguments, as given to the host.
namespace Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

public interface IScanArguments
{
    int? ExtractDepth { get; }
    ICollection<string>? ExtractArchives { get; }
    ICollection<string>? IncludeArchiveFiles { get; }
    bool? IncludeExtensionlessArchives { get; }
    bool ShouldResolvePartialResults { get; }
    ProjectSettings ProjectSettings { get; }
}

public sealed class ProjectSettings
{
    public LanguageVersions LanguageVersions { get; init; } = new();
}

public sealed class LanguageVersions
{
    public string? PythonLanguageVersion { get; init; }
}

public sealed class ScanArguments : IScanArguments
{
    public int? ExtractDepth { get; init; }
    public ICollection<string>? ExtractArchives { get; init; }
    public ICollection<string>? IncludeArchiveFiles { get; init; }
    public bool? IncludeExtensionlessArchives { get; init; }
    public bool ShouldResolvePartialResults { get; init; }
    public ProjectSettings ProjectSettings { get; init; } = new();
}

public interface IScanArgumentsProvider
{
    IScanArguments GetScanArguments();
}

public sealed class ScanArgumentsProvider(IScanArguments scanArguments) : IScanArgumentsProvider
{
    public IScanArguments GetScanArguments() => scanArguments;
}
