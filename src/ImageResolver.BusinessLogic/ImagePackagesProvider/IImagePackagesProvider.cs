/*
 * Sends an ImagePackagesDto asynchronously; the CancellationToken lets callers abort the send.
 */
using System.Threading;
using System.Threading.Tasks;
using ImageResolver.Domain;

namespace ImageResolver.BusinessLogic.ImagePackagesProvider
{
    public interface IImagePackagesProvider
    {
        Task SendImagePackages(ImagePackagesDto imagePackagesDto, CancellationToken cancellationToken);
    }
}
