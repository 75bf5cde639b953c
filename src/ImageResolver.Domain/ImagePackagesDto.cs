/*
 * Per-image package report holding digest, id, distribution, last update, packages, layer history,
 * raw image and tag JSON, and links to stored scan outputs.
 */
using System;
using System.Collections.Generic;

namespace ImageResolver.Domain;

public class ImagePackagesDto
{
    public string Name { get; set; }
    public string Tag { get; set; }
    public string Digest { get; set; }
    public string ImageId { get; set; }
    public string Distribution { get; set; }
    public DateTime? LastUpdated { get; set; }
    public List<PackageDto> Packages { get; set; }
    public List<Layer> ImageHistoryList { get; set; }
    public string ImageDataJson { get; set; }
    public string TagDataJson { get; set; }
    public string SyftS3Link { get; set; }
    public string CycloneDx7ZCompressedS3Link { get; set; }
    /// <summary>
    /// Joins name and tag with a hyphen; for example nginx and 1.25 give "nginx-1.25".
    /// </summary>
    public override string ToString() => $"{Name}-{Tag}";
}
