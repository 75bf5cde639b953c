/*
 * Wraps the AWS SDK ECR client behind an interface that can report a missing client and request
 * tokens. The constructor builds the client from the SDK's default configuration and credentials.
 * If that throws AmazonClientException, it logs a warning and leaves the client null instead of
 * failing.
 */
using Amazon.ECR;
using Amazon.ECR.Model;
using Amazon.Runtime;
using Peldera.Logging.Abstractions.Interfaces;
using System.Threading.Tasks;

namespace ImageResolver.BusinessLogic.AuthorizationToken.ECR;

public sealed class AwsEcrClientWrapper : IAwsEcrClientWrapper
{
    private readonly AmazonECRClient _awsEcrClient;

    public AwsEcrClientWrapper(IExtendedLogger logger)
    {
        try
        {
            _awsEcrClient = new AmazonECRClient();
        }
        catch (AmazonClientException)
        {
            _awsEcrClient = null;
            logger.Warning("AWS config and/or credentials are not configured correctly.");
        }
    }

    public bool AwsEcrClientIsNull()
    {
        return _awsEcrClient is null;
    }

    public async Task<GetAuthorizationTokenResponse> GetAuthorizationTokenAsync(GetAuthorizationTokenRequest request)
    {
        return await _awsEcrClient.GetAuthorizationTokenAsync(request);
    }
}
