/*
 * Sends a ContainerResolution for one ImagePath asynchronously.
 */
using ImageResolver.Domain;
using System.Threading.Tasks;

namespace ImageResolver.BusinessLogic.RedisProvider
{
    public interface IImageResolverResultsProvider
    {
        Task SendImageResults(ImagePath image, ContainerResolution containerResolution);
    }
}
