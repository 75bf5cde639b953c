/*
 * Pairs an image reference with the path where it was found and its origin.
 */
namespace ImageResolver.Domain;

public class ImagePath
{
    public string Image { get; set; }
    public string Path { get; set; }
    
    public ImageOrigin ImageOrigin { get; set; }

}
