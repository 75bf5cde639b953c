/*
 * Key names for a compose file's services, a service's image, and its build.
 */
namespace ImageResolver.Domain.Consts;

public static class DockerComposeSections
{
    public static readonly string Services = "services";
    public static readonly string Image = "image";
    public static readonly string Build = "build";
}
