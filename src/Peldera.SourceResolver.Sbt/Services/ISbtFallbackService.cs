/*
 * Contract for creating fallback files from sbt command output and for removing fallback files
 * from a given set of folders.
 */
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.Sbt.Models;

namespace Peldera.SourceResolver.Sbt.Services;

public interface ISbtFallbackService
{
    Task<IEnumerable<string>> GenerateFallbackFiles(string commandOutput);
    void RemoveFallbackFiles(IEnumerable<string> folders);
}
