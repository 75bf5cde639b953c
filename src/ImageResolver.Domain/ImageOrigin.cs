/*
 * Kinds of source where an image reference can be found.
 */
namespace ImageResolver.Domain;

public enum ImageOrigin
{
    Dockerfile,
    DockerComposeFile,
    Helm,
    LocalImage,
    Unknown,
    Explicitly
}
