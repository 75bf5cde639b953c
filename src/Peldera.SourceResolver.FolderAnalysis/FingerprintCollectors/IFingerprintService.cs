using Peldera.SourceResolver.Infrastructure.ScanMetadata.Fingerprints;

namespace Peldera.SourceResolver.FolderAnalysis.FingerprintCollectors;

/// <summary>
/// Service that runs the registered <see cref="IFingerprintCollector"/> instances against a project's files.
/// </summary>
public interface IFingerprintService
{
    /// <summary>
    /// Collects fingerprints from a file or directory.
    /// </summary>
    /// <param name="fullPath">File or directory path to examine.</param>
    /// <returns>
    /// Collected fingerprints.
    /// </returns>
    Task<IReadOnlyCollection<Fingerprint>> CollectFingerprintsAsync(string fullPath);

    /// <summary>
    /// Reports whether <paramref name="fullPath"/> is a fingerprint.
    /// </summary>
    /// <param name="fullPath">Dependency value or path to test.</param>
    bool IsFingerprint(string fullPath);
}
