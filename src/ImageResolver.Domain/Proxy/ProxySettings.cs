/*
 * Proxy connection settings: host, a port held as a string, user name and password.
 */
namespace ImageResolver.Domain.Proxy;

public sealed class ProxySettings
{
    public string Host { get; set; }
    public string Port { get; set; }
    public string User { get; set; }
    public string Password { get; set; }
}
