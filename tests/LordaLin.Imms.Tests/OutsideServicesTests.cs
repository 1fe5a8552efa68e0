using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Duende.IdentityModel.OidcClient.Browser;
using ImmsServer;
using LordaLin.Imms.Client;
using LordaLin.Imms.Utilities.RemoteDrawings;
using LordaLin.Imms.Utilities.RemoteDrawings.AutodeskAcc;
using LordaLin.Imms.Utilities.RemoteDrawings.SharePoint;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace LordaLin.Imms.Tests;

/// <summary>
/// The jobs that reach outside services, through the client's own code, against the stand-ins that
/// the ImmsServer stand-in serves on this machine: single sign-on (OAuthProvider with OidcClient),
/// and a remote drawing listed and downloaded by the ACC and SharePoint connectors.
/// </summary>
public class OutsideServicesTests : IClassFixture<OutsideServicesTests.StandInServer>
{
    private readonly StandInServer server;

    public OutsideServicesTests(StandInServer server) => this.server = server;

    /// <summary>The stand-in on free ports; the APS SDK's base address setting points at it.</summary>
    public sealed class StandInServer : IAsyncLifetime
    {
        public WebApplication App { get; private set; }
        public Uri Address { get; private set; }

        public async Task InitializeAsync()
        {
            App = StandIn.Build(["--Port=0", "--HttpsPort=0"]);
            await App.StartAsync();
            Address = StandIn.Address(App);
            Environment.SetEnvironmentVariable(Autodesk.SDKManager.SDKManager.BaseAddressSetting, Address.OriginalString);
        }

        public async Task DisposeAsync() => await App.DisposeAsync();

        /// <summary>
        /// What the connectors reach by their outside host names (developer.api.autodesk.com,
        /// graph.microsoft.com, *.sharepoint.com) this machine resolves to the stand-in, whose
        /// certificate it trusts — as a hosts entry and a trusted certificate would.
        /// </summary>
        public HttpClient OutsideHttpClient()
        {
            Uri https = StandIn.HttpsAddress(App);
            string thumbprint = App.Services.GetRequiredService<X509Certificate2>().Thumbprint;
            return new HttpClient(new SocketsHttpHandler
            {
                AllowAutoRedirect = false,
                ConnectCallback = async (_, ct) =>
                {
                    var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
                    await socket.ConnectAsync(https.Host, https.Port, ct);
                    return new NetworkStream(socket, ownsSocket: true);
                },
                SslOptions = new SslClientAuthenticationOptions
                {
                    RemoteCertificateValidationCallback = (_, certificate, _, _) => certificate?.GetCertHashString() == thumbprint,
                },
            });
        }
    }

    /// <summary>The platform's OAuthProvider (as WpfOAuthProvider), with the zenvivan:// hand-back.</summary>
    private sealed class DesktopOAuthProvider(IOAuthSecureStorage storage, Func<IBrowser> browser)
        : OAuthProvider("zenvivan://oauth2redirect/", LoginParametersClientType.Windows, storage, browser);

    /// <summary>The system browser's part: opens the start URL and hands back where the provider redirects.</summary>
    private sealed class DrivenBrowser : OAuthBrowser
    {
        protected override async Task<bool> OpenBrowserAsync(BrowserOptions options, TaskCompletionSource<BrowserResult> tcs, CancellationToken ct)
        {
            using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            using var response = await http.GetAsync(options.StartUrl, ct);
            if (response.Headers.Location is not Uri redirect)
                return false;
            OnBrowserRedirect(redirect);
            return true;
        }
    }

    private static LoginParameters SsoLogin(string accessToken = null, string idToken = null) => new()
    {
        Provider = "SSO", ProviderType = AuthenticationType.OpenidConnect, OidcRedirectUri = "zenvivan://oauth2redirect/",
        ClientType = LoginParametersClientType.Windows, OidcAccessToken = accessToken, OidcIDToken = idToken,
    };

    [Fact]
    public async Task SingleSignOnLogsTheProvidersUserInThroughTheIdentityProvider()
    {
        ImmsClient client = new ImmsClientFactory().NewImmsClient(server.Address);
        using var challenge = await client.Authentication.Login(SsoLogin());
        Assert.False(challenge.Content.Success);
        var parameters = JsonSerializer.Deserialize<OAuthParameterModel>(challenge.Content.RedirectParametersJSON);

        var storage = new InMemoryOAuthStorage();
        var provider = new DesktopOAuthProvider(storage, () => new DrivenBrowser());
        var result = await provider.LoginUserAsync(server.Address, parameters);

        Assert.False(result.IsError, result.Error);
        Assert.Equal("ssotech", result.User.FindFirst("sub")?.Value);
        string sid = server.Address.Authority;
        using var login = await client.Authentication.Login(SsoLogin(await storage.GetAccessTokenAsync(sid), await storage.GetIdTokenAsync(sid)));
        Assert.True(login.Content.Success);
        Assert.Equal("ssotech", login.Content.Entity.Name);
        using (var alive = await client.Authentication.Test())
            Assert.Equal(HttpStatusCode.OK, alive.StatusCode);
    }

