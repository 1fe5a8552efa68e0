using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ImmsServer;
using LordaLin.Imms.Client;
using LordaLin.Imms.Utilities;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Task = System.Threading.Tasks.Task;

namespace LordaLin.Imms.Tests;

/// <summary>
/// The stand-in's routes as the program's own client resources call them, for the jobs whose screens other
/// tests drive: transitions sent by id, a device's asset set and removed, a work ticket's change seen through
/// the case refresh, the device tasks, the instance setting in the static data, the production-cell download
/// the user's location, a drawing moved, the seed's files, the banner page and the PKI and external logins. They run
/// on their own stand-in, so the seed stays as the started program sees it.
/// </summary>
public class StandInRouteJobTests(StandInRouteJobTests.OwnStandIn server) : IClassFixture<StandInRouteJobTests.OwnStandIn>
{
    /// <summary>A stand-in started as the README does, for this class.</summary>
    public sealed class OwnStandIn : IAsyncLifetime
    {
        public WebApplication App { get; } = StandIn.Build(["--Port=0"]);
        public Uri Address => StandIn.Address(App);

        public Task InitializeAsync() => App.StartAsync();

        public async Task DisposeAsync() => await App.DisposeAsync();
    }

    private static SRState_DTO SRState(long id) => new() { Id = id, ReferenceOnly = true };

    private async Task<ImmsClient> LoggedInAsync(string name = "tech", string password = "tech-pass")
    {
        var client = new ImmsClientFactory().NewImmsClient(server.Address);
        using var login = await client.Authentication.Login(new LoginParameters { Username = name, Password = password, Provider = "Internal" });
        Assert.True(login.Content.Success);
        return client;
    }

    [Fact]
    public async Task ATransitionSentById_MovesTheCaseToItsTargetAfterMergingTheEntitySentWithIt()
    {
        var client = await LoggedInAsync();

        // As CreateCaseTransit sends it: the case mapped before its new state was set, the transition by id and name.
        using (var closed = await client.SR.Transit(300, new SRTransit
        {
            ActionId = Guid.NewGuid().ToString(),
            Entity = new SR_MDTO { Id = 300, Name = "Seal replaced", State = SRState(40) },
            EntityTransition = new SRMachineTransition_DTO { Id = 45, Name = "Close" },
        }))
        {
            Assert.Equal((41L, "Seal replaced"), (closed.Content.Data.Single().State.Id, closed.Content.Data.Single().Name));
        }

        using var reopened = await client.SR.Transit(300, new SRTransit
        {
            ActionId = Guid.NewGuid().ToString(),
            Entity = new SR_MDTO { Id = 300, State = SRState(41) },
            EntityTransition = new SRMachineTransition_DTO { Id = 44, Name = "Open" },
        });
        Assert.Equal(40L, reopened.Content.Data.Single().State.Id);
    }

    [Fact]
    public async Task AnAssetSetOnADeviceAndRemoved_LeavesAndRejoinsTheSparesInTheTransitionsStates()
    {
        var client = await LoggedInAsync();
        using var created = await client.Asset.Create(new AssetCreate
        {
            ActionId = Guid.NewGuid().ToString(),
            Entity = new Asset_MDTO
            {
                Uuid = Guid.NewGuid().ToString(), Name = "Motor M-26", State = new AssetState_DTO { Id = 26001, ReferenceOnly = true },
                Contracts = [new AssetContract_DTO { Contract = new Contract_DTO { Id = 100, ReferenceOnly = true } }],
            },
        });
        long assetId = created.Content.Data.Single().Id;
        async Task<bool> SpareAsync()
        {
            using var spares = await client.Asset.EntitySpares(new HashSet<long> { 100 });
            return spares.Content.Data.Any(a => a.Id == assetId);
        }

        Assert.True(await SpareAsync());
        using (var set = await client.Device.SetAsset(new DeviceAssetSet { DeviceId = 200, AssetId = assetId, AssetTransitionId = 26011, Date = DateTime.UtcNow }))
            Assert.Equal(assetId, set.Content.Data.Single().Asset.Id);
        Assert.False(await SpareAsync());

        // The device details' refresh (DV3) gives the device as it now stands, with its contracts.
        using (var bundle = await client.Device.Refresh(new DevicesGet { DeviceIds = new HashSet<long> { 200 }, IncludeDeviceLinks = true }))
        {
            Assert.Equal(assetId, Assert.Single(bundle.Content.Devices).Asset.Id);
            Assert.Contains(bundle.Content.DeviceContracts, c => c.Contract.Id == 100);
        }

        using (var removed = await client.Device.RemoveAsset(new DeviceAssetRemove { DeviceId = 200, AssetId = assetId, AssetTransitionId = 26012, LocationId = 26040 }))
            Assert.Null(removed.Content.Data.Single().Asset);
        using var spares = await client.Asset.EntitySpares(new HashSet<long> { 100 });
        var spare = Assert.Single(spares.Content.Data, a => a.Id == assetId);
        Assert.Equal((26001L, 26040L), (spare.State.Id, spare.Location.Id));
    }

