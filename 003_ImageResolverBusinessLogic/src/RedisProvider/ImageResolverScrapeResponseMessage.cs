using ImageResolver.Domain.QueueMessages.Consumer;

namespace ImageResolver.BusinessLogic.RedisProvider;

public sealed class ImageResolverScrapeResponseMessage
{
    public string FullName { get; }
    public string Status { get; }
    public ImageDto? Image { get; }

    public ImageResolverScrapeResponseMessage(string fullName, string status, ImageDto? image = null)
    {
        FullName = fullName;
        Status = status;
        Image = image;
    }
}
