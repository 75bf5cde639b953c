// Stand-in for the maker's Peldera.MicroserviceCommunication.ApiClient library: keeps the REST client adapters it is given.
using RestSharp;

namespace Peldera.MicroserviceCommunication.ApiClient
{
    public interface IMicroserviceRestClientStateProvider
    {
        MicroserviceRestClientState GetState();
    }

    public sealed class MicroserviceRestClientState
    {
        public IMicroserviceRestClientStateProvider Provider { get; }
        public List<Func<IRestClient, IRestClient>> RestClientAdapters { get; } = new();

        public MicroserviceRestClientState(IMicroserviceRestClientStateProvider provider)
        {
            Provider = provider;
        }
    }
}

namespace Peldera.MicroserviceCommunication.ApiClient.MicroserviceRestClientStateProviderExtensions
{
    public static class MicroserviceRestClientStateExtensions
    {
        public static IMicroserviceRestClientStateProvider AddRestClientAdapter(this MicroserviceRestClientState state, Func<IRestClient, IRestClient> adapter)
        {
            state.RestClientAdapters.Add(adapter);
            return state.Provider;
        }
    }
}
