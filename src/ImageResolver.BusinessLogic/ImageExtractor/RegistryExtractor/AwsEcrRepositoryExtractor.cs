/*
 * Recognizes Amazon ECR images by their registry host, e.g.
 * "123456789012.dkr.ecr.us-east-1.amazonaws.com/app"; a ".cn" suffix is allowed. Every other host
 * gives null.
 */
using System.Text.RegularExpressions;
using ImageResolver.Domain.Registry;

namespace ImageResolver.BusinessLogic.ImageExtractor.RegistryExtractor;

public sealed class AwsEcrRepositoryExtractor : IRepositoryExtractor
{
    private static readonly Regex EcrHost = new(@"^\d+\.dkr\.ecr\.[a-z0-9-]+\.amazonaws\.com(\.cn)?$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

    public int Priority => 2;

    public ContainerRegistryInfoDto GetContainerRegistry(string image)
    {
        var (host, repository) = RegistryHost.Split(image);
        return EcrHost.IsMatch(host) ? new ContainerRegistryInfoDto(ContainerRegistry.AwsEcr, repository, host) : null;
    }
}
