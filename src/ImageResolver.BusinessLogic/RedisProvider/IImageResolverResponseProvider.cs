/*
 * Sends an image scan status message asynchronously; ImageAnalysisStatus names four states: in
 * progress, success, failed and timeout.
 */
using System.Threading.Tasks;

namespace ImageResolver.BusinessLogic.RedisProvider
{
    public interface IImageResolverResponseProvider
    {
        Task SendImageScanStatus(ImageResolverResponseMessage responseMessage);
    }

    public enum ImageAnalysisStatus
    {
        InProgress,
        Success,
        Failed,
        Timeout
    }
}
