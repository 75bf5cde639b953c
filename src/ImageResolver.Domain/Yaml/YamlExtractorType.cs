/*
 * Name strings identifying the compose and Helm YAML image extractors.
 */
namespace ImageResolver.Domain.Yaml;

public static class YamlExtractorType
{
    public const string DockerCompose = "docker-compose";
    public const string Helm = "helm";
}