    [Fact]
    public async Task AWorkTicketsChange_ComesBackWithItsCaseThroughTheCaseRefresh()
    {
        var client = await LoggedInAsync();
        using var created = await client.WT.Create(new WTCreate
        {
            ActionId = Guid.NewGuid().ToString(),
            Entity = new WT_MDTO { Uuid = Guid.NewGuid().ToString(), Name = "Replace seal", Sr = new SR_DTO { Id = 300, ReferenceOnly = true } },
        });
        long ticketId = created.Content.Data.Single().Id;

        using (await client.WT.Edit(ticketId, new WTEdit { ActionId = Guid.NewGuid().ToString(), Entity = new WT_MDTO { Id = ticketId, Name = "Replace seal and bearing" } }))
        {
        }

        using var refreshed = await client.SR.Refresh(new SRsGet { SrIds = new HashSet<long> { 300 } });
        var ticket = Assert.Single(refreshed.Content.Data.Single().WorkTickets, t => t.Id == ticketId);
        Assert.Equal("Replace seal and bearing", ticket.Name);
    }

    [Fact]
    public async Task ADeviceTaskCreated_IsServedByTheTaskDownloadAsTheTaskKindItWasStoredAs()
    {
        var client = await LoggedInAsync();
        using var created = await client.DeviceTask.Create(new DeviceTaskCreate
        {
            ActionId = Guid.NewGuid().ToString(),
            Entity = new DeviceTask_DTO { Uuid = Guid.NewGuid().ToString(), Name = "Check seal", Device = new Device_DTO { Id = 200, ReferenceOnly = true } },
        });
        long taskId = created.Content.Data.Single().Id;

        using var tasks = await client.Task.Entities(deviceIds: new HashSet<long> { 200 });
        Assert.IsType<DeviceTask_DTO>(Assert.Single(tasks.Content.Data, t => t.Id == taskId));
        using var pmTasks = await client.PMTask.Tasks(new PMTaskIdsGetList { TaskIds = new HashSet<long> { taskId } });
        Assert.Empty(pmTasks.Content.Data);
    }

    [Fact]
    public async Task TheSeedsInstanceSetting_ReachesTheStaticDataWithTheFeedbackSetting()
    {
        var client = await LoggedInAsync();

        using var data = await client.StaticData.AllEntities(["InstanceSetting"], new HashSet<long> { 100 }, null);

        var setting = Assert.IsType<InstanceSetting_MDTO>(Assert.Single(data.Content.Entities["InstanceSetting"]));
        Assert.Equal((26030L, true, true, 12), (setting.Id, setting.AllowGeolocation, setting.FeedbackSetting.JiraFeedbackEnabled, setting.RulesOfBehavior.ExpirationInMonths));
    }

    [Fact]
    public async Task TheProductionCellDownload_GivesTheUsersCellsAndTheirDevicesAndCases()
    {
        var auditor = await LoggedInAsync("auditor", "audit-pass");
        using (var cells = await auditor.User.ProductionCells(12))
            Assert.Equal((12L, 26020L), Assert.Single(cells.Content.Data) is var p ? (p.Assignee.Id, p.ProductionCell.Id) : default);

        var client = await LoggedInAsync();
        var cell = new HashSet<long> { 26020 };
        using (var tasks = await client.ProductionCell.Tasks(new ProductionCellTaskConfig { ContractIds = new HashSet<long> { 100 }, ProductionCellIds = cell }))
            Assert.Equal([200L, 210L], tasks.Content.AllDeviceIds.Order());
        using var cases = await client.ProductionCell.CaseWorkTickets(new ProductionCellCaseWorkTicketConfig
        {
            ContractIds = new HashSet<long> { 100 }, ProductionCellIds = cell, PullAllOpenSRs = true, LimitToCurrentUser = true,
        });
        Assert.Equal(300L, Assert.Single(cases.Content.Cases).Id);
    }

