/*
 * Exercises the client's sign-on, feedback and remote-drawing code against an ImmsServer app that
 * the StandInServer fixture starts once per class, on free ports on this machine. The sign-on
 * tests take the challenge from the server's login endpoint and hand its parameters to an
 * OAuthProvider whose browser follows one redirect. They then log in with the tokens the provider
 * stored. The drawing tests give the connectors an HttpClient that sends every host name to the
 * server's HTTPS port and accepts only that server's certificate. LocalStore builds a fresh
 * database and user session in the per-test folder, which Dispose deletes after clearing SQLite
 * pools.
 */
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Duende.IdentityModel.OidcClient.Browser;
using ImmsServer;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Utilities.RemoteDrawings;
using LordaLin.Imms.Utilities.RemoteDrawings.AutodeskAcc;
using LordaLin.Imms.Utilities.RemoteDrawings.SharePoint;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using LordaLin.Imms.Actions.Network;
using OAuthBrowser = LordaLin.Imms.Client.OAuthBrowser;
using JobState = LordaLin.Imms.Services.JobState;
using Task = System.Threading.Tasks.Task;

namespace LordaLin.Imms.Tests;

/// <summary>
/// The jobs that reach outside services, through the client's own code, against the stand-ins that
/// the ImmsServer stand-in serves on this machine: single sign-on (OAuthProvider with OidcClient),
/// feedback sent to the issue tracker through the feedback queue, and a remote drawing listed and
/// downloaded by the ACC and SharePoint connectors, into the local store.
/// </summary>
[Collection(nameof(OutsideServicesTests))]
public class OutsideServicesTests : IClassFixture<OutsideServicesTests.StandInServer>, IDisposable
{
    private readonly StandInServer server;
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own temporary folder for its
    /// database and session files.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory("imms-outside-").FullName;

    public OutsideServicesTests(StandInServer server) => this.server = server;

    public void Dispose()
    {
        // Pooled SQLite connections can keep the database files open, and deleting the folder
        // could then fail.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        Directory.Delete(folder, recursive: true);
    }

    /// <summary>The stand-in on free ports; the APS SDK's base address setting points at it.</summary>
    public sealed class StandInServer : IAsyncLifetime
    {
        public WebApplication App { get; private set; }
        public Uri Address { get; private set; }

