/*
 * Runs RestSharp requests through a new client on each call, with the configured proxy applied.
 * Because no client is reused, the basic-authentication overload affects only its own request.
 */
using RestSharp;
using RestSharp.Authenticators;

namespace ImageResolver.BusinessLogic.HttpRequests;

public sealed class RestClient : IRestClient
{
    private readonly IClientProxyService _clientProxyService;

    public RestClient(IClientProxyService clientProxyService)
    {
        _clientProxyService = clientProxyService;
    }

    public IRestResponse Execute(IRestRequest request) => CreateClient().Execute(request);

    public Task<IRestResponse> ExecuteAsync(IRestRequest request) => CreateClient().ExecuteAsync(request);

    public Task<IRestResponse> ExecuteAsync(IRestRequest request, string username, string password)
    {
        var client = CreateClient();
        client.Authenticator = new HttpBasicAuthenticator(username, password);
        return client.ExecuteAsync(request);
    }

    private RestSharp.RestClient CreateClient()
    {
        var client = new RestSharp.RestClient();
        var proxy = _clientProxyService.GetClientProxy();
        // With no proxy configured, the client keeps RestSharp's default proxy handling.
        if (proxy != null)
        {
            client.Proxy = proxy;
        }

        return client;
    }
}
