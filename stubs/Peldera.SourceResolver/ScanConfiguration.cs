// Stand-in for the source-resolver host (Peldera.SourceResolver.Infrastructure.ScanConfiguration): the host's settings,
// file patterns and folder-analysis parameters.
using System.Text.RegularExpressions;
using Peldera.Infra;

namespace Peldera.SourceResolver.Infrastructure.ScanConfiguration;

public interface ISourceResolverConfiguration
{
    int ExtractDepth { get; }
    string ExtractArchives { get; }
    long MaxExtractedBytes { get; }
    int MaxExtractedFiles { get; }
    double MaxCompressionRatio { get; }
    ScanFilePattern GetFingerprintExtensions();
}

public sealed class SourceResolverConfiguration : ISourceResolverConfiguration
{
    public int ExtractDepth { get; init; } = 3;
    public string ExtractArchives { get; init; } = "zip,tar.gz,tgz,rpm,jar,war,nupkg,whl";
    public string FingerprintExtensions { get; init; } = "*.js,*.jar,*.dll";
    public long MaxExtractedBytes { get; init; } = 1L << 30;
    public int MaxExtractedFiles { get; init; } = 100_000;
    public double MaxCompressionRatio { get; init; } = 200;

    public ScanFilePattern GetFingerprintExtensions() => new(FingerprintExtensions);
}

// Glob patterns ('*' and '?'), matched against the whole path or the file name, ignoring case.
public sealed class ScanFilePattern
{
    private const string PatternSeparator = ",";
    public List<Regex> Patterns { get; }

    public ScanFilePattern() : this(Array.Empty<string>())
    {
    }

    public ScanFilePattern(string filePatterns) : this(filePatterns.Split(PatternSeparator, StringSplitOptions.RemoveEmptyEntries))
    {
    }

    public ScanFilePattern(IEnumerable<string> filePatterns)
    {
        Patterns = filePatterns.Where(pattern => !pattern.IsNullOrWhitespace()).Select(ConvertFilePatternToRegex).ToList();
    }

    public bool IsMatchingAnyPattern(string fullFilePath)
    {
        Ensure.NotNullOrWhitespace(nameof(fullFilePath), fullFilePath);
        return Patterns.Any(r => r.IsMatch(fullFilePath) || r.IsMatch(Path.GetFileName(fullFilePath)));
    }

    private static Regex ConvertFilePatternToRegex(string filePattern)
    {
        var asRegex = "^" + Regex.Escape(filePattern.Trim()).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
        return new Regex(asRegex, RegexOptions.Singleline | RegexOptions.IgnoreCase);
    }
}

public sealed class FolderAnalyzerParameters
{
    public ScanFilePattern UserExcludePattern { get; init; } = new();
    public ScanFilePattern ExcludePattern { get; init; } = new();
    public ScanFilePattern IncludePattern { get; init; } = new();
}
