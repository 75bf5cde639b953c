/*
 * Works out an archive's format by reading up to the first four bytes of the file and letting each
 * subclass judge them. Unpacking is left to the subclasses.
 */
using System.IO.Abstractions;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.FolderAnalysis.FileExtract.Extractors;

public abstract class BaseFileExtractor(IFileSystem fileSystem) : IFileExtractor
{
    public async Task<bool> CanExtract(string archivePath)
    {
        var buffer = new byte[4];
        await using var stream = fileSystem.File.OpenRead(archivePath);
        // A file shorter than four bytes returns a smaller count, so the real count goes to
        // ValidateMagicBytes and not the buffer length.
        var read = await stream.ReadAsync(buffer);
        return ValidateMagicBytes(read, buffer);
    }

    public abstract Task Extract(string archivePath,
        string extractedFolderPath,
        ExtractionBudget extractionBudget,
        string? filter = null);

    protected abstract bool ValidateMagicBytes(int read, byte[] buffer);
}