    [Fact]
    public async Task TheUsersLocation_IsKeptOnTheSessionsUser()
    {
        var client = await LoggedInAsync();

        using var updated = await client.User.UpdateGeolocation(new UserCurrentGeolocationUpdate
        {
            ActionId = Guid.NewGuid().ToString(),
            Entity = new User_MDTO { Id = 11, CurrentGeolocation = new CurrentGeolocation_DTO { Geolocation = new Geolocation_DTO { Latitude = 59.3f, Longitude = 18.1f } } },
        });

        Assert.Equal(59.3f, updated.Content.Data.Single().CurrentGeolocation.Geolocation.Latitude);
        using var login = await client.Authentication.Login(new LoginParameters { Username = "tech", Password = "tech-pass", Provider = "Internal" });
        Assert.Equal(18.1f, login.Content.Entity.CurrentGeolocation.Geolocation.Longitude);
    }

    [Fact]
    public async Task ADrawingMovedToAnotherLocation_IsKeptThereAndAnsweredWithThatLocation()
    {
        var state = server.App.Services.GetRequiredService<ServerState>();
        var drawing = state.Apply("Drawing", new { Entity = new Drawing_DTO { Uuid = Guid.NewGuid().ToString(), Name = "Pump room" } }, null, []);
        var client = await LoggedInAsync();

        using var moved = await client.DrawingPublic.Edit(drawing.Id, new DrawingCreateEdit_IDTO { LocationId = 26040 });

        Assert.Equal((drawing.Id, 26040L), (moved.Content.Id, moved.Content.Location.Id));
        Assert.Equal(26040L, ((Drawing_DTO)drawing).Location.Id);
    }

    [Fact]
    public async Task AFileTheSeedNames_IsServedAsAnAttachment()
    {
        var client = await LoggedInAsync();

        using var file = await client.SR.FileContent(300, 26070);

        using var reader = new StreamReader(file.Content);
        Assert.StartsWith("Pump P-1 data sheet", await reader.ReadToEndAsync());
    }

    [Fact]
    public async Task TheLogonBannerPage_IsServedAtTheAddressTheBannerScreenOpens()
    {
        Assert.True(TrustedServerUriPolicy.TryCreateLogonBannerUri(server.Address, true, out var banner, out _));
        Assert.True(TrustedServerUriPolicy.TryCreateRulesOfBehaviorUri(server.Address, true, out var rules, out _));
        using var http = new HttpClient();

        Assert.Contains("Authorized use only", await http.GetStringAsync(banner));
        Assert.Contains("Rules of behavior", await http.GetStringAsync(rules));
    }

    [Fact]
    public async Task APkiLogin_OpensASessionForTheUserTheClientCertificateNames()
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=tech", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.2")], false));
        using var made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddDays(1));
        using var certificate = X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
        // The machine trusts the certificate the stand-in wrote; this client trusts that one alone.
        var trusted = X509CertificateLoader.LoadCertificateFromFile(StandIn.CertificateFile(server.App));
        var handler = new HttpClientHandler
        {
            CookieContainer = new CookieContainer(), UseCookies = true, ClientCertificateOptions = ClientCertificateOption.Manual,
            ServerCertificateCustomValidationCallback = (_, presented, _, _) => presented?.Thumbprint == trusted.Thumbprint,
        };
        handler.ClientCertificates.Add(certificate);
        var client = new ImmsClientFactory(handlerProvider: () => handler).NewImmsClient(StandIn.HttpsAddress(server.App));

        using var login = await client.Authentication.LoginPki(new LoginParameters { ProviderType = AuthenticationType.Pki });

        Assert.Equal("tech", login.Content.Entity.Name);
        using var alive = await client.Authentication.Test();
        Assert.Equal(HttpStatusCode.OK, alive.StatusCode);
    }

    [Fact]
    public async Task AnExternalProvidersLogin_RedirectsToItsPageAndAcceptsTheLoginComingBackFromIt()
    {
        var client = new ImmsClientFactory().NewImmsClient(server.Address);
        var parameters = new LoginParameters { Username = "exttech", Provider = "External" };
        using var first = await client.Authentication.Login(parameters);
        Assert.False(first.Content.Success);

        // The sign-in window's browser: the provider's page on another host sends it back to the server.
        using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        using var page = await browser.GetAsync(first.Content.RedirectUrl);
        var back = page.Headers.Location;
        Assert.Equal(server.Address.Host, back.Host);

        using var login = await client.Authentication.Login(parameters, request => request.Headers.Referrer = back);
        Assert.Equal("exttech", login.Content.Entity.Name);
        using var again = await client.Authentication.Login(parameters, request => request.Headers.Referrer = back);
        Assert.False(again.Content.Success);
    }
}
