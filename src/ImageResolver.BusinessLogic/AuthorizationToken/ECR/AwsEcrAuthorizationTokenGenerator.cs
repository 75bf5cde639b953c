/*
 * Gets an AWS ECR authorization token through IAwsEcrClientWrapper and returns it with the Basic
 * scheme. It fails at once when the wrapper holds no client. Otherwise it sends a default token
 * request, rejects a status other than OK and empty authorization data, and takes the first
 * entry's token. Failures inside the try block are logged as warnings and rethrown unchanged.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Amazon.ECR.Model;
using Peldera.Logging.Abstractions.Interfaces;

namespace ImageResolver.BusinessLogic.AuthorizationToken.ECR;

public sealed class AwsEcrAuthorizationTokenGenerator : IAwsEcrAuthorizationTokenGenerator
{
    private readonly IAwsEcrClientWrapper _awsEcrClientWrapper;
    private readonly IExtendedLogger _logger;

    public const string ErrorMessageEcrClientNull =
        "Unable to generate AWS ECR authorization token, because AWS config and/or credentials are not configured correctly.";

    public const string ErrorMessageGetEcrToken = "Could not get AWS ECR authorization token. StatusCode: {0}";
    public const string ErrorMessageEcrTokenEmpty = "Could not get AWS ECR authorization token. Response empty.";

    public AwsEcrAuthorizationTokenGenerator(IAwsEcrClientWrapper awsEcrClientWrapper, IExtendedLogger logger)
    {
        _awsEcrClientWrapper = awsEcrClientWrapper;
        _logger = logger;
    }

    public async Task<DockerAuthorizationTokenDto> GenerateAwsEcrAuthorizationToken()
    {
        // This check runs before any request because the wrapper keeps a null client when building
        // the SDK client failed.
        if (_awsEcrClientWrapper.AwsEcrClientIsNull())
        {
            throw new Amazon.ECR.AmazonECRException(ErrorMessageEcrClientNull);
        }

        try
        {
            _logger.Info("Get AWS ECR authorization token");

            var getAuthorizationTokenRequest = new GetAuthorizationTokenRequest();
            var getAuthorizationTokenResponse = await _awsEcrClientWrapper.GetAuthorizationTokenAsync(getAuthorizationTokenRequest);

            if (getAuthorizationTokenResponse.HttpStatusCode != HttpStatusCode.OK)
            {
                throw new Amazon.ECR.AmazonECRException(string.Format(ErrorMessageGetEcrToken,
                    getAuthorizationTokenResponse.HttpStatusCode));
            }

            if (getAuthorizationTokenResponse.AuthorizationData.Count == 0)
            {
                throw new Amazon.ECR.AmazonECRException(ErrorMessageEcrTokenEmpty);
            }

            // Only the first authorization data entry is used. ECR returns this token as base64 of
            // user:password, which fits the Basic scheme.
            var token = getAuthorizationTokenResponse.AuthorizationData[0].AuthorizationToken;

            return new DockerAuthorizationTokenDto("Basic", token);
        }
        catch (Amazon.ECR.AmazonECRException amazonECRException)
        {
            _logger.Warning(amazonECRException.Message);
            // A bare throw keeps the original stack trace. The missing-client exception thrown
            // before the try block is not logged by these handlers.
            throw;
        }
        catch (Exception exception)
        {
            _logger.Warning(exception.Message);
            throw;
        }
    }
}
