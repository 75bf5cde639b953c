/*
 * Mutable record for one resolved container image: name, tag, path, distribution, ordered layer
 * history, hash, id, layer ids and where the image came from.
 */
using System.Collections.Generic;

namespace ImageResolver.Domain;

public class ContainerImage
{
    public string ImageName { get; set; }

    public string ImageTag { get; set; }

    public string ImagePath { get; set; }
    
    public string Distribution { get; set; }

    public List<Layer> History { get; set; }
    
    public string ImageHash { get; set; }
    public string ImageId { get; set; }
    public List<string> Layers { get; set; }
    public string ImageOrigin { get; set; }
}
