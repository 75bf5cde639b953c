/*
 * One image reference found in a YAML source, with its location and origin. CreateFromImageInfo
 * builds the image string by running checks in a fixed order, so each later rule that matches
 * overwrites the earlier result. It then strips quotes and dollar signs, and trims some symbols
 * from the ends.
 */
namespace ImageResolver.Domain.Models;

public class YamlImage
{
    public string Image { get; set; }
    public string Location { get; set; }
    public ImageOrigin ImageOrigin { get; set; }

    public static YamlImage CreateFromImageInfo(ImageInfo imageInfo)
    {
        // Define patterns for unwanted characters
        char[] unwantedCharsStart = { '/', '$', '%', '^', '&', '*', '\'', '.' };

        var yamlImage = new YamlImage
        {
            Location = imageInfo.Location,
            ImageOrigin = imageInfo.ImageOrigin
        };

        // The registry prefix is applied only to names built from ImageName or Repository, never
        // to ImageFullName.
        string registryStr = !string.IsNullOrWhiteSpace(imageInfo.Registry) ? imageInfo.Registry + "/" : string.Empty;

        void HandleImageFullName()
        {
            if (!string.IsNullOrWhiteSpace(imageInfo.ImageFullName))
            {
                string[] imageNameParts = imageInfo.ImageFullName.Split(":");
                
                // an empty name part means there is no image to save
                if (string.IsNullOrWhiteSpace(imageNameParts[0]))
                {
                    yamlImage.Image = null;
                }
                else 
                {
                    // A tag is looked for only after the last slash. So host:5000/app becomes
                    // host:5000/app:latest, while app:1.2 is kept as it is.
                    yamlImage.Image = imageInfo.ImageFullName.Split('/')[^1].Contains(':') ? imageInfo.ImageFullName : $"{imageInfo.ImageFullName}:latest";
                }
            }
        }

        HandleImageFullName();

        if(!string.IsNullOrWhiteSpace(imageInfo.ImageName) && !string.IsNullOrWhiteSpace(imageInfo.Tag))
        {
            yamlImage.Image = $"{registryStr}{imageInfo.ImageName}:{imageInfo.Tag}";
        }

        if (string.IsNullOrWhiteSpace(imageInfo.ImageFullName) && !string.IsNullOrWhiteSpace(imageInfo.ImageName) 
                                                               && string.IsNullOrWhiteSpace(imageInfo.Tag))
        {
            yamlImage.Image = $"{registryStr}{imageInfo.ImageName}:latest";
        }


        // The Repository rules run last, so Repository wins over ImageName. For example, registry
        // r, repository org/app and no tag give r/org/app:latest.
        if (!string.IsNullOrWhiteSpace(imageInfo.Repository) && !string.IsNullOrWhiteSpace(imageInfo.Tag))
        {
            yamlImage.Image = $"{registryStr}{imageInfo.Repository}:{imageInfo.Tag}";
        }

        if (!string.IsNullOrWhiteSpace(imageInfo.Repository) && string.IsNullOrWhiteSpace(imageInfo.Tag))
        {
            yamlImage.Image = $"{registryStr}{imageInfo.Repository}:latest";
        }
        
        
        // Trim removes the listed characters only at the ends, so ./app:1 becomes app:1. The
        // Replace calls then remove every remaining quote and dollar sign anywhere in the string.
        yamlImage.Image = yamlImage.Image?.Trim('\\', '"')
            .Trim(unwantedCharsStart)
            .Replace("'", string.Empty) //people use '' in the commandline for variable names
            .Replace("\"", string.Empty)
            .Replace("$", string.Empty);
        return yamlImage;
    }
}
