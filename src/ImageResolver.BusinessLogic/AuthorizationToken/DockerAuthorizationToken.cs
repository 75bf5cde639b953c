/*
 * Returns an authorization token for the container registry an image lives in, and keeps one
 * cached token per registry kind in this instance. GetAuthorizationToken chooses by registry. For
 * Docker Hub and AWS ECR it returns the cached token unless that token still equals an empty
 * DockerAuthorizationTokenDto or the caller passes retry. In either of those cases it calls the
 * matching generator and stores the result as the new cache. Private registries get null, and any
 * other value throws NotImplementedException.
 */
using System;
using System.Threading.Tasks;
using ImageResolver.BusinessLogic.AuthorizationToken.DockerHub;
using ImageResolver.BusinessLogic.AuthorizationToken.ECR;
using ImageResolver.Domain.Registry;

namespace ImageResolver.BusinessLogic.AuthorizationToken;

public sealed class DockerAuthorizationToken : IDockerAuthorizationToken
{
    private readonly IDockerHubAuthorizationTokenGenerator _dockerHubAuthorizationTokenGenerator;
    private readonly IAwsEcrAuthorizationTokenGenerator _awsEcrAuthorizationTokenGenerator;

    /// <summary>
    /// These are the cached tokens. A token whose Type and Token are both null means it has not
    /// been fetched yet, and the first constructor starts both caches in that state.
    /// </summary>
    private DockerAuthorizationTokenDto DockerHubAuthorizationToken { get; set; }
    private DockerAuthorizationTokenDto AwsEcrAuthorizationToken { get; set; }

    public DockerAuthorizationToken(
        IDockerHubAuthorizationTokenGenerator dockerHubAuthorizationTokenGenerator,
        IAwsEcrAuthorizationTokenGenerator awsEcrAuthorizationTokenGenerator) : this(
        dockerHubAuthorizationTokenGenerator, awsEcrAuthorizationTokenGenerator, new DockerAuthorizationTokenDto(),
        new DockerAuthorizationTokenDto())
    {
    }

    /// <summary>
    /// Callers can pass in known tokens here. A non-empty token is returned as is, without calling
    /// its generator, until a call passes retry.
    /// </summary>
    public DockerAuthorizationToken(
        IDockerHubAuthorizationTokenGenerator dockerHubAuthorizationTokenGenerator,
        IAwsEcrAuthorizationTokenGenerator awsEcrAuthorizationTokenGenerator,
        DockerAuthorizationTokenDto dockerHubAuthorizationToken,
        DockerAuthorizationTokenDto awsEcrAuthorizationToken)
    {
        _dockerHubAuthorizationTokenGenerator = dockerHubAuthorizationTokenGenerator;
        _awsEcrAuthorizationTokenGenerator = awsEcrAuthorizationTokenGenerator;
        DockerHubAuthorizationToken = dockerHubAuthorizationToken;
        AwsEcrAuthorizationToken = awsEcrAuthorizationToken;
    }

    public async Task<DockerAuthorizationTokenDto> GetAuthorizationToken(
        ContainerRegistryInfoDto containerRegistryInfo,
        bool retry = false)
    {
        // Example: the first Docker Hub call with retry false finds the empty cache, so it
        // generates a token and stores it. A second call returns the stored token. A call with
        // retry true regenerates even though a token is cached.
        return containerRegistryInfo.ContainerRegistry switch
        {
            ContainerRegistry.DockerHub =>
                retry || DockerHubAuthorizationToken.Equals(new DockerAuthorizationTokenDto())
                    ? await GenerateDockerHubAuthorizationToken(containerRegistryInfo.Image)
                    : DockerHubAuthorizationToken,
            ContainerRegistry.AwsEcr =>
                retry || AwsEcrAuthorizationToken.Equals(new DockerAuthorizationTokenDto())
                    ? await GenerateAwsEcrAuthorizationToken()
                    : AwsEcrAuthorizationToken,
            ContainerRegistry.Private => default,
            _ =>
                throw new NotImplementedException(
                    $"Docker container registry {containerRegistryInfo.ContainerRegistry} does not exist")
        };
    }

    private async Task<DockerAuthorizationTokenDto> GenerateDockerHubAuthorizationToken(string image)
    {
        // The cache is overwritten before returning, so later calls without retry reuse this
        // token.
        DockerHubAuthorizationToken = await _dockerHubAuthorizationTokenGenerator.GenerateDockerHubAuthorizationToken(image);
        return DockerHubAuthorizationToken;
    }

    private async Task<DockerAuthorizationTokenDto> GenerateAwsEcrAuthorizationToken()
    {
        AwsEcrAuthorizationToken = await _awsEcrAuthorizationTokenGenerator.GenerateAwsEcrAuthorizationToken();
        return AwsEcrAuthorizationToken;
    }
}
