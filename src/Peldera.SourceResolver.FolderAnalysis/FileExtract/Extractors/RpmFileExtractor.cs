/*
 * Writes the file payload of an RPM package into a target folder after CanExtract has matched the
 * four-byte RPM lead. Entries arrive from RpmExtractorHelper as an async stream. Each name loses
 * its leading slashes and any drive prefix, and it must resolve to a path inside the root. Content
 * is copied through a pooled buffer, and each chunk is charged to the ExtractionBudget. The ratio
 * is measured between the bytes written and the package bytes read so far.
 */
using System.Buffers;
using System.IO;
using System.IO.Abstractions;
using System.Text.RegularExpressions;
using Community.Archives.Rpm;
using Peldera.SourceResolver.FolderAnalysis.FileExtract.Extractors.RpmHelper;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.FolderAnalysis.FileExtract.Extractors;

public sealed class RpmFileExtractor(IFileSystem fileSystem) : BaseFileExtractor(fileSystem)
{
    // Windows pattern for a path
    private static readonly Regex WindowsDrivePattern =
        new(@"^\w:/", RegexOptions.Compiled | RegexOptions.IgnoreCase);

    public override async Task Extract(string archivePath,
        string extractedFolderPath,
        ExtractionBudget extractionBudget,
        string? filter = null)
    {
        await using var rpmFileStream = fileSystem.File.OpenRead(archivePath);

        var root = fileSystem.Path.GetFullPath(extractedFolderPath);
        // Adding the separator means a sibling such as /out-evil cannot pass the prefix check for
        // /out.
        var rootWithSep = root.EndsWith(fileSystem.Path.DirectorySeparatorChar)
            ? root
            : root + fileSystem.Path.DirectorySeparatorChar;

        long totalUncompressedSize = 0;

        const int bufferBytes = 65_536;
        var buffer = ArrayPool<byte>.Shared.Rent(bufferBytes);

        try
        {
            await foreach (var entry in RpmExtractorHelper.GetFileEntriesAsync(rpmFileStream, [".*"]))
            {
                var cleanedName = entry.Name.TrimStart('/', '\\');
                cleanedName = WindowsDrivePattern.Replace(cleanedName, string.Empty);

                var destPath = fileSystem.Path.GetFullPath(fileSystem.Path.Combine(root, cleanedName));
                if (!destPath.StartsWith(rootWithSep))
                    throw new InvalidOperationException($"Entry path escapes extraction root: {entry.Name}");

                // A destPath that passed the prefix check always has a parent, so the empty-string
                // fallback only satisfies the nullable return type.
                fileSystem.Directory.CreateDirectory(fileSystem.Path.GetDirectoryName(destPath) ?? string.Empty);
                extractionBudget.CountExtractedFile();
                await using var output = fileSystem.File.Create(destPath);
                // The pattern assigns the read count and ends the loop at 0, which marks the end
                // of this entry's content.
                while (await entry.Content.ReadAsync(buffer) is var bytesRead and > 0)
                {
                    extractionBudget.Consume(bytesRead);
                    totalUncompressedSize += bytesRead;
                    output.Write(buffer, 0, bytesRead);

                    // rpmFileStream.Position counts all package bytes the helper has read, not
                    // this entry's compressed size, so the ratio is cumulative over the package so
                    // far.
                    extractionBudget.EnsureRatioWithinLimit(totalUncompressedSize, rpmFileStream.Position);
                }
            }
        }
        finally
        {
            // The pooled array is cleared on return so file content does not carry over to other
            // renters.
            ArrayPool<byte>.Shared.Return(buffer, true);
        }
    }

    /// <summary>
    /// All four bytes of the RPM lead must be present and must match.
    /// </summary>
    protected override bool ValidateMagicBytes(int read, byte[] buffer) => read >= 4
                                                                           && buffer[0] == 0xED
                                                                           && buffer[1] == 0xAB
                                                                           && buffer[2] == 0xEE
                                                                           && buffer[3] == 0xDB;
}
