/*
 * Holds proxy settings set at run time; GetProxySettings returns null until SetProxySettings is
 * called.
 */
using ImageResolver.Domain.Proxy;

namespace ImageResolver.BusinessLogic.HttpRequests;

public sealed class ProxySettingsProvider : IProxySettingsProvider
{
    private ProxySettings _proxySettings;

    public void SetProxySettings(ProxySettings proxySettings)
    {
        _proxySettings = proxySettings;
    }

    public ProxySettings GetProxySettings() => _proxySettings;
}
