using System.Collections.Generic;
using System.Linq;
using ImageResolver.Domain.Consts;
using ImageResolver.Domain.Models;

namespace ImageResolver.Domain.Yaml;

public static class ImageBuilder
{
    public static IEnumerable<ImageInfo> BuildImageInfosFromYamlObject(Dictionary<string, string> imageSectionTags, string deploymentFileLocation, ImageOrigin imageOrigin)
    {
        var dependencyScopes = new List<ImageInfo>();
        if (!imageSectionTags.Any())
            return dependencyScopes;

        dependencyScopes.Add(new ImageInfo
        {
            Tag = imageSectionTags.FirstOrDefault((KeyValuePair<string, string> e) => e.Key.Contains(Constants.Tag)).Value,
            Registry = imageSectionTags.FirstOrDefault((KeyValuePair<string, string> e) => e.Key.Contains(Constants.Registry)).Value,
            Repository = imageSectionTags.FirstOrDefault((KeyValuePair<string, string> e) => e.Key.Contains(Constants.Repo) || e.Key.Contains(Constants.Repository)).Value,
            ImageFullName = imageSectionTags.FirstOrDefault((KeyValuePair<string, string> e) => e.Key.ToLower().Contains(Constants.Fullname)).Value,
            Location = deploymentFileLocation,
            ImageName = imageSectionTags.FirstOrDefault((KeyValuePair<string, string> e) => e.Key.Contains(Constants.ImageName) || e.Key.Contains(Constants.Name)).Value,
            ImageOrigin = imageOrigin
        });
        return dependencyScopes;
    }

    public static IEnumerable<ImageInfo> BuildImageInfosForMultipleImageStrings(Dictionary<string, string> foundImageNames, string deploymentFileLocation, ImageOrigin imageOrigin)
    {
        var dependencyScopes = new List<ImageInfo>();

        foreach (var kasCode in foundImageNames)
        {
            var key = kasCode.Key.ToLower();
            
            dependencyScopes.Add(new ImageInfo
            {
                Tag = key.Contains(Constants.Tag) ? kasCode.Value : "",
                Registry = key.Contains(Constants.Registry) ? kasCode.Value : "",
                Repository = key.Contains(Constants.Repo) || key.Contains(Constants.Repository) ? kasCode.Value : "",
                ImageFullName = key.Contains(Constants.Fullname) ?kasCode.Value : "",
                Location = deploymentFileLocation,
                ImageName = key.Contains(Constants.ImageName) || key.Contains(Constants.Name) ? kasCode.Value : "",
                ImageOrigin = imageOrigin
            });
        }

        return dependencyScopes;
    }

    
    
    
}
