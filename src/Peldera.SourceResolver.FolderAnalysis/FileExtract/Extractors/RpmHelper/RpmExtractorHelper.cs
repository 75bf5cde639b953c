using System.Text.RegularExpressions;
using Community.Archives.Rpm;

namespace Peldera.SourceResolver.FolderAnalysis.FileExtract.Extractors.RpmHelper;

/// <summary>
/// Reads the files of an rpm archive, keeping those whose names match any of the given patterns.
/// </summary>
public static class RpmExtractorHelper
{
    public static async IAsyncEnumerable<ArchiveEntry> GetFileEntriesAsync(Stream rpmStream, string[] patterns)
    {
        var matchers = patterns.Select(pattern => new Regex(pattern, RegexOptions.Compiled)).ToList();
        await foreach (var entry in new RpmArchiveReader(rpmStream).GetEntriesAsync())
        {
            if (matchers.Any(matcher => matcher.IsMatch(entry.Name)))
            {
                yield return entry;
            }
        }
    }
}
