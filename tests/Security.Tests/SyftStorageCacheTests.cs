/*
 * Exercises three image-resolver helpers: the Syft command executer run through a real
 * command-line service, the S3 client writing into a folder-backed storage service, and the
 * distributed-cache decorator with and without an in-memory provider. The executer tests pass a
 * shell -c script as the Syft arguments, so each case can choose its own stdout, stderr and exit
 * code.
 */
using ImageResolver.BusinessLogic.Cache;
using ImageResolver.BusinessLogic.Exceptions;
using ImageResolver.BusinessLogic.Syft;
using Peldera.Collectors.Storage.Abstractions;
using Peldera.CommandLineExecution.Abstractions;
using Peldera.Distributed.Cache;
using Peldera.Logging.Abstractions.Interfaces;
using LocalFileSystem = ImageResolver.BusinessLogic.FileSystem.FileSystem.FileSystem;

namespace Security.Tests;

public class SyftStorageCacheTests
{
    private static readonly IExtendedLogger Logger = new ConsoleLogger();
    private readonly SyftCommandExecuter _executer = new(Logger, new CommandLineService());

    [Fact]
    public void ExecuteSyftReturnsTheOutputOfACommandThatSucceeds()
    {
        // Stdout and stderr must come back separately, without the newline each echo adds, and
        // with exit code 0.
        var output = _executer.ExecuteSyft(Path.GetTempPath(), "-c \"echo packages; echo warning >&2\"", true);

        Assert.Equal(("packages", "warning", 0), (output.Output, output.Error, output.ExitCode));
    }

    /// <summary>
    /// Each case writes its text to stderr and exits with the given code. IsType demands the exact
    /// type, not a subclass. Text that matches no pattern falls back to ImageResolutionException,
    /// while exit code 124 with empty stderr means a timeout.
    /// </summary>
    [Theory]
    [InlineData("TOOMANYREQUESTS: too many", 1, typeof(DockerHubRateLimitException))]
    [InlineData("GET https://reg.example.test/v2/app: manifest_unknown", 1, typeof(ManifestUnknownException))]
    [InlineData("Authentication is required", 1, typeof(FetchPrivateImageException))]
    [InlineData("401 Unauthorized", 1, typeof(UnauthorizedFetchImageException))]
    [InlineData("i/o timeout", 1, typeof(FetchImageTimeoutException))]
    [InlineData("lookup reg.example.test: no such host", 1, typeof(ImageRegistryHostNotFoundException))]
    [InlineData("client is not allowed access", 1, typeof(ClientIsNotAllowedAccessException))]
    [InlineData("No such file or directory", 1, typeof(FileNotFoundException))]
    [InlineData("404 Not Found", 1, typeof(UnexpectedStatusCode))]
    [InlineData("anything else", 1, typeof(ImageResolutionException))]
    [InlineData("", 124, typeof(SyftCommandTimeoutException))]
    public void FailuresOfSyftAreMappedToExceptions(string error, int exitCode, Type expected)
    {
        // The text sits inside single quotes in the script, so no case may contain one.
        var exception = Assert.ThrowsAny<Exception>(() => _executer.ExecuteSyft(Path.GetTempPath(), $"-c \"echo '{error}' >&2; exit {exitCode}\"", true));

        Assert.IsType(expected, exception);
        if (error.Contains("https://"))
        {
            Assert.EndsWith("Registry: reg.example.test/v2", exception.Message);
        }
    }

    [Fact]
    public void ExecuteSyftWindowsChecksItsArguments()
    {
        // An empty working folder, empty arguments or an empty fourth argument each count as
        // missing and raise ArgumentNullException.
        Assert.Throws<ArgumentNullException>(() => _executer.ExecuteSyftWindows("", "scan"));
        Assert.Throws<ArgumentNullException>(() => _executer.ExecuteSyftWindows("/tmp", ""));
        Assert.Throws<ArgumentNullException>(() => _executer.ExecuteSyftWindows("/tmp", "scan", false, ""));
    }

    [Fact]
    public async Task UploadToS3StoresAnExistingFileUnderItsKey()
    {
        using var folder = new TestFolder();
        var file = folder.Write("result.json", "{}");
        var bucketRoot = Path.Combine(folder.Path, "s3");
        var client = new S3Client(new LocalFileSystem(), new FolderS3StorageService(bucketRoot), Logger);

        // The file lands at bucketRoot/bucket/key. With the fourth argument false, the same call
        // returns false, and a missing source file returns false instead of throwing.
        Assert.True(await client.UploadToS3(file, "scans/1/result.json", "bucket", true));
        Assert.Equal("{}", File.ReadAllText(Path.Combine(bucketRoot, "bucket", "scans/1/result.json")));
        Assert.False(await client.UploadToS3(file, "scans/1/result.json", "bucket", false));
        Assert.False(await client.UploadToS3(Path.Combine(folder.Path, "missing.json"), "k", "bucket", true));
    }

    [Fact]
    public async Task DecoratorPassesCallsToTheCacheAndAnswersDefaultWithoutOne()
    {
        var cache = new DistributedCacheProviderDecorator(new InMemoryDistributedCacheProvider());

        // After removal, GetValue gives the type's default, 0. With no provider, the calls answer
        // false or the default (null for string) rather than throwing.
        Assert.True(await cache.PutValue("layer", 42, TimeSpan.FromMinutes(1)));
        Assert.Equal(42, await cache.GetValue<int>("layer"));
        Assert.True(await cache.RemoveKey("layer"));
        Assert.Equal(0, await cache.GetValue<int>("layer"));

        var none = new DistributedCacheProviderDecorator();
        Assert.False(await none.PutValue("layer", 42, TimeSpan.FromMinutes(1)));
        Assert.Null(await none.GetValue<string>("layer"));
        Assert.False(await none.RemoveKey("layer"));
    }
}
