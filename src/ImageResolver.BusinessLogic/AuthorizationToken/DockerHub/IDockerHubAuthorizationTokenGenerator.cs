/*
 * Contract for getting a Docker Hub authorization token for the given image.
 */
using System.Threading.Tasks;

namespace ImageResolver.BusinessLogic.AuthorizationToken.DockerHub;

public interface IDockerHubAuthorizationTokenGenerator
{
    Task<DockerAuthorizationTokenDto> GenerateDockerHubAuthorizationToken(string image);
}
