/*
 * Service settings: the cache directory, and how many minutes cached image correlations stay
 * valid. Both have defaults.
 */
using Peldera.Infra;

namespace ImageResolver.Domain;

public interface IImageResolverServiceConfiguration
{
    [ConfigurationOptions(AllowDefault = true, DefaultValue = "/app/cache")]
    public string CacheDirLocation { get; }
    
    [ConfigurationOptions(AllowDefault = true, DefaultValue = 60)]
    public int ImageCorrelationsCacheExpirationInMinutes { get; set; }
}
