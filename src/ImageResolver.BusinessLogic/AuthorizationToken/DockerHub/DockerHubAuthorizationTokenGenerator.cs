/*
 * Asks the Docker Hub token service for a pull-scoped bearer token for one repository. It builds
 * the query from a fixed service name and a URL-encoded scope of the form repository, image, pull.
 * It sends the request with the configured username and token when both are non-blank, and
 * anonymously otherwise. Any reply other than OK becomes a WebException. The parsed access_token
 * is wrapped in a DockerAuthorizationTokenDto with the Bearer scheme.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.Web;
using Peldera.Logging.Abstractions.Interfaces;
using Newtonsoft.Json;
using RestSharp;

namespace ImageResolver.BusinessLogic.AuthorizationToken.DockerHub;

public sealed class DockerHubAuthorizationTokenGenerator : IDockerHubAuthorizationTokenGenerator
{
    private readonly HttpRequests.IRestClient _httpClient;
    private readonly IDockerHubConfiguration _dockerhubConfig;
    private readonly IExtendedLogger _logger;

    public DockerHubAuthorizationTokenGenerator(HttpRequests.IRestClient httpClient, IDockerHubConfiguration dockerhubConfig, IExtendedLogger logger)
    {
        _httpClient = httpClient;
        _dockerhubConfig = dockerhubConfig;
        _logger = logger;
    }

    public async Task<DockerAuthorizationTokenDto> GenerateDockerHubAuthorizationToken(string image)
    {
        var service = "registry.docker.io";
        // Example: image "library/nginx" gives the scope "repository:library/nginx:pull", which
        // UrlEncode turns into "repository%3alibrary%2fnginx%3apull".
        var scope = string.Join(':', ["repository", image, "pull"]);
        var queryParams = $"service={service}&scope={HttpUtility.UrlEncode(scope)}";
        var url = new Uri("https://auth.docker.io/token?" + queryParams);

        _logger.Info($"Get access token for {image}");

        var restRequest = new RestRequest(url);

        var useAuthentication = !string.IsNullOrWhiteSpace(_dockerhubConfig.DockerhubUsername) &&
                                !string.IsNullOrWhiteSpace(_dockerhubConfig.DockerhubToken);

        IRestResponse response;
        if (useAuthentication)
        {
            _logger.Info($"Using {_dockerhubConfig.DockerhubUsername} to generate access token");
            response = await _httpClient.ExecuteAsync(restRequest, _dockerhubConfig.DockerhubUsername,
                _dockerhubConfig.DockerhubToken);
        }
        else
        {
            _logger.Warning("DockerhubUsername or DockerhubToken was not configured, rate limits are applied for anonymous requests");
            response = await _httpClient.ExecuteAsync(restRequest);
        }

        // A 401 sent with credentials gets its own message that names the user. An anonymous 401
        // falls through to the generic error below.
        if (response.StatusCode == HttpStatusCode.Unauthorized && useAuthentication)
        {
            throw new WebException($"The user {_dockerhubConfig.DockerhubUsername} does not have permissions to get a token");
        }

        if (response.StatusCode != HttpStatusCode.OK)
        {
            throw new WebException($"Could not retrieve bearer token for imageName: {image}. StatusCode: {response.StatusCode}");
        }

        // A JSON null body, or a body without access_token, gives an empty token instead of an
        // exception.
        var token = JsonConvert.DeserializeObject<BearerTokenDto>(response.Content)?.AccessToken ?? string.Empty;

        return new DockerAuthorizationTokenDto("Bearer", token);
    }
}
