using System.Formats.Tar;
using System.Text;

namespace Security.Tests;

public sealed record Link(string Target);

// A temporary folder that a test fills with files and that is deleted after it.
public sealed class TestFolder : IDisposable
{
    public string Path { get; } = Directory.CreateTempSubdirectory("security-tests-").FullName;

    public string Write(string relativePath, string content)
    {
        var fullPath = System.IO.Path.Combine(Path, relativePath);
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(fullPath)!);
        File.WriteAllText(fullPath, content);
        return fullPath;
    }

    // Writes a tar whose entries are text (string), bytes (byte[]) or symbolic links (Link), in the order given.
    public string WriteTar(string relativePath, params (string Name, object Content)[] entries)
    {
        var fullPath = System.IO.Path.Combine(Path, relativePath);
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(fullPath)!);
        using var writer = new TarWriter(File.Create(fullPath), TarEntryFormat.Pax);
        foreach (var (name, content) in entries)
        {
            var entry = content is Link link
                ? new PaxTarEntry(TarEntryType.SymbolicLink, name) { LinkName = link.Target }
                : new PaxTarEntry(TarEntryType.RegularFile, name) { DataStream = new MemoryStream(content as byte[] ?? Encoding.UTF8.GetBytes((string)content)) };
            writer.WriteEntry(entry);
        }
        return fullPath;
    }

    public void Dispose() => Directory.Delete(Path, true);
}
