/*
 * Fingerprints JavaScript files by reading the whole stream into memory and passing the bytes to
 * CalculateCommentlessAndSpacelessFileHash with the JavaScript file type. A single static buffer
 * stream is shared by all instances to avoid allocating a new one for each file.
 */
using System.IO.Abstractions;
using CxSca.FileHashing.FileHashesCalculator;
using CxSca.FileHashing.FileHashesCalculator.FileCleaners;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata.Fingerprints;

namespace Peldera.SourceResolver.FolderAnalysis.FingerprintCollectors;

/// <summary>
/// JavascriptSha1Collector.
/// </summary>
public sealed class JavascriptSha1Collector : FingerprintCollectorBase
{
    private static readonly ScanFilePattern FilePattern = new("*.js");

    private readonly IFileHashesCalculator _fileHashesCalculator;

    /// <summary>
    /// Holds an idle buffer between calls. It is null while a call has taken it, or before the
    /// first use.
    /// </summary>
    private static MemoryStream? _reusedStream;

    /// <summary>
    /// Initializes a new instance of the <see cref="JavascriptSha1Collector"/> class.
    /// </summary>
    /// <param name="fileSystem">instance of a file system.</param>
    /// <param name="fileHashesCalculator">fileHashesCalculator.</param>
    /// <param name="logger">ILogger instance.</param>
    public JavascriptSha1Collector(
        IFileSystem fileSystem, IFileHashesCalculator fileHashesCalculator, IExtendedLogger logger)
        : base(FilePattern, FingerprintType.JavascriptSha1, fileSystem, logger)
    {
        _fileHashesCalculator = fileHashesCalculator;
    }

    /// <inheritdoc />
    protected override Fingerprint CollectFingerprintForFileStream(Stream fileStream)
    {
        return new Fingerprint
        {
            Value = _fileHashesCalculator.CalculateCommentlessAndSpacelessFileHash(GetFileBytes(fileStream), FileType.JavaScript),
            Type = FingerprintType
        };
    }

    /// <summary>
    /// Exchange hands the buffer to one caller and leaves null behind, so a concurrent caller sees
    /// null and allocates its own stream.
    /// </summary>
    private static byte[] GetFileBytes(Stream fileStream)
    {
        // Attempt to reuse the existing stream if available
        var stream = Interlocked.Exchange(ref _reusedStream, null);
        if (stream is not null)
        {
            // Clearing the length drops the previous file's bytes but keeps the capacity already
            // grown.
            stream.SetLength(0);
        }
        else
        {
            stream = new MemoryStream(1024); // initial capacity
        }

        fileStream.CopyTo(stream);
        // ToArray copies the bytes, so the returned buffer stays valid after the stream is reused
        // for the next file.
        var buffer = stream.ToArray();
        // The stream is put back for the next caller. If two calls finish together, the last one
        // stored is kept.
        _reusedStream = stream;
        return buffer;
    }
}
