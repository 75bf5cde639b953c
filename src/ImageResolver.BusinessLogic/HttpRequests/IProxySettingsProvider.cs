/*
 * Exposes a setter and a getter for a ProxySettings value.
 */
using ImageResolver.Domain.Proxy;

namespace ImageResolver.BusinessLogic.HttpRequests
{
    public interface IProxySettingsProvider
    {
        void SetProxySettings(ProxySettings proxySettings);
        ProxySettings GetProxySettings();
    }
}
