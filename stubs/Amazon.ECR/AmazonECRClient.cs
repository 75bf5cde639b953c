// Stand-in for AWSSDK.ECR (not served; AWSSDK.Core is): the ECR sign-in service. It takes credentials from the
// environment only, never from the SDK's default chain (which probes the instance-metadata address).
using System.Net;
using Amazon.ECR.Model;
using Amazon.Runtime;

namespace Amazon.ECR
{
    public class AmazonECRException : AmazonServiceException
    {
        public AmazonECRException(string message) : base(message)
        {
        }
    }

    public class AmazonECRClient
    {
        private readonly string _accessKeyId;

        public AmazonECRClient()
        {
            _accessKeyId = Environment.GetEnvironmentVariable("AWS_ACCESS_KEY_ID");
            if (string.IsNullOrWhiteSpace(_accessKeyId) || string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("AWS_SECRET_ACCESS_KEY")))
            {
                throw new AmazonClientException("Unable to find AWS credentials in the environment.");
            }
        }

        // The token is what docker expects: base64 of "AWS:<password>", here made from the access key found.
        public Task<GetAuthorizationTokenResponse> GetAuthorizationTokenAsync(GetAuthorizationTokenRequest request)
        {
            var token = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("AWS:" + _accessKeyId));
            return Task.FromResult(new GetAuthorizationTokenResponse
            {
                HttpStatusCode = HttpStatusCode.OK,
                AuthorizationData = [new AuthorizationData { AuthorizationToken = token }]
            });
        }
    }
}

namespace Amazon.ECR.Model
{
    public class GetAuthorizationTokenRequest : AmazonWebServiceRequest
    {
    }

    public class GetAuthorizationTokenResponse : AmazonWebServiceResponse
    {
        public List<AuthorizationData> AuthorizationData { get; set; } = new();
    }

    public class AuthorizationData
    {
        public string AuthorizationToken { get; set; }
    }
}
