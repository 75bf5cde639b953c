/*
 * Uploads a local file to a path in an S3 bucket with an overwrite flag and returns a bool.
 */
using System.Threading.Tasks;

namespace ImageResolver.BusinessLogic.Syft
{
    public interface IS3Client
    {
        Task<bool> UploadToS3(string filePath, string s3FilePath, string bucketName, bool overwrite);
    }
}
