/*
 * Wraps RestSharp execution: one synchronous call and two async calls, the second of which takes a
 * username and password.
 */
using RestSharp;
using System.Threading.Tasks;

namespace ImageResolver.BusinessLogic.HttpRequests
{
    public interface IRestClient
    {
        IRestResponse Execute(IRestRequest request);
        Task<IRestResponse> ExecuteAsync(IRestRequest request);
        Task<IRestResponse> ExecuteAsync(IRestRequest request, string username, string password);
    }
}
