/*
 * Wraps a container resolution result that starts with empty image and layer collections.
 */
namespace ImageResolver.Domain;

public sealed class SourceResolverResult
{
    public ContainerResolutionResult ContainerResolutionResults { get; set; } = new (null, null);
}
