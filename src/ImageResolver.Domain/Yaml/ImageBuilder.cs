/*
 * Builds ImageInfo records from key/value pairs found in a deployment file, deciding which field
 * each value fills by which Constants substring its key contains. One method folds a whole tag
 * section into a single ImageInfo. The other makes one ImageInfo per entry and fills only the
 * fields that entry's key matches.
 */
using System.Collections.Generic;
using System.Linq;
using ImageResolver.Domain.Consts;
using ImageResolver.Domain.Models;

namespace ImageResolver.Domain.Yaml;

public static class ImageBuilder
{
    public static IEnumerable<ImageInfo> BuildImageInfosFromYamlObject(Dictionary<string, string> imageSectionTags, string deploymentFileLocation, ImageOrigin imageOrigin)
    {
        var imageInfos = new List<ImageInfo>();
        // An empty section yields an empty list; otherwise exactly one record is built.
        if (!imageSectionTags.Any())
            return imageInfos;

        imageInfos.Add(new ImageInfo
        {
            Tag = imageSectionTags.FirstOrDefault(e => e.Key.Contains(Constants.Tag)).Value,
            Registry = imageSectionTags.FirstOrDefault(e => e.Key.Contains(Constants.Registry)).Value,
            Repository = imageSectionTags.FirstOrDefault(e => e.Key.Contains(Constants.Repo) || e.Key.Contains(Constants.Repository)).Value,
            ImageFullName = imageSectionTags.FirstOrDefault(e => e.Key.ToLower().Contains(Constants.Fullname)).Value,
            Location = deploymentFileLocation,
            ImageName = imageSectionTags.FirstOrDefault(e => e.Key.Contains(Constants.ImageName) || e.Key.Contains(Constants.Name)).Value,
            ImageOrigin = imageOrigin
        });
        return imageInfos;
    }

    public static IEnumerable<ImageInfo> BuildImageInfosForMultipleImageStrings(Dictionary<string, string> foundImageNames, string deploymentFileLocation, ImageOrigin imageOrigin)
    {
        var imageInfos = new List<ImageInfo>();

        foreach (var foundImageName in foundImageNames)
        {
            // Every field check here uses the lower-cased key, unlike the section builder, where
            // only the full-name check does.
            var key = foundImageName.Key.ToLower();
            
            imageInfos.Add(new ImageInfo
            {
                Tag = key.Contains(Constants.Tag) ? foundImageName.Value : "",
                Registry = key.Contains(Constants.Registry) ? foundImageName.Value : "",
                Repository = key.Contains(Constants.Repo) || key.Contains(Constants.Repository) ? foundImageName.Value : "",
                ImageFullName = key.Contains(Constants.Fullname) ?foundImageName.Value : "",
                Location = deploymentFileLocation,
                ImageName = key.Contains(Constants.ImageName) || key.Contains(Constants.Name) ? foundImageName.Value : "",
                ImageOrigin = imageOrigin
            });
        }

        return imageInfos;
    }

    
    
    
}
