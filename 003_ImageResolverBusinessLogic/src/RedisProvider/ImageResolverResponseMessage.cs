namespace ImageResolver.BusinessLogic.RedisProvider;

public sealed class ImageResolverResponseMessage
{
    public Guid ScanId { get; }
    public string Image { get; }
    public string Path { get; }
    public string Status { get; }
    public long? ElapsedMilliseconds { get; }
    public string ErrorType { get; }

    public ImageResolverResponseMessage(Guid scanId, string image, string path, string status, long? elapsedMilliseconds, string errorType)
    {
        ScanId = scanId;
        Image = image;
        Path = path;
        Status = status;
        ElapsedMilliseconds = elapsedMilliseconds;
        ErrorType = errorType;
    }
}
