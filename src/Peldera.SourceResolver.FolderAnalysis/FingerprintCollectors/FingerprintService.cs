/*
 * Produces a file's fingerprints by running every registered collector whose pattern matches the
 * path, one after another. A file can therefore get one fingerprint per matching collector.
 * Separately, it reports whether a path matches the configured fingerprint extensions.
 */
using System.Runtime.CompilerServices;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata.Fingerprints;

namespace Peldera.SourceResolver.FolderAnalysis.FingerprintCollectors;

/// <summary>
/// FingerprintService.
/// </summary>
public sealed class FingerprintService : IFingerprintService
{
    private readonly ScanFilePattern _fingerprintExtensions;

    private readonly IReadOnlyCollection<IFingerprintCollector> _fingerprintCollectors;

    private readonly IExtendedLogger _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="FingerprintService"/> class.
    /// </summary>
    /// <param name="fingerprintCollectors">fingerprint collector.</param>
    /// <param name="logger">ILogger instance.</param>
    /// <param name="sourceResolverConfiguration">SourceResolverConfiguration.</param>
    public FingerprintService(
        IReadOnlyCollection<IFingerprintCollector> fingerprintCollectors,
        IExtendedLogger logger,
        ISourceResolverConfiguration sourceResolverConfiguration)
    {
        _fingerprintCollectors = fingerprintCollectors;
        _logger = logger;
        // The extension patterns are read from configuration once, at construction, and later
        // configuration changes are not seen.
        _fingerprintExtensions = sourceResolverConfiguration.GetFingerprintExtensions();
    }

    /// <inheritdoc />
    public async Task<IReadOnlyCollection<Fingerprint>> CollectFingerprintsAsync(string fullPath)
    {
        Ensure.NotNullOrWhitespace(nameof(fullPath), fullPath);
        Ensure.FileExists(fullPath);

        _logger.Debug($"Collecting fingerprints for \"{fullPath}\"", new { FullPath = fullPath});
        var fingerprints = new List<Fingerprint>();
        // Collectors run one after another in collection order, so the result list follows that
        // order.
        foreach (var fingerprintCollector in _fingerprintCollectors)
        {
            if (fingerprintCollector.ShouldCollectFingerprints(fullPath))
            {
                _logger.Debug($"Collecting fingerprints of type {fingerprintCollector.FingerprintType}", new { FullPath = fullPath, CollectorType = fingerprintCollector.FingerprintType });
                var fingerprint = await fingerprintCollector.CollectFileFingerprintAsync(fullPath);
                // A null result means the collector logged a failure. That fingerprint is left
                // out, and the remaining collectors still run.
                if (fingerprint is not null)
                {
                    fingerprints.Add(fingerprint);
                }
            }
        }

        return fingerprints;
    }

    /// <inheritdoc />
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsFingerprint(string fullPath)
    {
        // This test uses the configured extensions, not the collectors' patterns, so it can be
        // true for a file that has no fingerprints, or false for one that has some.
        return _fingerprintExtensions.IsMatchingAnyPattern(fullPath);
    }
}
