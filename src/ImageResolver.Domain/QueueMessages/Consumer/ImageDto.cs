/*
 * Queue message describing one image by name, tag, full name, update time, digest, raw JSON, size
 * and attempt count.
 */
using System;

namespace ImageResolver.Domain.QueueMessages.Consumer;

public class ImageDto
{
    public string ImageName { get; set; }
    public string ImageTag { get; set; }
    public string FullName { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public string Digest { get; set; }
    public string ImageDataJson { get; set; }
    public string TagDataJson { get; set; }
    public long ImageSize { get; set; }
    public int NumberOfAttempts { get; set; }


    /// <summary>
    /// Prefixes the full name; for example "nginx:1.25" gives "ImageResolverService/nginx:1.25",
    /// and a null FullName leaves only the prefix.
    /// </summary>
    public string GetStorageRelativePath()
    {
        return "ImageResolverService/" + FullName;
    }
}
