/*
 * Supplies optional Docker Hub credentials. The token generator authenticates only when both
 * values are non-blank, and otherwise sends an anonymous request.
 */
using Peldera.Infra;

namespace ImageResolver.BusinessLogic.AuthorizationToken.DockerHub;

public interface IDockerHubConfiguration
{
    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    public string DockerhubUsername { get; set; }
    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    public string DockerhubToken { get; set; }
}
