/*
 * Abstraction over the ECR client. Callers check AwsEcrClientIsNull before calling
 * GetAuthorizationTokenAsync.
 */
using Amazon.ECR.Model;
using System.Threading.Tasks;

namespace ImageResolver.BusinessLogic.AuthorizationToken.ECR;

public interface IAwsEcrClientWrapper
{
    bool AwsEcrClientIsNull();
    Task<GetAuthorizationTokenResponse> GetAuthorizationTokenAsync(GetAuthorizationTokenRequest request);
}
