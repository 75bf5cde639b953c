/*
 * Configuration for a container registry name with its username and password. Each may be left
 * unset, and then its declared default applies.
 */
using Peldera.Infra;

namespace ImageResolver.BusinessLogic;

public interface IRegistryCredentialsConfiguration
{
    [ConfigurationOptions(AllowDefault = true, DefaultValue = "registry-1.docker.io")]
    string ContainersRegistryName { get; }
    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string ContainersRegistryUserName { get; }
    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string ContainersRegistryPassword { get; }
}
