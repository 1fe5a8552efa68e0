/*
 * Runs the client's server jobs against a server built by StandIn.Build, which each test reaches
 * through the fixture's bound address. The server is started once per test class on an OS-chosen
 * port (Port=0). The first tests call ImmsClient resources directly and check the HTTP results:
 * authentication, static data, cases, devices and file uploads. The later tests first go through
 * SignedIn to get a profile, a session and a local database, then through DownloadContract to fill
 * that database via the network actions; the offline-case test also adds the upload queue. Each
 * test instance gets its own temp folder and DataContextManager, which Dispose releases. The
 * server and its data are shared by every test in the class, so the assertions pick rows by
 * predicate and allow for rows that other tests add.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Collections.Concurrent;
using ImmsServer;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Utilities.DataLoader;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;
using Task = System.Threading.Tasks.Task;
using SRUpdate = LordaLin.Imms.Client.SRUpdate;

namespace LordaLin.Imms.Tests;

/// <summary>
/// The server jobs (login, contract download, case upload, attachment upload) through the client's
/// own ImmsClientFactory and resources, against the stand-in started on a free port of this machine;
/// the contract download and the offline case also through the session's network actions, import
/// handlers, DataContextManager database and upload queue.
/// </summary>
public class ServerJobTests : IClassFixture<ServerJobTests.StandInServer>, IDisposable
{
    /// <summary>
    /// The seeded contract that every download in this class is limited to; ContractId + 1 serves
    /// as a contract id with no devices.
    /// </summary>
    private const long ContractId = 100;
    private readonly StandInServer server;

    /// <summary>
    /// xUnit builds a new instance per test, so each test gets a fresh folder; SignedIn uses it as
    /// the profile root, and Dispose deletes it.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory("imms-server-").FullName;
    /// <summary>
    /// This test's own local database manager, passed to AppModel, the executors and the queue, and
    /// closed in Dispose.
    /// </summary>
    private readonly DataContextManager database = DataJobTests.NewManager();

    public ServerJobTests(StandInServer server) => this.server = server;

    public void Dispose()
    {
        // Dispose is synchronous, so Close is waited on. The order matters: close the database,
        // then clear the SQLite connection pools, which can keep database files open, then delete
        // the folder those files live in.
        database.Close().GetAwaiter().GetResult();
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        Directory.Delete(folder, recursive: true);
    }

    /// <summary>The stand-in, started once for the class with the seed file and Port=0.</summary>
    public sealed class StandInServer : IAsyncLifetime
    {
        /// <summary>
        /// Held so that DisposeAsync can stop the same application that InitializeAsync started.
        /// </summary>
        private WebApplication app;
        public Uri Address { get; private set; }

        /// <summary>
        /// Port=0 lets the OS pick a free port, so the address is only read after StartAsync, once
        /// the port is bound.
        /// </summary>
        public async Task InitializeAsync()
        {
            app = StandIn.Build(["--Port=0"]);
            await app.StartAsync();
            Address = StandIn.Address(app);
        }

        public async Task DisposeAsync() => await app.DisposeAsync();
    }

    /// <summary>
    /// A single factory serves every NewClient call of a test, and the queue test also hands it to
    /// AsyncNetworkActionExecutor and ServerCompatibilityChecker.
    /// </summary>
    private readonly ImmsClientFactory clients = new();

    /// <summary>The program's client for the stand-in: one pool a test, as the app holds one factory.</summary>
    private ImmsClient NewClient() => clients.NewImmsClient(server.Address);

    /// <summary>
    /// Logs the client in as tech with the Internal provider and fails the test unless the login
    /// succeeds. The response is disposed, but the session stays with the client's cookies, as the
    /// login test's cookie check shows.
    /// </summary>
    private static async Task<ImmsClient> LoggedIn(ImmsClient client)
    {
        using var login = await client.Authentication.Login(new LoginParameters { Username = "tech", Password = "tech-pass", Provider = "Internal" });
        Assert.True(login.Content.Success);
        return client;
    }

    [Fact]
    public async Task LoginWithTheRightPasswordOpensASessionUntilLogout()
    {
        ImmsClient client = NewClient();
        // The provider name comes from the server's list rather than a literal, and Assert.Single
        // also requires exactly one Internal provider there.
        using var providers = await client.AuthenticationProvider.AllEntities();
        string provider = Assert.Single(providers.Content.Data, p => p.Type == AuthenticationType.Internal).Name;

        using var login = await client.Authentication.Login(new LoginParameters { Username = "tech", Password = "tech-pass", Provider = provider });

        Assert.True(login.Content.Success);
        Assert.Equal("tech", login.Content.Entity.Name);
        Assert.Equal(provider, login.Content.Entity.AuthenticationProvider.Name);
        Assert.Contains(login.Content.Entity.Permissions, p => p.Entity == "Case" && p.Mode == PermissionMode.Create);
        // The session travels as a cookie for the server's address; Test then confirms that the
        // session is live.
        Assert.NotNull(client.Cookies.GetCookieHeader(server.Address));
        using (var alive = await client.Authentication.Test())
            Assert.Equal(HttpStatusCode.OK, alive.StatusCode);

        using var logout = await client.Authentication.Logout();
        Assert.True(logout.Content.Success);
        // After logout the same client's Test call throws instead of returning a status code, and
        // the exception carries 401.
        var ended = await Assert.ThrowsAsync<HttpStatusCodeException>(() => client.Authentication.Test());
        Assert.Equal(HttpStatusCode.Unauthorized, ended.StatusCode);
    }

    [Fact]
    public async Task LoginWithAWrongPasswordIsRefusedAndOpensNoSession()
    {
        ImmsClient client = NewClient();

        // The password belongs to no match for tech, so the login is refused.
        using var login = await client.Authentication.Login(new LoginParameters { Username = "tech", Password = "auditor-pass", Provider = "Internal" });

        // A refused login comes back as a response with status 401 and a failure body, not as an
        // exception, unlike the Test call below.
        Assert.Equal(HttpStatusCode.Unauthorized, login.StatusCode);
        Assert.False(login.Content.Success);
        Assert.Equal(LoginFailed.InvalidNamePassword, login.Content.Reason);
        Assert.Null(login.Content.Entity);
        var test = await Assert.ThrowsAsync<HttpStatusCodeException>(() => client.Authentication.Test());
        Assert.Equal(HttpStatusCode.Unauthorized, test.StatusCode);
        // Without a session, data calls are refused as well, shown here by static data.
        await Assert.ThrowsAsync<HttpStatusCodeException>(() => client.StaticData.AllEntities(["Contract"], null, null));
    }

    [Fact]
    public async Task ContractDownloadGivesTheStaticDataAndTheContractsCasesAsTheirOwnTypes()
    {
        ImmsClient client = await LoggedIn(NewClient());

        // Three type names are limited to the contract ids, and null means a full download. The
        // results are keyed by type name in both Entities and AllEntityIds.
        using var statics = await client.StaticData.AllEntities(["Contract", "User", "Priority"], new HashSet<long> { ContractId }, null);
        using var cases = await client.SR.AllEntities(new HashSet<long> { ContractId }, null, null, null, null, true);
        using var devices = await client.Device.AllEntities(new HashSet<long> { ContractId }, null, null, true, null, true);
        using var deviceContracts = await client.Device.DeviceContractIds(new DevicePostIdsGetData { DeviceIds = [200] });
        using var otherContract = await client.Device.AllEntities(new HashSet<long> { ContractId + 1 }, null, null, true, null, true);
        // Returns ids of deleted cases: seeded case 301 is listed here and is missing from the
        // case download above.
        using var deleted = await client.SR.EntityIds((long?)null);

        var contract = Assert.IsType<Contract_DTO>(Assert.Single(statics.Content.Entities["Contract"], c => ((Contract_DTO)c).Id == ContractId));
        Assert.Equal(ContractId, contract.Id);
        // On a full download, the Priority entities and the live Priority ids are the same set.
        Assert.Equal(statics.Content.Entities["Priority"].Select(p => p.Id).Order(), statics.Content.AllEntityIds["Priority"].Order());
        Assert.All(statics.Content.Entities["User"], u => Assert.IsType<User_MDTO>(u));
        SR_MDTO seeded = Assert.Single(cases.Content.Data, c => c.Number == "SR-300");
        Assert.Equal(ContractId, seeded.Contract.Id);
        Assert.IsType<SRState_DTO>(seeded.State);
        Assert.Contains(301L, deleted.Content.Data);
        Assert.DoesNotContain(cases.Content.Data, c => c.Id == 301);
        // The contract's devices (other jobs' seed adds more to the contract), and the ids of every one of them.
        Assert.Superset(new HashSet<long> { 200, 210 }, devices.Content.Data.Select(d => d.Id).ToHashSet());
        // The devices' Ids list covers exactly the devices that were returned.
        Assert.Equal(devices.Content.Data.Select(d => d.Id).Order(), devices.Content.Ids.Order());
        // Device 200 has exactly one entry, and that entry lists only contract 100.
        Assert.Equal([ContractId], Assert.Single(deviceContracts.Content.Data).ContractIds);
        Assert.Empty(otherContract.Content.Data);

        // An incremental download after now gives no entities but still every live id.
        long later = DateTimeOffset.UtcNow.AddMinutes(1).ToUnixTimeMilliseconds();
        using var none = await client.StaticData.AllEntities(["Priority"], new HashSet<long> { ContractId }, later);
        Assert.Empty(none.Content.Entities["Priority"]);
        // Both seeded priorities' ids are still listed after a timestamp one minute in the future,
        // while no entity has changed since then.
        Assert.Equal(2, none.Content.AllEntityIds["Priority"].Count);
    }

    [Fact]
    public async Task CaseTransitionMovesTheCaseToTheTargetStateForTheNextDownload()
    {
        ImmsClient client = await LoggedIn(NewClient());
        using var open = await client.SR.Create(new SRCreate
        {
            ActionId = Guid.NewGuid().ToString(),
            Entity = new SR_MDTO { Uuid = Guid.NewGuid().ToString(), Name = "Worn belt", Contract = new Contract_DTO { Id = ContractId, ReferenceOnly = true } },
        });
        long caseId = Assert.Single(open.Content.Data).Id;
        // One millisecond before the transition, then used as a time bound in the download below,
        // so the case changed by the transition falls after it.
        long before = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - 1;

        // Transition 45 targets state 41, and the description update travels in the same call.
        using var closed = await client.SR.Transit(caseId, new SRTransit
        {
            ActionId = Guid.NewGuid().ToString(),
            EntityTransition = new SRMachineTransition_DTO { Id = 45, Target = new SRState_DTO { Id = 41, Name = "Closed" } },
            EntityUpdate = new SRUpdate_MDTO { Uuid = Guid.NewGuid().ToString(), Description = "Belt replaced" },
        });
        using var next = await client.SR.AllEntities(new HashSet<long> { ContractId }, new HashSet<long> { caseId }, null, before, null, true);

        Assert.Equal(41, Assert.Single(closed.Content.Data).State.Id);
        SR_MDTO downloaded = Assert.Single(next.Content.Data);
        Assert.Equal(41, downloaded.State.Id);
        // The server assigns a positive id to the update when it stores it.
        Assert.Contains(downloaded.AllUpdates, u => u.Description == "Belt replaced" && u.Id > 0);
        // Adding 100000 to the new id gives a case id the server has no record of, so the
        // transition gets 404.
        var unknown = await Assert.ThrowsAsync<HttpStatusCodeException>(() => client.SR.Transit(caseId + 100000, new SRTransit { ActionId = Guid.NewGuid().ToString() }));
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
    }

    [Fact]
    public async Task AttachmentUploadedWithAnUpdateIsServedBackByItsIds()
    {
        ImmsClient client = await LoggedIn(NewClient());
        // 4096 random bytes, so the content check at the end cannot match by chance.
        byte[] photo = RandomNumberGenerator.GetBytes(4096);
        var content = new MultipartFormDataContent();
        var part = new ByteArrayContent(photo);
        part.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
        content.Add(part, "file", "seal.jpg");

        using var uploaded = await client.FileUpload.Upload(content);
        FileMetaData_DTO metadata = Assert.Single(uploaded.Content.Data);
        // The upload result gives the file's SHA-512 digest, and it is checked against a hash
        // computed locally from the same bytes.
        Assert.Equal(SHA512.HashData(photo), metadata.Digest);

        string fileUuid = Guid.NewGuid().ToString();
        // Case 300 is the seeded case on contract 100, and the update attaches the uploaded file.
        using var updated = await client.SR.Update(300, new SRUpdate
        {
            ActionId = Guid.NewGuid().ToString(),
            EntityUpdate = new SRUpdate_MDTO
            {
                Uuid = Guid.NewGuid().ToString(),
                Description = "Photo of the seal",
                Files = [new UpdateFile_DTO { Uuid = fileUuid, FileName = "seal.jpg", MetaData = new FileMetaData_DTO { Id = metadata.Id } }],
            },
        });
        ImmsEntityUpdate_DTO update = Assert.Single(Assert.Single(updated.Content.Data).AllUpdates, u => u.Description == "Photo of the seal");
        UpdateFile_DTO file = Assert.Single(update.Files);
        Assert.Equal(fileUuid, file.Uuid);
        Assert.Equal(metadata.Digest, file.MetaData.Digest);

        // The file is fetched by case, update and file id, and the bytes must match the photo
        // exactly.
        using var download = await client.SR.FileContent(300, update.Id, file.Id);
        using var bytes = new MemoryStream();
        await download.Content.CopyToAsync(bytes);
        Assert.Equal(photo, bytes.ToArray());
    }

    /// <summary>
    /// Logs in and opens the user's session as UserSessionManager does: a profile, a session for the
    /// server and user, and AppModel opening its database (under the profile folder) with the user imported.
    /// </summary>
    private async Task<AppModel> SignedIn(ImmsClient client)
    {
        // This is the same login as LoggedIn, but the returned user is kept for the session ids
        // and the import.
        using var login = await client.Authentication.Login(new LoginParameters { Username = "tech", Password = "tech-pass", Provider = "Internal" });
        User_DTO user = login.Content.Entity;
        var stores = new SettingStoreFactory(new MemoryPreferences());
        var profiles = new UserProfileManager(stores, new SecureSessionStorage(new MemorySecureStorage()), folder);
        // App settings come from the store for Guid.Empty, and the service provider is empty.
        var appModel = new AppModel(new AppSettings(stores.GetStore(Guid.Empty)), new EventBus("Default"), database, new ServiceCollection().BuildServiceProvider());
        await appModel.ChangeUserProfileAsync(profiles.NewProfile("tech"));
        UserSession session = appModel.UserProfile.NewSession(server.Address, user.AuthenticationProvider.Id, user.Id);
        // The import callback writes the logged-in user into the new database before any download.
        // ChangeUserSessionAsync must report true, or the test fails.
        Assert.True(await appModel.ChangeUserSessionAsync(session, (dc, ct) => DataImport.NewDataModelImport(dc).Add(user).Build(ct).RunImport(dc, ct)));
        return appModel;
    }

    /// <summary>The first download of a contract as the contract loader runs it: the initial static data, then the contract's data.</summary>
    private async Task DownloadContract(ImmsClient client, AppModel appModel)
    {
        // FetchData only calls the server, and ProcessData writes what was fetched into the
        // context it is given. Each step gets its own data context, which is disposed before the
        // next step starts.
        var initial = new GetInitialStaticDataNetworkAction();
        await initial.FetchData(client);
        await using (var dc = await database.NewDataContext())
            await initial.ProcessData(dc);
        // The contract download is run with every read permission set, so cases and system
        // elements are included.
        await using (var dc = await database.NewDataContext())
            await new GetContractDataNetworkAction(new GetContractDataConfiguration
            {
                ContractSyncId = ContractId,
                ContractName = "Plant North",
                CanReadCases = true,
                CanReadAllCases = true,
                CanReadSystemElements = true,
                HasUserSession = appModel,
                DataLoaderType = DataLoaderType.Contract,
            }).Execute(dc, client);
    }

    [Fact]
    public async Task ContractDownloadFillsANewLocalDatabaseThroughTheImportHandlers()
    {
        ImmsClient client = NewClient();
        AppModel appModel = await SignedIn(client);

        await DownloadContract(client, appModel);

        // A new context reads back what the download actions committed.
        await using var dc = await database.NewDataContext();
        Contract contract = await dc.Set<Contract>().SingleAsync(c => c.SyncId == ContractId);
        Assert.Equal((ContractId, "Plant North"), (contract.SyncId, contract.Name));
        User tech = await dc.Set<User>().Include(u => u.Permissions).SingleAsync(u => u.SyncId == 11);
        Assert.Contains(tech.Permissions, p => p.Entity == "Case" && p.Mode == PermissionMode.Create);
        SR seeded = await dc.Set<SR>().Include(c => c.Contract).Include(c => c.State).SingleAsync(c => c.SyncId == 300);
        // The seeded case arrives on contract 100 with state 40.
        Assert.Equal(("SR-300", ContractId, 40L), (seeded.Number, seeded.Contract.SyncId, seeded.State.SyncId));
        // Case 301 is deleted on the server, so the download must not create it locally.
        Assert.False(await dc.Set<SR>().AnyAsync(c => c.SyncId == 301));
        Assert.Equal(200, (await dc.Set<Device>().SingleAsync(d => d.Name == "Pump P-1")).SyncId);
    }

    [Fact]
    public async Task CaseCreatedOfflineIsUploadedByTheQueueAndComesBackWithItsServerId()
    {
        ImmsClient client = NewClient();
        AppModel appModel = await SignedIn(client);
        await DownloadContract(client, appModel);
        // Loads contract 100's static data and deletes no contract, after the first download has
        // already run.
        var statics = new UpdateStaticDataNetworkAction(new DataLoadConfiguration
        {
            DataLoaderType = DataLoaderType.Contract,
            HasUserSession = appModel,
            AllSelectedContractSyncIds = new HashSet<long> { ContractId },
            ContractSyncIdsToLoad = new HashSet<long> { ContractId },
            ContractSyncIdsToDelete = new HashSet<long>(),
        });
        await statics.FetchData(client);
        await using (var dc = await database.NewDataContext())
            await statics.ProcessData(dc);

        // The session's upload queue, joined as App.Core registers it.
        var bus = new EventBus("Default");
        var fileManager = new FileManager(appModel);
        // The Online connectivity means the monitor starts out online, so the queue can send right
        // away.
        var monitor = new NetworkStatusMonitor(bus, appModel, new NetworkStatusProvider(new Online()));
        var actions = new ServiceCollection().AddSingleton<IFileManager>(fileManager).AddSingleton<IEventBus>(bus)
            .AddSingleton<IHasUserSession>(appModel).AddSingleton<INetworkStatusMonitor>(monitor).BuildServiceProvider();
        var network = new AsyncNetworkActionExecutor(database, clients, monitor, new ServerCompatibilityChecker(clients), appModel, bus);
        var queue = new ServerUpdateQueueService(new ServiceFactory(actions), new AsyncDataActionExecutor(database), new ServerUpdateSnapshotSerializer(), monitor, network, bus, new BackgroundMonitor(bus));
        // The monitor is started before the queue, and both are stopped once the queue has
        // drained.
        await monitor.Start();
        await queue.Start();

        CreateCaseSnapshot snapshot;
        await using (var dc = await database.NewDataContext())
        {
            // Writes the case to the local database and returns the snapshot that the queue
            // uploads. The related rows are taken from the downloaded data by their server ids.
            snapshot = await new CreateCaseLocalAction(appModel, fileManager)
            {
                UserId = appModel.UserSession.UserId,
                CaseUuid = Guid.NewGuid().ToString(),
                Model = new CaseUpdateModel
                {
                    IsCreate = true,
                    User = await dc.Set<User>().SingleAsync(u => u.SyncId == 11),
                    Name = "Noisy bearing",
                    Contract = await dc.Set<Contract>().SingleAsync(c => c.SyncId == ContractId),
                    Category = await dc.Set<SRCategory>().SingleAsync(c => c.SyncId == 30),
                    Priority = await dc.Set<Priority>().SingleAsync(p => p.SyncId == 21),
                    State = await dc.Set<SRState>().SingleAsync(p => p.SyncId == 40),
                    ReportedDate = DateTime.Now,
                    CustomFieldsModel = new EntityCustomFieldsModel(),
                },
            }.Execute(dc);
        }

        string uuid = snapshot.Action.Entity.Uuid;
        await using (var dc = await database.NewDataContext())
            Assert.Null((await dc.Set<SR>().SingleAsync(c => c.Uuid == uuid)).SyncId);

        await queue.Enqueue<CreateCaseServerAction, CreateCaseSnapshot>(snapshot);
        // Polls every 100 ms, for at most 300 rounds (about 30 seconds), until no job is pending.
        for (var waited = 0; queue.PendingJobsCount > 0 && waited < 300; waited++)
            await Task.Delay(100);
        Assert.Equal(0, queue.PendingJobsCount);
        // An empty queue alone could hide a job that failed, so LastError must also be null.
        Assert.Null(queue.LastError);
        await queue.Stop();
        await monitor.Stop();
        // A second download brings the server's copy of the case back into the local row.
        await DownloadContract(client, appModel);

        using var onServer = await client.SR.AllEntities(new HashSet<long> { ContractId }, null, null, null, null, true);
        SR_MDTO created = Assert.Single(onServer.Content.Data, c => c.Uuid == uuid);
        await using var check = await database.NewDataContext();
        SR uploaded = await check.Set<SR>().Include(c => c.State).SingleAsync(c => c.Uuid == uuid);
        // The local row, matched by its uuid, now carries the server's id, together with the name
        // and state it was created with.
        Assert.Equal((created.Id, "Noisy bearing", 40L), (uploaded.SyncId!.Value, uploaded.Name, uploaded.State.SyncId!.Value));
    }

    /// <summary>The platform's connectivity: on the internet.</summary>
    private sealed class Online : Microsoft.Maui.Networking.IConnectivity
    {
        /// <summary>
        /// This connectivity never changes, so subscribing to ConnectivityChanged does nothing.
        /// </summary>
        public IEnumerable<Microsoft.Maui.Networking.ConnectionProfile> ConnectionProfiles => [Microsoft.Maui.Networking.ConnectionProfile.Ethernet];
        public Microsoft.Maui.Networking.NetworkAccess NetworkAccess => Microsoft.Maui.Networking.NetworkAccess.Internet;
        public event EventHandler<Microsoft.Maui.Networking.ConnectivityChangedEventArgs> ConnectivityChanged { add { } remove { } }
    }

    /// <summary>The platform's preferences, held in memory.</summary>
    internal sealed class MemoryPreferences : IPreferences
    {
        /// <summary>
        /// Keys are (sharedName, key) pairs, so a null sharedName forms its own group, separate
        /// from any named one.
        /// </summary>
        private readonly ConcurrentDictionary<(string, string), object> values = new();
        public bool ContainsKey(string key, string sharedName = null) => values.ContainsKey((sharedName, key));
        public void Remove(string key, string sharedName = null) => values.TryRemove((sharedName, key), out _);
        /// <summary>
        /// ConcurrentDictionary.Keys returns a snapshot, so removing entries inside the loop is
        /// allowed.
        /// </summary>
        public void Clear(string sharedName = null) { foreach (var key in values.Keys.Where(k => k.Item1 == sharedName)) values.TryRemove(key, out _); }
        public void Set<T>(string key, T value, string sharedName = null) => values[(sharedName, key)] = value;
        /// <summary>
        /// The stored object is cast to T, so reading a key with a type other than the one it was
        /// stored with throws InvalidCastException.
        /// </summary>
        public T Get<T>(string key, T defaultValue, string sharedName = null) => values.TryGetValue((sharedName, key), out var value) ? (T)value : defaultValue;
    }

    /// <summary>The platform's secure storage, held in memory.</summary>
    internal sealed class MemorySecureStorage : ISecureStorage
    {
        private readonly ConcurrentDictionary<string, string> values = new();
        /// <summary>
        /// A missing key gives null rather than throwing.
        /// </summary>
        public Task<string> GetAsync(string key) => Task.FromResult(values.TryGetValue(key, out var value) ? value : null);
        public Task SetAsync(string key, string value) { values[key] = value; return Task.CompletedTask; }
        public bool Remove(string key) => values.TryRemove(key, out _);
        public void RemoveAll() => values.Clear();
    }
}
