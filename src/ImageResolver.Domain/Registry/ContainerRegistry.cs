/*
 * Registry kinds an image reference can be classed under, with Unknown first.
 */
namespace ImageResolver.Domain.Registry;

public enum ContainerRegistry
{
    Unknown,
    DockerHub,
    AwsEcr,
    Microsoft,
    AzureRegistry,
    AcrRegistry,
    Private
}
