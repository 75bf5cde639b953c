/*
 * Contract for returning a registry token. Passing retry asks for a freshly fetched token instead
 * of a cached one.
 */
using System.Threading.Tasks;
using ImageResolver.Domain.Registry;

namespace ImageResolver.BusinessLogic.AuthorizationToken;

public interface IDockerAuthorizationToken
{
    Task<DockerAuthorizationTokenDto> GetAuthorizationToken(ContainerRegistryInfoDto containerRegistryInfo,
        bool retry = false);
}
