using System.IO.Abstractions;
using CxSca.FileHashing.Extensions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata.Fingerprints;

namespace Peldera.SourceResolver.FolderAnalysis.FingerprintCollectors;

/// <summary>
/// Sha1Collector.
/// </summary>
public sealed class Sha1Collector : FingerprintCollectorBase
{
    private static readonly ScanFilePattern FilePattern = new("*");

    /// <summary>
    /// Initializes a new instance of the <see cref="Sha1Collector"/> class.
    /// </summary>
    /// <param name="fileSystem">instance of a file system.</param>
    /// <param name="logger">ILogger instance.</param>
    public Sha1Collector(IFileSystem fileSystem, IExtendedLogger logger)
        : base(FilePattern, FingerprintType.Sha1, fileSystem, logger)
    {
    }

    /// <inheritdoc />
    protected override Fingerprint CollectFingerprintForFileStream(Stream fileStream)
    {
        return new Fingerprint
        {
            Value = fileStream.CalculateSha1(),
            Type = FingerprintType
        };
    }
}
