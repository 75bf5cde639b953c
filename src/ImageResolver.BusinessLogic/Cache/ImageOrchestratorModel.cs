/*
 * Groups a container image with its packages; both start as new empty instances rather than null.
 */
using ImageResolver.Domain;

namespace ImageResolver.BusinessLogic.Cache;

public class ImageOrchestratorModel
{
    public ContainerImage ContainerImage { get; set; } = new();
    public List<ContainerPackage> Packages { get; set; } = new();
}
