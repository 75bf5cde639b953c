/*
 * Uploads a local file's bytes to an S3 bucket and reports the outcome as a bool instead of
 * throwing, logging each outcome.
 */
using ImageResolver.BusinessLogic.FileSystem.FileSystem;
using Peldera.Collectors.Storage.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;

namespace ImageResolver.BusinessLogic.Syft
{
    public class S3Client : IS3Client
    {
        private readonly IFileSystem _fileSystem;
        private readonly IS3StorageService _s3StorageService;
        private readonly IExtendedLogger _logger;

        public S3Client(IFileSystem fileSystem, IS3StorageService s3StorageService, IExtendedLogger logger)
        {
            _fileSystem = fileSystem;
            _s3StorageService = s3StorageService;
            _logger = logger;
        }

        public async Task<bool> UploadToS3(string filePath, string s3FilePath, string bucketName,
            bool overWrite = true)
        {
            var bytes = _fileSystem.ReadFileBytes(filePath);
            // A null read is logged as a missing file and returns false before S3 is contacted; an
            // empty array is not null and still uploads.
            if (bytes == null)
            {
                _logger.Warning("File to upload doesn't exist", null, new { bucketName, filePath });
                return false;
            }

            try
            {
                await _s3StorageService.UploadObjectAsync(bytes, s3FilePath, bucketName, overWrite);
                _logger.Info("Succesfully uploaded file to S3 bucket", new { bucketName, s3FilePath });
                return true;
            }
            catch (Exception e)
            {
                _logger.Error("failed uploading file to S3 bucket", e, new { bucketName, s3FilePath });
                return false;
            }
        }
    }
}
