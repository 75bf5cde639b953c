// Stand-in for the source-resolver host (Peldera.SourceResolver.Infrastructure): the extraction budget, which enforces its
// limits on bytes, file count and compression ratio, from the configuration.
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.Infrastructure;

public sealed class ExtractionBudget
{
    private readonly ISourceResolverConfiguration _configuration;
    private long _consumedBytes;
    private int _extractedFiles;

    public ExtractionBudget(ISourceResolverConfiguration configuration)
    {
        _configuration = configuration;
    }

    public void EnsureCanConsume(long bytes)
    {
        if (_consumedBytes + bytes > _configuration.MaxExtractedBytes)
            throw new InvalidOperationException($"Extraction budget exceeded: more than {_configuration.MaxExtractedBytes} bytes");
    }

    public void Consume(long bytes)
    {
        EnsureCanConsume(bytes);
        _consumedBytes += bytes;
    }

    public void CountExtractedFile()
    {
        if (++_extractedFiles > _configuration.MaxExtractedFiles)
            throw new InvalidOperationException($"Extraction budget exceeded: more than {_configuration.MaxExtractedFiles} files");
    }

    public void EnsureRatioWithinLimit(long uncompressedBytes, long compressedBytes)
    {
        if (compressedBytes > 0 && (double)uncompressedBytes / compressedBytes > _configuration.MaxCompressionRatio)
            throw new InvalidOperationException($"Extraction budget exceeded: compression ratio above {_configuration.MaxCompressionRatio}");
    }
}
