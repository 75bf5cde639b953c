/*
 * Wraps file, directory, gzip, tar and 7z work for the image resolver. Methods that write create
 * the parent folder first. The tar readers normalize entry names, so leading "./" or "/" and
 * backslashes compare alike. GetBinaryFileFromTar scans a layer tar for one file and follows a
 * symbolic link on the path by scanning again. ReadAndWriteToDirectory extracts an image tar and
 * reports its layer folders, in manifest order when a manifest.json is present.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Tar;
using Newtonsoft.Json.Linq;

namespace ImageResolver.BusinessLogic.FileSystem.FileSystem;

public sealed class FileSystem : IFileSystem
{
    public string ReadFile(string filePath) => File.ReadAllText(filePath);

    public Task<string> ReadFileAsync(string filePath) => File.ReadAllTextAsync(filePath);

    public async Task<IEnumerable<string>> ReadAllLinesAsync(string filePath) => await File.ReadAllLinesAsync(filePath);

    public async Task WriteFileAsync(string filePath, string content)
    {
        CreateParentDirectory(filePath);
        await File.WriteAllTextAsync(filePath, content);
    }

    public void WriteFile(string filePath, byte[] content)
    {
        CreateParentDirectory(filePath);
        File.WriteAllBytes(filePath, content);
    }

    public bool FileExists(string path) => File.Exists(path);

    /// <summary>
    /// A missing file gives null instead of an exception.
    /// </summary>
    public byte[] ReadFileBytes(string path) => File.Exists(path) ? File.ReadAllBytes(path) : null;

    /// <summary>
    /// This succeeds for a folder that already exists as well.
    /// </summary>
    public bool CreateDirectory(string path) => Directory.CreateDirectory(path).Exists;

    public bool DeleteFile(string path)
    {
        if (!File.Exists(path))
        {
            return false;
        }

        File.Delete(path);
        return true;
    }

    public async Task DecompressStream(Stream stream, string filePath)
    {
        CreateParentDirectory(filePath);
        // The GZipStream owns the input stream and closes it when it is disposed.
        await using var gzip = new GZipStream(stream, CompressionMode.Decompress);
        await using var file = File.Create(filePath);
        await gzip.CopyToAsync(file);
    }

    public string GetFileFromTar(string tarPath, string relativeFilePath)
    {
        var content = GetBinaryFileFromTar(tarPath, relativeFilePath);
        // Gives null when the file is absent; otherwise the bytes are decoded as UTF-8.
        return content == null ? null : Encoding.UTF8.GetString(content);
    }

    public byte[] GetBinaryFileFromTar(string tarPath, string relativeFilePath)
    {
        var wanted = NormalizeTarPath(relativeFilePath);
        using var tar = new TarInputStream(File.OpenRead(tarPath), Encoding.UTF8);
        while (tar.GetNextEntry() is { } entry)
        {
            var name = NormalizeTarPath(entry.Name);
            var isLink = entry.TarHeader.TypeFlag == TarHeader.LF_SYMLINK;
            // An entry matches when its name equals the wanted path, or when it is a symbolic link
            // standing for a folder on that path.
            if (name != wanted && !(isLink && wanted.StartsWith(name + "/")))
            {
                continue;
            }

            if (isLink)
            {
                // An absolute link target is used as is; a relative one is resolved against the
                // link's own folder.
                var target = entry.TarHeader.LinkName.StartsWith('/')
                    ? entry.TarHeader.LinkName
                    : Path.Combine(Path.GetDirectoryName(name) ?? string.Empty, entry.TarHeader.LinkName);
                // The tar stream only reads forward, so the new path is looked up by opening the
                // tar again. For example, link "etc/alt" -> "../usr/share" with wanted "etc/alt/f"
                // gives target "etc/../usr/share". GetFullPath turns that into "/usr/share", and
                // "/f" is appended, giving "usr/share/f" once normalized.
                return GetBinaryFileFromTar(tarPath, Path.GetFullPath(target, "/") + wanted[name.Length..]);
            }

            using var content = new MemoryStream();
            tar.CopyEntryContents(content);
            return content.ToArray();
        }

        // Gives null when no entry matches.
        return null;
    }

    public IEnumerable<string> ReadAndWriteToDirectory(string filePath, string outputPath)
    {
        var folders = new List<string>();
        var hasManifest = false;
        using var archive = TarArchive.CreateInputTarArchive(File.OpenRead(filePath), Encoding.UTF8);
        // The handler runs for each entry during ExtractContents. It notes whether a manifest.json
        // exists and records top-level folders in the order they are first seen.
        archive.ProgressMessageEvent += (_, entry, _) =>
        {
            var name = NormalizeTarPath(entry.Name);
            hasManifest |= name == "manifest.json";
            var separator = name.IndexOf('/');
            // For example, "abc/layer.tar" gives "abc/", a top-level directory entry "abc" gives
            // "abc/", and a top-level file gives null and is skipped.
            var folder = separator < 0 ? (entry.IsDirectory ? name + "/" : null) : name[..(separator + 1)];
            if (folder != null && !folders.Contains(folder))
            {
                folders.Add(folder);
            }
        };
        Directory.CreateDirectory(outputPath);
        archive.ExtractContents(outputPath);
        // With a manifest, only the first image's Layers list is used, e.g. "abc/layer.tar"
        // becomes "abc/". Without one, the folders come back in archive order.
        return hasManifest
            ? JArray.Parse(File.ReadAllText(Path.Combine(outputPath, "manifest.json")))[0]["Layers"]
                .Select(layer => NormalizeTarPath((string)layer)).Select(layer => layer[..(layer.IndexOf('/') + 1)]).ToList()
            : folders;
    }

    public async Task CompressFileTo7ZAsync(string inputFilePath, string outputCompressedFilePath)
    {
        using var process = Process.Start(new ProcessStartInfo("7z", ["a", "-y", outputCompressedFilePath, inputFilePath])
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        })!;
        // Reading of the error stream starts before the output stream is awaited, so neither pipe
        // can fill up and stall 7z.
        var error = process.StandardError.ReadToEndAsync();
        await process.StandardOutput.ReadToEndAsync();
        await process.WaitForExitAsync();
        if (process.ExitCode != 0)
        {
            throw new IOException($"7z could not compress {inputFilePath}: {await error}");
        }
    }

    /// <summary>
    /// For example, ".\./a/b/" becomes "a/b" and "/etc/x" becomes "etc/x".
    /// </summary>
    private static string NormalizeTarPath(string path) => Regex.Replace(path.Replace('\\', '/'), @"^(\.?/)+", string.Empty).TrimEnd('/');

    private static void CreateParentDirectory(string filePath)
    {
        // A bare file name has no directory part, so nothing is created for it.
        var directory = Path.GetDirectoryName(filePath);
        if (!string.IsNullOrEmpty(directory))
        {
            Directory.CreateDirectory(directory);
        }
    }
}
