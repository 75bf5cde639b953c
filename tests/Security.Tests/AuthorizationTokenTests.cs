/*
 * Checks how registry authorization tokens are obtained: DockerAuthorizationToken is built with
 * the real Docker Hub and AWS ECR generators. The Docker Hub generator talks to a fake sign-in
 * client that records each call and answers with a chosen status. The tests cover caching and
 * forced refresh of Docker Hub tokens, the exceptions for refusals and for unhandled registry
 * kinds, and ECR tokens drawn from AWS environment credentials. A last test runs the HTTP rest
 * client against a one-request loopback server, once directly to see the Basic header and once
 * through a proxy pointing at that server.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Amazon.ECR;
using ImageResolver.BusinessLogic.AuthorizationToken;
using ImageResolver.BusinessLogic.AuthorizationToken.DockerHub;
using ImageResolver.BusinessLogic.AuthorizationToken.ECR;
using ImageResolver.BusinessLogic.HttpRequests;
using ImageResolver.Domain.Proxy;
using ImageResolver.Domain.Registry;
using Peldera.Logging.Abstractions.Interfaces;
using RestSharp;
using HttpRestClient = ImageResolver.BusinessLogic.HttpRequests.RestClient;
using IHttpRestClient = ImageResolver.BusinessLogic.HttpRequests.IRestClient;

namespace Security.Tests;

public class AuthorizationTokenTests
{
    /// <summary>
    /// One console logger, shared by every generator the tests build.
    /// </summary>
    private static readonly IExtendedLogger Logger = new ConsoleLogger();

    /// <summary>
    /// Hands the Docker Hub generator the username and token that Tokens was given.
    /// </summary>
    private sealed class DockerHubConfiguration(string username, string token) : IDockerHubConfiguration
    {
        public string DockerhubUsername { get; set; } = username;
        public string DockerhubToken { get; set; } = token;
    }

    // Stands in for the Docker Hub sign-in service: answers every request with the status given and counts the calls.
    private sealed class DockerHubSignIn(HttpStatusCode status) : IHttpRestClient
    {
        /// <summary>
        /// One entry per request, written as username@resource, so tests can count sign-ins and see
        /// where each went.
        /// </summary>
        public List<string> Calls { get; } = new();
        /// <summary>
        /// The synchronous call throws, so a test fails outright if the code under test takes that
        /// path.
        /// </summary>
        public IRestResponse Execute(IRestRequest request) => throw new NotSupportedException();
        public Task<IRestResponse> ExecuteAsync(IRestRequest request) => ExecuteAsync(request, "", "");

        public Task<IRestResponse> ExecuteAsync(IRestRequest request, string username, string password)
        {
            Calls.Add(username + "@" + request.Resource);
            // The token number is the call count at answer time, so the first sign-in yields
            // token-1 and the second token-2, which lets a test tell a reused token from a fresh
            // one; $$ makes single braces literal JSON.
            return Task.FromResult<IRestResponse>(new RestResponse { StatusCode = status, Content = $$"""{"access_token":"token-{{Calls.Count}}"}""" });
        }
    }

    /// <summary>
    /// Builds the real token service around the given fake. When user and password are left out,
    /// the refusal test expects a different error text than when a user is set.
    /// </summary>
    private static DockerAuthorizationToken Tokens(IHttpRestClient signIn, string user = "", string password = "") =>
        new(new DockerHubAuthorizationTokenGenerator(signIn, new DockerHubConfiguration(user, password), Logger),
            new AwsEcrAuthorizationTokenGenerator(new AwsEcrClientWrapper(Logger), Logger));

    [Fact]
    public async Task ADockerHubTokenIsFetchedOnceAndReusedUntilRetry()
    {
        var signIn = new DockerHubSignIn(HttpStatusCode.OK);
        var tokens = Tokens(signIn, "user", "secret");
        var alpine = new ContainerRegistryInfoDto(ContainerRegistry.DockerHub, "library/alpine");

        // Both unforced calls must give token-1; had the second call signed in again it would read
        // token-2, since the tuple evaluates its awaits left to right.
        Assert.Equal(("Bearer", "token-1"), ((await tokens.GetAuthorizationToken(alpine)).Type, (await tokens.GetAuthorizationToken(alpine)).Token));
        // retry: true passes over the kept token and signs in again, the second and last call the
        // fake sees.
        Assert.Equal("token-2", (await tokens.GetAuthorizationToken(alpine, retry: true)).Token);
        Assert.Equal(2, signIn.Calls.Count);
        // The first sign-in used the configured username against Docker Hub's token endpoint.
        Assert.Equal("user@https://auth.docker.io/token", signIn.Calls[0]);
    }

    [Fact]
    public async Task DockerHubRefusalsThrowAndOtherRegistriesAreServedByTheirKind()
    {
        var alpine = new ContainerRegistryInfoDto(ContainerRegistry.DockerHub, "library/alpine");
        // A 401 with a username set is reported as a permissions problem.
        var denied = await Assert.ThrowsAsync<WebException>(() => Tokens(new DockerHubSignIn(HttpStatusCode.Unauthorized), "user", "secret").GetAuthorizationToken(alpine));
        Assert.Contains("does not have permissions", denied.Message);
        // The same 401 without credentials gives a message carrying the raw status instead.
        var anonymous = await Assert.ThrowsAsync<WebException>(() => Tokens(new DockerHubSignIn(HttpStatusCode.Unauthorized)).GetAuthorizationToken(alpine));
        Assert.Contains("StatusCode: Unauthorized", anonymous.Message);
        // A 429 also surfaces as a WebException rather than a token.
        await Assert.ThrowsAsync<WebException>(() => Tokens(new DockerHubSignIn(HttpStatusCode.TooManyRequests)).GetAuthorizationToken(alpine));

        var tokens = Tokens(new DockerHubSignIn(HttpStatusCode.OK));
        // A private registry gets no token (null), while the Unknown registry kind is not handled
        // and throws.
        Assert.Null(await tokens.GetAuthorizationToken(new ContainerRegistryInfoDto(ContainerRegistry.Private, "app", "reg.example.test")));
        await Assert.ThrowsAsync<NotImplementedException>(() => tokens.GetAuthorizationToken(new ContainerRegistryInfoDto(ContainerRegistry.Unknown, "app")));
    }

    [Fact]
    public async Task AwsEcrTokensNeedCredentials()
    {
        var ecr = new ContainerRegistryInfoDto(ContainerRegistry.AwsEcr, "team/api", "123456789012.dkr.ecr.eu-west-1.amazonaws.com");
        // Clearing the key first keeps the failure independent of whatever the machine's
        // environment holds.
        Environment.SetEnvironmentVariable("AWS_ACCESS_KEY_ID", null);
        await Assert.ThrowsAsync<AmazonECRException>(() => Tokens(new DockerHubSignIn(HttpStatusCode.OK)).GetAuthorizationToken(ecr));

        // Environment variables are process-wide, so the finally block clears both again for tests
        // that run later.
        Environment.SetEnvironmentVariable("AWS_ACCESS_KEY_ID", "AKIDEXAMPLE");
        Environment.SetEnvironmentVariable("AWS_SECRET_ACCESS_KEY", "secret");
        try
        {
            var token = await Tokens(new DockerHubSignIn(HttpStatusCode.OK)).GetAuthorizationToken(ecr);
            // The ECR token is Basic, and its Base64 payload decodes to AWS: followed by the
            // access key id set above.
            Assert.Equal(("Basic", "AWS:AKIDEXAMPLE"), (token.Type, Encoding.UTF8.GetString(Convert.FromBase64String(token.Token))));
        }
        finally
        {
            Environment.SetEnvironmentVariable("AWS_ACCESS_KEY_ID", null);
            Environment.SetEnvironmentVariable("AWS_SECRET_ACCESS_KEY", null);
        }
    }

    // A one-request HTTP server on loopback that answers 200 and hands back the request line and headers it got.
    private static (int Port, Task<string> Request) ServeOnce()
    {
        // Port 0 lets the OS pick a free port, read back from LocalEndpoint once Start has bound
        // it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var request = Task.Run(async () =>
        {
            using var client = await listener.AcceptTcpClientAsync();
            // Stopping right after the first accept limits the server to a single connection.
            listener.Stop();
            var stream = client.GetStream();
            var reader = new StreamReader(stream, Encoding.ASCII);
            var head = new StringBuilder();
            // Reads header lines up to the blank line that ends them; any request body is left
            // unread.
            for (var line = await reader.ReadLineAsync(); !string.IsNullOrEmpty(line); line = await reader.ReadLineAsync()) head.AppendLine(line);
            // Content-Length 2 matches the body ok, and Connection: close tells the client not to
            // reuse the socket.
            await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nok"));
            return head.ToString();
        });
        return (((IPEndPoint)listener.LocalEndpoint).Port, request);
    }

    [Fact]
    public async Task RestClientSendsBasicAuthenticationAndGoesThroughTheProxy()
    {
        var (port, request) = ServeOnce();
        var client = new HttpRestClient(new ClientProxyService(new ProxySettingsProvider()));
        // Sends to an absolute URI on the loopback port, using the username and password overload
        // that the sign-in fake also implements.
        var response = await client.ExecuteAsync(new RestRequest(new Uri($"http://127.0.0.1:{port}/token")), "user", "secret");
        Assert.Equal((HttpStatusCode.OK, "ok"), (response.StatusCode, response.Content));
        // Awaiting request waits until the server has read the whole head, so the check sees every
        // header; the expected value is Base64 of user:secret.
        Assert.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("user:secret")), await request);

        (port, request) = ServeOnce();
        var proxySettings = new ProxySettingsProvider();
        // The proxy points at a fresh one-request server, so the target host is never contacted;
        // .test is a reserved name that does not resolve.
        proxySettings.SetProxySettings(new ProxySettings { Host = "127.0.0.1", Port = port.ToString() });
        var proxied = new HttpRestClient(new ClientProxyService(proxySettings)).Execute(new RestRequest(new Uri("http://registry.example.test/v2/")));
        Assert.Equal(HttpStatusCode.OK, proxied.StatusCode);
        // A proxy receives the absolute URI in the request line, so a request line starting this
        // way shows the request went through the proxy.
        Assert.StartsWith("GET http://registry.example.test/v2/ HTTP/1.1", await request);
    }
}
