/*
 * Shared base for fingerprint collectors. It decides from a glob pattern whether a file applies,
 * opens the file, and hands the stream to the subclass's hash routine. Read failures are logged
 * and turned into a null result rather than thrown.
 */
using System.IO.Abstractions;
using System.Text.RegularExpressions;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata.Fingerprints;

namespace Peldera.SourceResolver.FolderAnalysis.FingerprintCollectors;

/// <summary>
/// FingerprintCollectorBase.
/// </summary>
public abstract class FingerprintCollectorBase : IFingerprintCollector
{
    /// <summary>
    /// Matches the message of an IOException raised when another process holds the file, so that
    /// case gets its own log line.
    /// </summary>
    private const string FileLockedExceptionPattern = "The process cannot access the file '.*' because it is being used by another process";

    private static readonly Regex FileLockedExceptionRegex = new Regex(FileLockedExceptionPattern, RegexOptions.Compiled);

    private readonly ScanFilePattern _collectionPattern;

    private readonly IFileSystem _fileSystem;

    private readonly IExtendedLogger _logger;

    /// <inheritdoc/>
    public FingerprintType FingerprintType { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="FingerprintCollectorBase"/> class.
    /// </summary>
    /// <param name="collectionPattern">glob collection pattern.</param>
    /// <param name="fingerprintType">type of this fingerprint.</param>
    /// <param name="fileSystem">instance of the file system.</param>
    /// <param name="logger">ILogger instance.</param>
    protected FingerprintCollectorBase(ScanFilePattern collectionPattern, FingerprintType fingerprintType, IFileSystem fileSystem, IExtendedLogger logger)
    {
        FingerprintType = fingerprintType;
        _fileSystem = fileSystem;
        _collectionPattern = collectionPattern;
        _logger = logger;
    }

    /// <inheritdoc/>
    public async Task<Fingerprint?> CollectFileFingerprintAsync(string filePath)
    {
        // These checks run before the try, so whatever they raise reaches the caller instead of
        // the catch blocks below.
        Ensure.NotNullOrWhitespace(nameof(filePath), filePath);
        Ensure.FileExists(filePath);

        try
        {
            // The stream is disposed asynchronously after the subclass finishes with it, and the
            // subclass must not keep it.
            await using var fileStream = _fileSystem.File.OpenRead(filePath);
            return CollectFingerprintForFileStream(fileStream);
        }
        catch (IOException ex) when (FileLockedExceptionRegex.IsMatch(ex.Message))
        {
            _logger.Warning($"File locked {filePath}", ex);
        }
        catch (Exception ex)
        {
            // Any other failure, including one thrown by the subclass, is logged and ends with a
            // null result.
            _logger.Warning($"Error processing file {filePath}", ex);
        }

        return null;
    }

    /// <summary>
    /// Method to collect fingerprint for each global pattern.
    /// </summary>
    /// <param name="fileStream">stream of a file.</param>
    /// <returns>file sha1.</returns>
    protected abstract Fingerprint? CollectFingerprintForFileStream(Stream fileStream);

    /// <inheritdoc/>
    public bool ShouldCollectFingerprints(string filePath)
    {
        // Only the path is matched against the pattern. The file itself is not opened.
        Ensure.NotNullOrWhitespace(nameof(filePath), filePath);

        return _collectionPattern.IsMatchingAnyPattern(filePath);
    }
}
