/*
 * Immutable pairing of a container registry, an image reference and a host.
 */
namespace ImageResolver.Domain.Registry;

public sealed class ContainerRegistryInfoDto
{
    public ContainerRegistry ContainerRegistry { get; }
    public string Image { get; }
    public string Host { get; }

    /// <summary>
    /// The two-argument form stores an empty host rather than null, so Host is never null on this
    /// path.
    /// </summary>
    public ContainerRegistryInfoDto(ContainerRegistry containerRegistry, string image) : this(containerRegistry, image, string.Empty)
    {
        
    }
    
    public ContainerRegistryInfoDto(ContainerRegistry containerRegistry, string image, string host)
    {
        ContainerRegistry = containerRegistry;
        Image = image;
        Host = host;
    }
}
