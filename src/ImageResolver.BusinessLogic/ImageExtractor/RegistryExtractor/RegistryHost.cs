namespace ImageResolver.BusinessLogic.ImageExtractor.RegistryExtractor;

// An image reference names its registry host in its first path part when that part holds a '.' or ':' or is localhost.
internal static class RegistryHost
{
    public static (string Host, string Image) Split(string image)
    {
        var separator = image.IndexOf('/');
        if (separator < 0)
        {
            return (string.Empty, image);
        }

        var firstPart = image[..separator];
        return firstPart.Contains('.') || firstPart.Contains(':') || firstPart == "localhost"
            ? (firstPart, image[(separator + 1)..])
            : (string.Empty, image);
    }
}
