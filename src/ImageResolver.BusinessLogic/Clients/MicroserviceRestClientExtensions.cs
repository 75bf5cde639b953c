/*
 * Adds an extension method that switches microservice REST clients to Newtonsoft.Json
 * serialization by registering a RestSharp client adapter on the provider's state.
 */
using Peldera.MicroserviceCommunication.ApiClient;
using Peldera.MicroserviceCommunication.ApiClient.MicroserviceRestClientStateProviderExtensions;
using RestSharp.Serializers.NewtonsoftJson;

namespace ImageResolver.BusinessLogic.Clients;

public static class MicroserviceRestClientExtensions
{
    public static IMicroserviceRestClientStateProvider UseNewtonsoftJson(this IMicroserviceRestClientStateProvider microserviceRestClientStateProvider)
    {
        return microserviceRestClientStateProvider.GetState().AddRestClientAdapter(c => c.UseNewtonsoftJson());
    }
}
