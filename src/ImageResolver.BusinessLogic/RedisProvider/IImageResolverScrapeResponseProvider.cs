/*
 * Sends a scrape response message asynchronously; ScrapeStatusMessage has only two outcomes,
 * Success and Failed.
 */
using System.Threading.Tasks;
using ImageResolver.Domain;

namespace ImageResolver.BusinessLogic.RedisProvider
{
    public interface IImageResolverScrapeResponseProvider 
    {
        Task SendImagePackages(ImageResolverScrapeResponseMessage responseMessage);
    }
    
    public enum ScrapeStatusMessage
    {
        Success,
        Failed
    }
}
