namespace ImageResolver.BusinessLogic.RedisProvider;

public sealed class ImageResolverResponseMessage
{
}
