/*
 * Configuration for the scan results service API address. A declared default applies when it is
 * unset.
 */
using Peldera.Infra;

namespace ImageResolver.BusinessLogic;

public interface IImageResolverInfrastructureConfiguration
{
    [ConfigurationOptions(AllowDefault = true, DefaultValue = "http://scan-results")]
    string ScanResultsServiceApi { get; }
}
