/*
 * Contract for getting an AWS ECR authorization token. It takes no input.
 */
using System.Threading.Tasks;

namespace ImageResolver.BusinessLogic.AuthorizationToken.ECR;

public interface IAwsEcrAuthorizationTokenGenerator
{
    Task<DockerAuthorizationTokenDto> GenerateAwsEcrAuthorizationToken();
}
