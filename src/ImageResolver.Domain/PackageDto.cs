/*
 * Base package record with type, name, version, distribution, source package name and version,
 * licenses and the ids of the layers that contain it.
 */
using System.Collections.Generic;

namespace ImageResolver.Domain;

public class PackageDto
{
    public string Type { get; set; }
    public string Name { get; set; }
    public string Version { get; set; }
    public string Distribution { get; set; }
    public string SourceName { get; set; }
    public string SourceVersion { get; set; }
    public List<string> Licenses { get; set; }
    public List<string> LayerIds { get; set; }
}