    [Fact]
    public async Task RefreshRebuildsTheStoredClientAndItsNewAccessTokenOpensASession()
    {
        var storage = new InMemoryOAuthStorage();
        var provider = new DesktopOAuthProvider(storage, () => new DrivenBrowser());
        ImmsClient client = new ImmsClientFactory().NewImmsClient(server.Address);
        using var challenge = await client.Authentication.Login(SsoLogin());
        var first = await provider.LoginUserAsync(server.Address, JsonSerializer.Deserialize<OAuthParameterModel>(challenge.Content.RedirectParametersJSON));
        Assert.False(first.IsError, first.Error);

        var refreshed = await provider.RefreshAccessTokenAsync(server.Address);

        Assert.False(refreshed.IsError, refreshed.Error);
        Assert.NotEqual(first.AccessToken, refreshed.AccessToken);
        Assert.Equal(refreshed.RefreshToken, await storage.GetRefreshTokenAsync(server.Address.Authority));
        using var login = await client.Authentication.Login(SsoLogin(await storage.GetAccessTokenAsync(server.Address.Authority)));
        Assert.True(login.Content.Success);
        // A refused refresh (the replaced token is spent) reports the error and keeps the stored access token.
        await storage.SaveRefreshTokenAsync(server.Address.Authority, first.RefreshToken);
        Assert.True((await provider.RefreshAccessTokenAsync(server.Address)).IsError);
        Assert.Equal(refreshed.AccessToken, await storage.GetAccessTokenAsync(server.Address.Authority));
    }

    /// <summary>The instance setting the server sends, where the connectors' client ids come from.</summary>
    private async Task<InstanceSetting_MDTO> ServedInstanceSetting()
    {
        ImmsClient client = new ImmsClientFactory().NewImmsClient(server.Address);
        using var login = await client.Authentication.Login(new LoginParameters { Username = "tech", Password = "tech-pass", Provider = "Internal" });
        using var settings = await client.InstanceSetting.AllEntities();
        return Assert.Single(settings.Content.Data);
    }

    [Fact]
    public async Task AccDrawingIsListedAndDownloadedByTheAccConnector()
    {
        RemoteDrawing drawing = server.App.Services.GetRequiredService<RemoteDrawingStore>().Drawings[0];
        InstanceSetting_MDTO instance = await ServedInstanceSetting();
        var configuration = RemoteDrawingProviderConfigurationResolver.Resolve(new AutodeskAccRemoteDrawingSettings { Enabled = true, ClientId = instance.AutodeskClientId });
        Assert.True(configuration.IsSuccess, configuration.ErrorMessage);
        var connector = new AutodeskAccRemoteDrawingConnector(configuration.Configuration, new AutodeskAccDataManagementClientFactory(),
            new AutodeskAccRemoteDrawingAuthorizationService(), server.OutsideHttpClient(), TimeSpan.Zero);
        var link = new Uri($"https://developer.api.autodesk.com/data/v1/projects/{drawing.Project}/versions/{Uri.EscapeDataString(drawing.Version)}?format=splnx");
        Assert.True(connector.CanHandle(link));

        using var result = await connector.DownloadAsync(link, new RemoteDrawingToken("aps-access-token"));

        Assert.True(result.IsSuccess, $"{result.ErrorCode} {result.StatusCode}");
        Assert.Equal(drawing.Bytes, ((MemoryStream)result.Stream).ToArray());
    }

    [Fact]
    public async Task SharePointDrawingIsFoundByItsShareLinkAndDownloadedByTheSharePointConnector()
    {
        RemoteDrawing drawing = server.App.Services.GetRequiredService<RemoteDrawingStore>().Drawings[0];
        InstanceSetting_MDTO instance = await ServedInstanceSetting();
        var configuration = RemoteDrawingProviderConfigurationResolver.ResolveSharePoint(instance.MicrosoftClientId, instance.MicrosoftTenant, new Uri(drawing.ShareLink).Host);
        Assert.True(configuration.IsSuccess, configuration.ErrorMessage);
        var connector = new SharePointRemoteDrawingConnector(configuration.Configuration, server.OutsideHttpClient());
        var link = new Uri(drawing.ShareLink);
        Assert.True(connector.CanHandle(link));

        using var result = await connector.DownloadAsync(link, new RemoteDrawingToken("graph-access-token"));

        Assert.True(result.IsSuccess, $"{result.ErrorCode} {result.StatusCode}");
        Assert.Equal(drawing.Bytes, ((MemoryStream)result.Stream).ToArray());
    }
}
