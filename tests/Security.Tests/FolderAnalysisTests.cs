/*
 * Runs the folder analyzer through the plugin container against a temporary project, checking
 * archive extraction, exclusion and file fingerprints. Host wires the host module with the project
 * path and configuration plus the folder-analysis registrar; WriteZip and WriteGzip build archives
 * on disk. The first test nests a zip inside a tar inside a gzip and adds rpm files from the Data
 * folder. It then compares every collected relative path and selected SHA-1 values. The second
 * test checks that escaping entries, archives over the size limit and fake archives stay
 * unextracted.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using Autofac;
using Peldera.SourceResolver.FolderAnalysis;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata.Fingerprints;

namespace Security.Tests;

public class FolderAnalysisTests
{
    /// <summary>
    /// Lower-case hex SHA-1 of the UTF-8 text, the form fingerprint values are compared in.
    /// </summary>
    private static string Sha1(string text) => Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(text)));

    private static IContainer Host(string projectPath, SourceResolverConfiguration configuration) =>
        PluginHost.Build(new SourceResolverHostModule(projectPath, configuration), new FolderAnalysisRegistrar());

    private static string WriteZip(string path, params (string Name, byte[] Content)[] entries)
    {
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        foreach (var (name, content) in entries)
        {
            using var stream = zip.CreateEntry(name).Open();
            stream.Write(content);
        }
        return path;
    }

    private static string WriteGzip(string path, byte[] content)
    {
        // Disposing the GZipStream at method end writes the gzip footer and closes the file stream
        // it owns.
        using var gzip = new GZipStream(File.Create(path), CompressionLevel.Fastest);
        gzip.Write(content);
        return path;
    }

    [Fact]
    public async Task FolderAnalysisExtractsArchivesAndFingerprintsEveryFile()
    {
        using var folder = new TestFolder();
        WriteZip(Path.Combine(folder.Path, "lib.zip"), ("a.txt", "alpha"u8.ToArray()), ("nested/b.txt", "beta"u8.ToArray()));
        // The inner zip and the tar are written under temporary names, read into memory and
        // deleted, so only bundle.tar.gz stays on disk with the tar and the zip nested inside.
        var innerZip = File.ReadAllBytes(WriteZip(Path.Combine(folder.Path, "inner.tmp"), ("deep.txt", "delta"u8.ToArray())));
        File.Delete(Path.Combine(folder.Path, "inner.tmp"));
        var tar = File.ReadAllBytes(folder.WriteTar("bundle.tmp", ("c.txt", "gamma"), ("inner.zip", innerZip)));
        File.Delete(Path.Combine(folder.Path, "bundle.tmp"));
        WriteGzip(Path.Combine(folder.Path, "bundle.tar.gz"), tar);
        foreach (var rpm in new[] { "hello-1.0-3.noarch.rpm", "tiny-tools-2.5-1.noarch.rpm" })
            File.Copy(Path.Combine("Data", "rpm", rpm), Path.Combine(folder.Path, rpm));
        folder.Write("app.js", "// note\nvar a = 1; /* x */ var s = \"// kept\";\n");
        folder.Write("build.log", "excluded");
        // Only zip, tar.gz and rpm are extracted, and only .js files get the source fingerprint.
        using var host = Host(folder.Path, new SourceResolverConfiguration { ExtractArchives = "zip,tar.gz,rpm", FingerprintExtensions = "*.js" });
        var analyzer = host.Resolve<IFolderAnalyzer>();
        var parameters = new FolderAnalyzerParameters { UserExcludePattern = new("*.log") };

        var metadata = (await analyzer.CollectFileMetadata(parameters)).ToDictionary(m => m.RelativePath);

        // Each archive is extracted into a folder named after it minus its last extension:
        // bundle.tar.gz to bundle.tar/, and inner.zip within it to bundle.tar/inner/; build.log is
        // dropped by the *.log exclude.
        Assert.Equal(new[]
        {
            "app.js", "bundle.tar.gz", "bundle.tar/c.txt", "bundle.tar/inner.zip", "bundle.tar/inner/deep.txt",
            "hello-1.0-3.noarch.rpm", "hello-1.0-3.noarch/usr/share/hello/readme.txt", "lib.zip", "lib/a.txt", "lib/nested/b.txt",
            "tiny-tools-2.5-1.noarch.rpm", "tiny-tools-2.5-1.noarch/usr/share/tiny-tools/readme.txt"
        }.Order(), metadata.Keys.Order());
        // Every file gets a SHA-1 of its bytes; lib/a.txt is 5 bytes for alpha and is not marked
        // as a fingerprint file.
        Assert.Equal((5L, Sha1("alpha"), false), (metadata["lib/a.txt"].Size, metadata["lib/a.txt"].Fingerprints.Single().Value, metadata["lib/a.txt"].IsFingerprint));
        Assert.Equal(Sha1("hello from tiny-tools\n"), metadata["tiny-tools-2.5-1.noarch/usr/share/tiny-tools/readme.txt"].Fingerprints.Single().Value);
        // The JavaScript fingerprint drops comments and whitespace but keeps // inside a string
        // literal.
        Assert.Equal(Sha1("vara=1;vars=\"//kept\";"), metadata["app.js"].Fingerprints.Single(f => f.Type == FingerprintType.JavascriptSha1).Value);
        Assert.True(metadata["app.js"].IsFingerprint);

        // Disposing the project context removes the extracted folders, yet a second listing still
        // finds all 12 files.
        host.Resolve<IProjectContextProvider>().GetProjectContext().Dispose();
        Assert.False(Directory.Exists(Path.Combine(folder.Path, "lib")));
        Assert.Equal(12, (await analyzer.CollectFilesList(parameters)).Count());
    }

    [Fact]
    public async Task EscapingEntriesOverLargeArchivesAndUnsupportedFilesAreNotExtracted()
    {
        using var folder = new TestFolder();
        // The entry ../evil.txt would land outside its extraction folder; no evil.txt may appear
        // beside the archives.
        WriteZip(Path.Combine(folder.Path, "evil.zip"), ("../evil.txt", "escape"u8.ToArray()));
        // 5000 bytes exceed the 1000-byte MaxExtractedBytes limit, so big.zip stays packed while
        // small.zip is extracted.
        WriteZip(Path.Combine(folder.Path, "big.zip"), ("random.bin", RandomNumberGenerator.GetBytes(5000)));
        WriteZip(Path.Combine(folder.Path, "small.zip"), ("ok.txt", "fine"u8.ToArray()));
        // A .tar.gz holding plain text is listed but not extracted.
        folder.Write("notes.tar.gz", "plain text, no archive");
        using var host = Host(folder.Path, new SourceResolverConfiguration { ExtractArchives = "zip,tar.gz", MaxExtractedBytes = 1000 });

        var files = (await host.Resolve<IFolderAnalyzer>().CollectFilesList(new FolderAnalyzerParameters()))
            .Select(f => Path.GetRelativePath(folder.Path, f)).Order();

        Assert.Equal(new[] { "big.zip", "evil.zip", "notes.tar.gz", "small.zip", "small/ok.txt" }, files);
        Assert.False(File.Exists(Path.Combine(folder.Path, "evil.txt")));
    }
}
