/*
 * Supplies a WebProxy for HTTP clients; ProxyType lists the two schemes, HTTP and HTTPS.
 */
using System.Net;
using ImageResolver.Domain.Proxy;

namespace ImageResolver.BusinessLogic.HttpRequests
{
    public interface IClientProxyService
    {
        WebProxy GetClientProxy();
    }

    public enum ProxyType
    {
        HTTP,
        HTTPS
    }
}
