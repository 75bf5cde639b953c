/*
 * Unpacks a gzip-compressed tar archive into a target folder, one entry at a time, after
 * CanExtract has recognized the gzip header. Each entry name loses its leading slashes and any
 * drive prefix. It is then resolved against the root, and the entry is rejected if it would land
 * outside the root. File data is copied through one pooled buffer, and every chunk is charged to
 * the shared ExtractionBudget. The budget also checks the running ratio of bytes written to
 * compressed bytes read, and any exception it throws stops the whole extraction.
 */
using System.Buffers;
using System.IO.Abstractions;
using System.Text;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.FolderAnalysis.FileExtract.Extractors;

public sealed class GzFileExtractor(IFileSystem fileSystem) : BaseFileExtractor(fileSystem)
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
        var file = _fileSystem.File.OpenRead(archivePath);
        using var gzip = new GZipInputStream(file);
        using var tar = new TarInputStream(gzip, Encoding.UTF8);

        var root = _fileSystem.Path.GetFullPath(extractedFolderPath);
        // The trailing separator keeps a sibling folder such as /out2 from passing a prefix check
        // meant for /out.
        var rootWithSep = root.EndsWith(_fileSystem.Path.DirectorySeparatorChar)
            ? root
            : root + _fileSystem.Path.DirectorySeparatorChar;

        var buffer = ArrayPool<byte>.Shared.Rent(65_536);
        long totalUncompressedSize = 0;
        try
        {
            while (tar.GetNextEntry() is { } entry)
            {
                var cleanedName = entry.Name.TrimStart('/', '\\');
                // A leading drive prefix is removed so that "C:/x/y" becomes "x/y". Left rooted,
                // Path.Combine would return the entry path itself instead of placing it under the
                // root.
                cleanedName = WindowsDrivePattern.Replace(cleanedName, string.Empty);

                var dest = _fileSystem.Path.GetFullPath(_fileSystem.Path.Combine(root, cleanedName));
                if (!dest.StartsWith(rootWithSep))
                    throw new InvalidOperationException($"Entry path escapes extraction root: {entry.Name}");

                if (entry.IsDirectory)
                {
                    _fileSystem.Directory.CreateDirectory(dest);
                    continue;
                }

                // The size declared in the tar header is checked against the budget before any
                // bytes are written, while Consume below counts the bytes actually read.
                extractionBudget.EnsureCanConsume(entry.Size);

                _fileSystem.Directory.CreateDirectory(_fileSystem.Path.GetDirectoryName(dest)!);
                extractionBudget.CountExtractedFile();
                using var output = _fileSystem.File.Create(dest);
                int bytesRead;
                // TarInputStream.Read returns 0 at the end of the current entry, not of the
                // archive, so this loop copies only this entry's data.
                while ((bytesRead = tar.Read(buffer, 0, buffer.Length)) > 0)
                {
                    extractionBudget.Consume(bytesRead);
                    output.Write(buffer, 0, bytesRead);

                    totalUncompressedSize += bytesRead;
                    // file.Position is the number of compressed bytes read from the .gz file so
                    // far, so the ratio is cumulative: for example, 10 MB written after reading 10
                    // KB gives 1000:1.
                    extractionBudget.EnsureRatioWithinLimit(totalUncompressedSize, file.Position);
                }
            }
        }
        finally
        {
            // Passing true clears the array before it goes back to the pool, so extracted content
            // is not handed to the next renter.
            ArrayPool<byte>.Shared.Return(buffer, true);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// 0x1F 0x8B is the gzip header, so only two of the four bytes need to have been read.
    /// </summary>
    protected override bool ValidateMagicBytes(int read, byte[] buffer) => read >= 2
                                                                           && buffer[0] == 0x1F
                                                                           && buffer[1] == 0x8B;
}
