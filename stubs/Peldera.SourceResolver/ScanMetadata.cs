// Stand-in for the source-resolver host (Peldera.SourceResolver.Infrastructure.ScanMetadata): file metadata and fingerprints.
using Peldera.SourceResolver.Infrastructure.ScanMetadata.Fingerprints;

namespace Peldera.SourceResolver.Infrastructure.ScanMetadata
{
    public sealed class FileMetadata(string relativePath, long size, IReadOnlyCollection<Fingerprint> fingerprints, bool isFingerprint)
    {
        public string RelativePath { get; } = relativePath;
        public long Size { get; } = size;
        public IReadOnlyCollection<Fingerprint> Fingerprints { get; } = fingerprints;
        public bool IsFingerprint { get; } = isFingerprint;
    }
}

namespace Peldera.SourceResolver.Infrastructure.ScanMetadata.Fingerprints
{
    public enum FingerprintType
    {
        Sha1,
        JavascriptSha1
    }

    public sealed class Fingerprint
    {
        public string Value { get; set; }
        public FingerprintType Type { get; set; }
    }
}
