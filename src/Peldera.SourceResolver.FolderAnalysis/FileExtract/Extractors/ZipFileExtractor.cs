/*
 * Unpacks a ZIP archive into a target folder after CanExtract has seen the "PK" signature. ZipFile
 * enumerates the entries. Each entry name is cleaned, resolved under the root and rejected if it
 * would leave the root, and directory entries only create folders. File entries are inflated
 * through one pooled buffer, with every chunk charged to the ExtractionBudget. The ratio check
 * compares the total bytes written with the sum of the declared compressed sizes of the entries
 * opened so far.
 */
using System.Buffers;
using System.IO.Abstractions;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Zip;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.FolderAnalysis.FileExtract.Extractors;

public sealed class ZipFileExtractor(IFileSystem fileSystem) : BaseFileExtractor(fileSystem)
{
    private readonly IFileSystem _fileSystem = fileSystem;

    // Windows pattern for a path
    private static readonly Regex WindowsDrivePattern =
        new(@"^\w:/", RegexOptions.Compiled | RegexOptions.IgnoreCase);

    public override Task Extract(string archivePath,
        string extractedFolderPath,
        ExtractionBudget extractionBudget,
        string? filter = null)
    {
        using var file = _fileSystem.File.OpenRead(archivePath);
        // With IsStreamOwner set, disposing ZipFile also closes the file stream, and the outer
        // using then disposes a closed stream, which streams allow.
        using var zip = new ZipFile(file)
        {
            IsStreamOwner = true
        };

        var root = _fileSystem.Path.GetFullPath(extractedFolderPath);
        var rootWithSep = root.EndsWith(_fileSystem.Path.DirectorySeparatorChar)
            ? root
            : root + _fileSystem.Path.DirectorySeparatorChar;

        var buffer = ArrayPool<byte>.Shared.Rent(65_536);
        try
        {
            long totalUncompressedSize = 0;
            long totalCompressedSize = 0;

            foreach (ZipEntry entry in zip)
            {
                // zip-slip guard
                var cleanedName = entry.Name.TrimStart('/', '\\');
                // Removing a "C:/" prefix stops Path.Combine from treating the entry as a rooted
                // path that replaces the root.
                cleanedName = WindowsDrivePattern.Replace(cleanedName, string.Empty);
                var destPath = _fileSystem.Path.GetFullPath(_fileSystem.Path.Combine(root, cleanedName));
                // Unlike the tar and RPM extractors, this prefix test ignores case, so a root that
                // differs only in letter case still matches.
                if (!destPath.StartsWith(rootWithSep, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidOperationException($"Entry path escapes extraction root: {entry.Name}");

                if (entry.IsDirectory)
                {
                    _fileSystem.Directory.CreateDirectory(destPath);
                    continue;
                }

                _fileSystem.Directory.CreateDirectory(_fileSystem.Path.GetDirectoryName(destPath));
                extractionBudget.CountExtractedFile();
                // The compressed size is added before inflating, so the first chunk is measured
                // against this entry's own bytes: for example, 1 KB compressed yielding 64 KB on
                // the first read gives 64:1.
                totalCompressedSize += entry.CompressedSize;
                using var input = zip.GetInputStream(entry);
                using var output = _fileSystem.File.Create(destPath);
                int bytesRead;
                while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    extractionBudget.Consume(bytesRead);
                    output.Write(buffer, 0, bytesRead);

                    totalUncompressedSize += bytesRead;
                    // Both totals span all entries, so one highly compressed file can be offset by
                    // earlier, less compressed ones.
                    extractionBudget.EnsureRatioWithinLimit(totalUncompressedSize, totalCompressedSize);
                }
            }
        }
        finally
        {
            // Passing true wipes the rented array before it returns to the shared pool.
            ArrayPool<byte>.Shared.Return(buffer, true);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Only the two "PK" bytes are compared, so any file that starts with them is accepted as a
    /// ZIP.
    /// </summary>
    protected override bool ValidateMagicBytes(int read, byte[] buffer) => read >= 2
                                                                           && buffer[0] == 0x50
                                                                           && buffer[1] == 0x4B;
}