        public async Task InitializeAsync()
        {
            // Port 0 lets the operating system choose free HTTP and HTTPS ports; Address reads
            // back the ones bound after start.
            App = StandIn.Build(["--Port=0", "--HttpsPort=0"]);
            await App.StartAsync();
            Address = StandIn.Address(App);
            // This is process-wide and never reset here, so SDK clients created later in the
            // process also use this server's address.
            Environment.SetEnvironmentVariable(Autodesk.SDKManager.SDKManager.BaseAddressSetting, Address.OriginalString);
            // Wraps the current essentials, so device info and file system come from
            // WindowsDesktop and everything else falls through to the previous provider.
            Imms.App.Essentials = new WindowsDesktop(Imms.App.Essentials);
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
                    // The requested host and port are ignored: every connection dials the server's
                    // HTTPS endpoint, while the request keeps its original host name.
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
        /// <summary>
        /// Makes one GET to the start URL without following redirects and reports the Location
        /// header as where the browser was sent; a response without one means the login did not
        /// finish, and false is returned.
        /// </summary>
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

    /// <summary>
    /// Without tokens the login is a challenge carrying the OIDC redirect parameters; with the
    /// tokens the provider stored, it opens a session.
    /// </summary>
    private static LoginParameters SsoLogin(string accessToken = null, string idToken = null) => new()
    {
        Provider = "SSO", ProviderType = AuthenticationType.OpenidConnect, OidcRedirectUri = "zenvivan://oauth2redirect/",
        ClientType = LoginParametersClientType.Windows, OidcAccessToken = accessToken, OidcIDToken = idToken,
    };

    [Fact]
    public async Task SingleSignOnLogsTheProvidersUserInThroughTheIdentityProvider()
    {
        ImmsClient client = new ImmsClientFactory().NewImmsClient(server.Address);
        // The first login carries no tokens, so it is expected to fail and return the parameters
        // for the identity provider.
        using var challenge = await client.Authentication.Login(SsoLogin());
        Assert.False(challenge.Content.Success);
        var parameters = JsonSerializer.Deserialize<OAuthParameterModel>(challenge.Content.RedirectParametersJSON);

        var storage = new InMemoryOAuthStorage();
        var provider = new DesktopOAuthProvider(storage, () => new DrivenBrowser());
        // Runs the whole authorization flow through DrivenBrowser, and the tokens end up in
        // storage.
        var result = await provider.LoginUserAsync(server.Address, parameters);

        Assert.False(result.IsError, result.Error);
        Assert.Equal("ssotech", result.User.FindFirst("sub")?.Value);
        // Storage is keyed by the authority of the server address, its host and port.
        string sid = server.Address.Authority;
        using var login = await client.Authentication.Login(SsoLogin(await storage.GetAccessTokenAsync(sid), await storage.GetIdTokenAsync(sid)));
        Assert.True(login.Content.Success);
        Assert.Equal("ssotech", login.Content.Entity.Name);
        // A successful authentication test request shows that the login left the client with a
        // working session.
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

        // Exchanges the stored refresh token for new tokens; the new refresh token then replaces
        // the stored one, as the next assertions check.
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
        // Signs in with the internal account first, so the settings request is made within a
        // session.
        using var login = await client.Authentication.Login(new LoginParameters { Username = "tech", Password = "tech-pass", Provider = "Internal" });
        using var settings = await client.InstanceSetting.AllEntities();
        // The server is expected to hold exactly one instance setting; Single fails the test
        // otherwise.
        return Assert.Single(settings.Content.Data);
    }

    [Fact]
    public async Task AccDrawingIsListedAndDownloadedByTheAccConnector()
    {
        // The first drawing in the server's store supplies the project, version and bytes for the
        // link and the expected download.
        RemoteDrawing drawing = server.App.Services.GetRequiredService<RemoteDrawingStore>().Drawings[0];
        InstanceSetting_MDTO instance = await ServedInstanceSetting();
        // The client id comes from the served setting, so an id missing on the server shows up
        // here as a failed resolution with its message.
        var configuration = RemoteDrawingProviderConfigurationResolver.Resolve(new AutodeskAccRemoteDrawingSettings { Enabled = true, ClientId = instance.AutodeskClientId });
        Assert.True(configuration.IsSuccess, configuration.ErrorMessage);
        var connector = new AutodeskAccRemoteDrawingConnector(configuration.Configuration, new AutodeskAccDataManagementClientFactory(),
            new AutodeskAccRemoteDrawingAuthorizationService(), server.OutsideHttpClient(), TimeSpan.Zero);
        // The version id is escaped because it goes into a single path segment.
        var link = new Uri($"https://developer.api.autodesk.com/data/v1/projects/{drawing.Project}/versions/{Uri.EscapeDataString(drawing.Version)}?format=splnx");
        Assert.True(connector.CanHandle(link));

        // The access token is passed in directly, so no sign-in to the drawing provider takes
        // place in this test.
        using var result = await connector.DownloadAsync(link, new RemoteDrawingToken("aps-access-token"));

        Assert.True(result.IsSuccess, $"{result.ErrorCode} {result.StatusCode}");
        // The cast requires the connector to return a MemoryStream; its contents are compared byte
        // for byte with the stored drawing.
        Assert.Equal(drawing.Bytes, ((MemoryStream)result.Stream).ToArray());
    }

    [Fact]
    public async Task SharePointDrawingIsFoundByItsShareLinkAndDownloadedByTheSharePointConnector()
    {
        RemoteDrawing drawing = server.App.Services.GetRequiredService<RemoteDrawingStore>().Drawings[0];
        InstanceSetting_MDTO instance = await ServedInstanceSetting();
        // The SharePoint host is taken from the share link itself, so the configuration is
        // resolved for the site the link points to.
        var configuration = RemoteDrawingProviderConfigurationResolver.ResolveSharePoint(instance.MicrosoftClientId, instance.MicrosoftTenant, new Uri(drawing.ShareLink).Host);
        Assert.True(configuration.IsSuccess, configuration.ErrorMessage);
        var connector = new SharePointRemoteDrawingConnector(configuration.Configuration, server.OutsideHttpClient());
        var link = new Uri(drawing.ShareLink);
        Assert.True(connector.CanHandle(link));

        using var result = await connector.DownloadAsync(link, new RemoteDrawingToken("graph-access-token"));

        Assert.True(result.IsSuccess, $"{result.ErrorCode} {result.StatusCode}");
        Assert.Equal(drawing.Bytes, ((MemoryStream)result.Stream).ToArray());
    }

    /// <summary>
    /// The platform's device info and file system, a Windows desktop as the WPF program sets them;
    /// other essentials as they were.
    /// </summary>
    private sealed class WindowsDesktop(IMauiEssentialsProvider platform) : IMauiEssentialsProvider, IDeviceInfo, IFileSystem
    {
        /// <summary>
        /// Cache and app data both go to the system temp folder.
        /// </summary>
        public string CacheDirectory => Path.GetTempPath();
        public string AppDataDirectory => Path.GetTempPath();
        /// <summary>
        /// There is no app package on the desktop: package files never exist, and opening one
        /// throws.
        /// </summary>
        public Task<Stream> OpenAppPackageFileAsync(string filename) => throw new FileNotFoundException(filename);
        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(false);
        public IReadOnlyDictionary<Type, object> Bindings => platform.Bindings;
        /// <summary>
        /// Answers for IDeviceInfo, IFileSystem and IMauiEssentialsProvider itself, and passes
        /// every other service type to the wrapped provider.
        /// </summary>
        public T Get<T>() => this is T device ? device : platform.Get<T>();
        public string Model => "PC";
        public string Manufacturer => "PC";
        public string Name => Environment.MachineName;
        public string VersionString => Environment.OSVersion.VersionString;
        public Version Version => Environment.OSVersion.Version;
        public DevicePlatform Platform => DevicePlatform.WinUI;
        public DeviceIdiom Idiom => DeviceIdiom.Desktop;
        public Microsoft.Maui.Devices.DeviceType DeviceType => Microsoft.Maui.Devices.DeviceType.Physical;
    }

    /// <summary>The platform's connectivity: this machine is online.</summary>
    private sealed class Online : IConnectivity
    {
        /// <summary>
        /// Always reports a wired internet connection, so the network monitor treats this machine
        /// as online.
        /// </summary>
        public IEnumerable<ConnectionProfile> ConnectionProfiles => [ConnectionProfile.Ethernet];
        public NetworkAccess NetworkAccess => NetworkAccess.Internet;
        /// <summary>
        /// No change is ever raised, so the status stays online for the whole test.
        /// </summary>
        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged { add { } remove { } }
    }

    /// <summary>The signed-in user's session (as AppModel holds it), its folder under the test's.</summary>
    private sealed class SignedIn(UserSession session) : IHasUserSession
    {
        public UserProfile UserProfile => session.UserProfile;
        public UserSession UserSession => session;
    }

    /// <summary>
    /// The local store as a data load leaves it: a new database holding the instance setting the
    /// server sends, and the user's session on this server.
    /// </summary>
    private async Task<(DataContextManager Database, SignedIn Session)> LocalStore()
    {
        // A fresh database in this test's folder, made by the data-job tests' helper.
        DataContextManager database = await DataJobTests.NewDatabaseAsync(folder);
        // The session's caches start empty, as AppModel leaves them when a session ends: they are the process's (the
        // started program's session filled them), and the instance setting read through them names the tracker.
        SessionMemoryCache.InvalidateCaches();
        InstanceSetting_MDTO instance = await ServedInstanceSetting();
        await using (DataContext dc = await database.NewDataContext())
            await DataImport.NewDataModelImport(dc).Add(instance).Build().RunImport(dc);
        // In-memory settings and no session persistence keep profiles out of the machine's
        // settings; profile folders go under this test's folder.
        var profiles = new UserProfileManager(MemorySettingStoreFactory.Default, new NullSessionStorage(), folder);
        // A new profile named "tech" with a session bound to this server's address.
        return (database, new SignedIn(profiles.NewProfile("tech").NewSession(server.Address, 1, 1)));
    }

    /// <summary>The feedback queue as App.Core registers it, on the platform's connectivity, started.</summary>
    private static async Task<(FeedbackQueueService Queue, TaskCompletionSource<string> Created, TaskCompletionSource<JobState> Finished)> StartFeedbackQueue(DataContextManager database, SignedIn session, IFileManager files)
    {
        var bus = new EventBus("Default");
        // The monitor reads connectivity from Online and is started before the queue is built on
        // it.
        var network = new NetworkStatusMonitor(bus, session, new NetworkStatusProvider(new Online()));
        await network.Start();
        // The service factory can hand out only the given file manager.
        var services = new ServiceCollection().AddSingleton(files).BuildServiceProvider();
        var queue = new FeedbackQueueService(new ServiceFactory(services), new AsyncDataActionExecutor(database), network,
            new AsyncFeedbackActionExecutor(database, network, bus), bus, new BackgroundMonitor(bus));
        // Continuations run asynchronously, so a test awaiting these does not resume inside the
        // queue's event handler.
        var created = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        var finished = new TaskCompletionSource<JobState>(TaskCreationOptions.RunContinuationsAsynchronously);
        queue.CreatedIssueKey += (_, key) => created.TrySetResult(key);
        // Only Completed and Failed complete the source; TrySetResult ignores later calls, so the
        // first terminal state wins.
        queue.JobStateChanged += (_, e) => { if (e.State is JobState.Completed or JobState.Failed) finished.TrySetResult(e.State); };
        await queue.Start();
        return (queue, created, finished);
    }

    private static async Task<byte[]> SavedFile(IFileManager files, byte[] content)
    {
        // The file is saved under its own hash, and that digest is what feedback records refer to
        // it by.
        byte[] digest = files.GetFileHash(new MemoryStream(content));
        await files.Save(FileManagerType.File, new MemoryStream(content), digest);
        return digest;
    }

    [Fact]
    public async Task FeedbackWithAnAttachmentReachesTheTrackerThroughTheFeedbackQueue()
    {
        var (database, session) = await LocalStore();
        var files = new FileManager(session);
        byte[] screenshot = "screenshot of the fault"u8.ToArray();
        byte[] digest = await SavedFile(files, screenshot);
        var model = new FeedbackModel { Name = "Pump won't start", Description = "After the update.", UserInitiatedFeedback = true, Labels = ["ui"] };
        // The attachment is referenced by its digest and size, not by its bytes, so the bytes have
        // to come from the file manager.
        model.Files.Add(new FileMetaData { OriginalName = "screen.png", Digest = digest, Size = screenshot.Length });
        var (queue, created, _) = await StartFeedbackQueue(database, session, files);

        // Enqueue returns the stored job, but the issue is created asynchronously, so the key is
        // awaited from the CreatedIssueKey event for up to 30 seconds.
        FeedbackJob job = await queue.Enqueue<CreateFeedbackAction>(model);
        string key = await created.Task.WaitAsync(TimeSpan.FromSeconds(30));

        TrackedIssue issue = server.App.Services.GetRequiredService<IssueTracker>().Find(key);
        // The tuple checks the project key, the summary (the model's Name) and the issue type in
        // one comparison.
        Assert.Equal(("ILS", "Pump won't start", "Support"), (issue.Fields.Project.Key, issue.Fields.Summary, issue.Fields.IssueType.Name));
        Assert.Equal(["ui"], issue.Fields.Labels);
        StoredFile attachment = Assert.Single(issue.Attachments);
        Assert.Equal("screen.png", attachment.Name);
        Assert.Equal(screenshot, attachment.Content);
        await using (DataContext dc = await database.NewDataContext())
        {
            FeedbackJob stored = await dc.Set<FeedbackJob>().SingleAsync(it => it.Id == job.Id);
            // The local job is marked committed and keeps the tracker's key as its ticket.
            Assert.Equal((FeedbackStatus.Committed, key), (stored.Status, stored.Ticket));
        }
        // Once the feedback is committed, the saved attachment is no longer in the local file
        // store.
        Assert.False(files.Exists(FileManagerType.File, digest));
        // The queue is stopped and the database closed before Dispose deletes the folder.
        await queue.Stop();
        await database.Close();
    }

    [Fact]
    public async Task AFailedFeedbackJobIsRetriedAtStartOnTheIssueItAlreadyOpened()
    {
        var (database, session) = await LocalStore();
        var files = new FileManager(session);
        byte[] log = "log of the failed attempt"u8.ToArray();
        var tracker = server.App.Services.GetRequiredService<IssueTracker>();
        // The issue is created directly in the server's tracker, as the earlier attempt had done.
        TrackedIssue opened = tracker.Create(new JiraIssueCreateFields { Project = new() { Key = "RETRY" }, Summary = "Sync stalls", IssueType = new() { Name = "Support" } });
        // The earlier attempt opened the issue, then failed to attach: the job stays with its ticket, in error.
        await using (DataContext dc = await database.NewDataContext())
        {
            // The job row as a failed attempt leaves it: Ticket holds the existing key, Files maps
            // the attachment name to its digest, and Status is Error.
            dc.Add(new FeedbackJob
            {
                Type = typeof(CreateFeedbackAction).GetFullName(), Name = "Sync stalls", Description = "", Labels = "sync", Ticket = opened.Key,
                Files = new Dictionary<string, byte[]> { ["app.log"] = await SavedFile(files, log) }, Status = FeedbackStatus.Error, Created = DateTime.Now, Updated = DateTime.Now,
            });
            await dc.SaveChangesAsync();
        }

        // Nothing is enqueued: starting the queue has to pick up the job that is in error by
        // itself and run it to an end state.
        var (queue, _, finished) = await StartFeedbackQueue(database, session, files);

        Assert.Equal(JobState.Completed, await finished.Task.WaitAsync(TimeSpan.FromSeconds(30)));

        // No other issue exists in the project, so the retry attached the file to the job's ticket
        // instead of opening a new issue.
        Assert.Empty(tracker.Issues.Where(it => it.Fields.Project.Key == "RETRY" && it != opened));
        Assert.Equal(log, Assert.Single(opened.Attachments).Content);
        await using (DataContext dc = await database.NewDataContext())
            Assert.Equal(FeedbackStatus.Committed, (await dc.Set<FeedbackJob>().SingleAsync()).Status);
        await queue.Stop();
        await database.Close();
    }

    /// <summary>
    /// The program's registry, with the connector it picks sent through this machine (as a hosts
    /// entry and a trusted certificate would send the one it builds on its own client).
    /// </summary>
    private sealed class ThroughThisMachine(IRemoteDrawingConnectorRegistry registry, HttpClient http) : IRemoteDrawingConnectorRegistry
    {
        /// <summary>
        /// Lets the program's registry choose, then rebuilds only a SharePoint connector, with the
        /// same configuration over the given client; any other connector, or none, becomes null.
        /// </summary>
        public async Task<IRemoteDrawingConnector> GetConnectorAsync(Uri uri, CancellationToken ct = default) =>
            await registry.GetConnectorAsync(uri, ct) is SharePointRemoteDrawingConnector picked ? new SharePointRemoteDrawingConnector(picked.Configuration, http) : null;
    }

    [Fact]
    public async Task RemoteDrawingOfADrawingRowIsDownloadedIntoTheLocalStoreByItsShareLink()
    {
        RemoteDrawing remote = server.App.Services.GetRequiredService<RemoteDrawingStore>().Drawings[0];
        var (database, session) = await LocalStore();
        await using (DataContext dc = await database.NewDataContext())
        {
            // SyncId 41 is the id that the download action and the drawing manager are given
            // below.
            dc.Add(new Drawing { SyncId = 41, Name = remote.Name, RemoteFileURL = remote.ShareLink });
            await dc.SaveChangesAsync();
        }
        var bus = new EventBus("Default");
        var network = new NetworkStatusMonitor(bus, session, new NetworkStatusProvider(new Online()));
        await network.Start();
        var executor = new AsyncDataActionExecutor(database);
        // The registry comes from the user session and reads settings through the executor; the
        // connector it chooses is redirected to this machine.
        var registry = new ThroughThisMachine(new UserSessionRemoteDrawingConnectorRegistry(session, dataActionExecutor: executor), server.OutsideHttpClient());
        // The user signed in to Microsoft before: the cache holds the access token for the connector's provider.
        var tokens = new InMemoryRemoteDrawingTokenCache();
        // The chosen connector's configuration supplies the fields of the key under which the
        // download service looks its token up.
        var configuration = (await registry.GetConnectorAsync(new Uri(remote.ShareLink))).Configuration;
        await tokens.GetOrCreateAsync(new RemoteDrawingTokenCacheKey(configuration.ProviderName, configuration.Authority, configuration.ClientId, configuration.Scope),
            _ => Task.FromResult(new RemoteDrawingToken("graph-access-token")));
        var drawings = new DrawingManager(session, bus, new DeviceConnectionsProcessor(executor));
        var service = new RemoteDrawingDownloadService(registry, tokens, new AutodeskAccRemoteDrawingAuthorizationService(), new RemoteSplnxValidator(),
            drawings, new RemoteDrawingSessionGuard(session, network));
        // The SHA-256 of the served bytes is the digest the download action is given and that
        // DigestMatch is checked against.
        byte[] digest = System.Security.Cryptography.SHA256.HashData(remote.Bytes);

        await using (DataContext dc = await database.NewDataContext())
            await new DownloadDrawingNetworkAction(drawings, 41, digest, service).Execute(dc, new ImmsClientFactory().NewImmsClient(server.Address));

        Assert.True(drawings.DigestMatch(41, digest));
        SplnxDocumentModel document = await drawings.LoadDocument(41, loadImage: false);
        // The drawing's name and content come back as the document and view metadata of the loaded
        // file.
        Assert.Equal((remote.Name, remote.Content), (document.Metadata.Document, document.Metadata.View));
        // The monitor is stopped and the database closed before Dispose deletes the folder.
        await network.Stop();
        await database.Close();
    }
}

/// <summary>
/// OutsideServicesTests run alone, after the other tests: their local stores read the instance setting through the
/// process-wide session cache (SessionMemoryCache.Default, the program's one session's), which the started program
/// fills with its own while it runs (a feedback job then went to the program's stand-in's tracker).
/// </summary>
[CollectionDefinition(nameof(OutsideServicesTests), DisableParallelization = true)]
public class OutsideServicesCollection;
