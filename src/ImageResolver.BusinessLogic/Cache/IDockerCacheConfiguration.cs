/*
 * Configuration for the layer data cache: an int expiration time and a string key prefix, each
 * declared with a default value.
 */
using Peldera.Infra;

namespace ImageResolver.BusinessLogic.Cache
{
    public interface IDockerCacheConfiguration
    {
        [ConfigurationOptions(DefaultValue = 604800000, AllowDefault = true)]
        int DockerCacheExpirationTime { get; set; }

        [ConfigurationOptions(DefaultValue = "DOCKER_LAYER_DATA_", AllowDefault = true)]
        string DockerCacheKeyPrefix { get; set; }
    }
}
