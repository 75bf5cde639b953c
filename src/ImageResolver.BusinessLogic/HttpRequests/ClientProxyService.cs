using System.Net;

namespace ImageResolver.BusinessLogic.HttpRequests;

public sealed class ClientProxyService : IClientProxyService
{
    private readonly IProxySettingsProvider _proxySettingsProvider;

    public ClientProxyService(IProxySettingsProvider proxySettingsProvider)
    {
        _proxySettingsProvider = proxySettingsProvider;
    }

    public WebProxy GetClientProxy()
    {
        var settings = _proxySettingsProvider.GetProxySettings();
        if (string.IsNullOrWhiteSpace(settings?.Host))
        {
            return null;
        }

        var address = settings.Host.Contains("://") ? settings.Host : "http://" + settings.Host;
        var proxy = new WebProxy(string.IsNullOrWhiteSpace(settings.Port) ? address : $"{address}:{settings.Port}");
        // Credentials are attached only when a user name is given.
        if (!string.IsNullOrWhiteSpace(settings.User))
        {
            proxy.Credentials = new NetworkCredential(settings.User, settings.Password);
        }

        return proxy;
    }
}
