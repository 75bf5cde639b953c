// Stand-in for the maker's Peldera.Collectors.Storage.Abstractions library: there is no S3 here, so objects are kept as files
// under a root folder, one sub-folder per bucket.
namespace Peldera.Collectors.Storage.Abstractions;

public interface IS3StorageService
{
    Task UploadObjectAsync(byte[] content, string key, string bucketName, bool overwrite);
}

public sealed class FolderS3StorageService : IS3StorageService
{
    private readonly string _rootFolder;

    public FolderS3StorageService(string rootFolder)
    {
        _rootFolder = rootFolder;
    }

    public async Task UploadObjectAsync(byte[] content, string key, string bucketName, bool overwrite)
    {
        var path = Path.Combine(_rootFolder, bucketName, key);
        if (!overwrite && File.Exists(path))
        {
            throw new IOException($"Object {key} already exists in bucket {bucketName}");
        }

        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        await File.WriteAllBytesAsync(path, content);
    }
}
