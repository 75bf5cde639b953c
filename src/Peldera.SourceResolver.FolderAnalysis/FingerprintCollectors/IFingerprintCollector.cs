using Peldera.SourceResolver.Infrastructure.ScanMetadata.Fingerprints;

namespace Peldera.SourceResolver.FolderAnalysis.FingerprintCollectors;

/// <summary>
/// Contract for a single-file-type fingerprint collector. <see cref="IFingerprintService"/>
/// runs the registered collectors against the files under a project.
/// </summary>
public interface IFingerprintCollector
{
    /// <summary>
    /// The <see cref="FingerprintType"/> this collector emits.
    /// </summary>
    FingerprintType FingerprintType { get; }

    /// <summary>
    /// Extracts the collector's fingerprint from <paramref name="filePath"/>.
    /// </summary>
    /// <returns>The fingerprint, or <c>null</c> when nothing was collected.</returns>
    Task<Fingerprint?> CollectFileFingerprintAsync(string filePath);

    /// <summary>
    /// Decides whether this collector should claim <paramref name="filePath"/>.
    /// </summary>
    bool ShouldCollectFingerprints(string filePath);
}
