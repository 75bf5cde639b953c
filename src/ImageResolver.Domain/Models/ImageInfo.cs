/*
 * Parts of an image reference and where it was found. YamlImage.CreateFromImageInfo combines them
 * into one string.
 */
namespace ImageResolver.Domain.Models;

public class ImageInfo
{
    public string ImageName { get; set; }
    public string Tag { get; set; }
    public string Registry { get; set; }
    public string Repository { get; set; }
    public string ImageFullName { get; set; }
    public string Location { get; set; }
    public ImageOrigin ImageOrigin { get; set; }
}
