namespace ImageResolver.BusinessLogic.RedisProvider;

public sealed class ImageResolverScrapeResponseMessage
{
}
