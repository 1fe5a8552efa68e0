/*
 * Tests the rules that actions apply: how case and device refresh requests are built, which
 * devices and assets the searches find, how case updates and tasks are listed, and which server
 * paths queued edits go to. Each database test builds a new database in the test's temporary
 * folder, seeds it in one data context, runs the action in a fresh context and closes the manager.
 * Server actions are committed against a handler that answers every request with 404 and records
 * each path. The test then checks the URL an edit was addressed to, and expects the commit itself
 * to fail.
 */
using System.Net;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Actions.Search;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Models.Search;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using Xunit;
using ImmsClientFactory = LordaLin.Imms.Client.ImmsClientFactory;
using INetworkStatusMonitor = LordaLin.Imms.Client.INetworkStatusMonitor;
using INetworkStatusProvider = LordaLin.Imms.Client.INetworkStatusProvider;
using NetworkStatus = LordaLin.Imms.Client.NetworkStatus;
using NetworkStatusMonitor = LordaLin.Imms.Client.NetworkStatusMonitor;
using DataContextManager = LordaLin.Imms.Data.DataContextManager;

namespace LordaLin.Imms.Tests;

/// <summary>
/// xUnit makes a new instance for each test and disposes it afterwards, so every test gets its own
/// temporary folder and database.
/// </summary>
public class ActionsRulesTests : IDisposable
{
    /// <summary>
    /// A uniquely named subdirectory of the system temp folder, with the given prefix.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory("imms-rules-").FullName;

    public void Dispose()
    {
        // Closes pooled SQLite connections first, so that no pooled connection still holds the
        // database file open when the folder is deleted.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        Directory.Delete(folder, recursive: true);
    }

    /// <summary>
    /// A fixed UTC instant, so the assertions can compare the exact value passed through a factory.
    /// </summary>
    private static readonly DateTime LastRefresh = new(2026, 3, 1, 8, 0, 0, DateTimeKind.Utc);

    [Fact]
    public void SrDetailsRefresh_ManualRefreshAsksForTheWholeCase_AutomaticOnlyForLaterChanges()
    {
        // Builds contexts that differ only in refresh mode, so any change in the request comes
        // from the mode alone.
        SrDetailsRefreshRequestContext Context(DetailsRefreshMode mode) => new()
        {
            EntityType = SrDetailsRefreshEntityType.Case,
            RefreshMode = mode,
            CaseSyncId = 42,
            UpdatedAfter = LastRefresh,
        };

        // A manual refresh drops the time filter, so the whole case comes again, and it asks by
        // the case's sync id 42.
        var manual = SrDetailsRefreshRequestFactory.Create(Context(DetailsRefreshMode.Manual));
        Assert.Null(manual.UpdatedAfter);
        Assert.Equal(new long[] { 42 }, manual.SrIds);

        // An automatic refresh keeps the last refresh time, so only changes after it are asked
        // for.
        var automatic = SrDetailsRefreshRequestFactory.Create(Context(DetailsRefreshMode.Automatic));
        Assert.Equal(LastRefresh, automatic.UpdatedAfter);

        Assert.Throws<ArgumentNullException>(() => SrDetailsRefreshRequestFactory.Create(null!));
    }

    [Fact]
    public void DeviceDetailsRefresh_OnlyAutomaticRefreshesOfProductionUsersAreIncremental()
    {
        // Device 7, contract 3 and an optional current production cell; only the mode, the
        // production flag and the cell vary.
        DeviceDetailsRefreshRequestContext Context(DetailsRefreshMode mode, bool production, long? cell) => new()
        {
            DeviceSyncIds = new HashSet<long> { 7 },
            IsProductionUser = production,
            RefreshMode = mode,
            ContractSyncIds = new HashSet<long> { 3 },
            CurrentProductionCellSyncId = cell,
            UpdatedAfter = LastRefresh,
        };

        // Production user with automatic refresh: incremental since LastRefresh, with cases, case
        // updates and device tasks, and the current cell 11 as the only production cell id.
        var productionAutomatic = DeviceDetailsRefreshRequestFactory.Create(Context(DetailsRefreshMode.Automatic, true, 11));
        Assert.Equal(LastRefresh, productionAutomatic.UpdatedAfter);
        Assert.True(productionAutomatic.IncludeSRs);
        Assert.True(productionAutomatic.IncludeSRUpdates);
        Assert.True(productionAutomatic.IncludeDeviceTasks);
        Assert.Equal(new long[] { 11 }, productionAutomatic.ProductionCellIds);

        // A manual refresh is never incremental, even for a production user, and a null cell gives
        // no production cell list.
        var productionManual = DeviceDetailsRefreshRequestFactory.Create(Context(DetailsRefreshMode.Manual, true, null));
        Assert.Null(productionManual.UpdatedAfter);
        Assert.Null(productionManual.ProductionCellIds);

        // A non-production user is not incremental even when the refresh is automatic, and gets no
        // cases or tasks, only the device ids (7).
        var otherAutomatic = DeviceDetailsRefreshRequestFactory.Create(Context(DetailsRefreshMode.Automatic, false, null));
        Assert.Null(otherAutomatic.UpdatedAfter);
        Assert.False(otherAutomatic.IncludeSRs);
        Assert.False(otherAutomatic.IncludeDeviceTasks);
        Assert.Equal(new long[] { 7 }, otherAutomatic.DeviceIds);
    }

    [Fact]
    public async System.Threading.Tasks.Task DeviceSearch_MatchesEachFullTextColumnTheTypeAndSubstrings_ButNoDisabledDevice()
    {
        var manager = await DataJobTests.NewDatabaseAsync(folder);
        await using (var dc = await manager.NewDataContext())
        {
            // Only the first device has this type, so a type hit can only come from it.
            var valve = new DeviceType { Name = "Valve body" };
            // The disabled third device also contains "pump" in its name; the single result for
            // "pump" shows it is left out.
            dc.AddRange(
                new Device { Name = "PUMP-12", DisplayName = "Feed", Description = "cooling water", Uuid = "a1b2", Type = valve },
                new Device { Name = "Gate 7", Uuid = "c3d4" },
                new Device { Name = "Pump spare", Uuid = "e5f6", Disabled = true });
            await dc.SaveChangesAsync();
        }

        // Each search runs in its own data context, against the committed rows.
        async Task<List<DeviceSearchListModel>> Search(string query)
        {
            await using var dc = await manager.NewDataContext();
            return (await new GetMatchingDevicesAction(query, null).Execute(dc)).ToList();
        }

        // Each column's snippet lands in its own field: name, display name, description, uuid.
        var byName = Assert.Single(await Search("pump"));
        // The match is wrapped in bold in the stored case ("PUMP") although the query is lower
        // case. MatchingName shows the display name with the name in parentheses.
        Assert.Equal("Feed (<b>PUMP</b>-12)", byName.MatchingName);
        Assert.Equal(["PUMP-12"], byName.IdSnippets);
        Assert.False(byName.IsIdentitySubstringMatch);
        // A display-name hit puts the display name into IdSnippets instead of the name.
        Assert.Equal("Feed", Assert.Single(await Search("feed")).IdSnippets.Single());
        Assert.StartsWith("cooling", Assert.Single(await Search("cooling")).Description);
        // A whole-uuid hit comes back with the uuid in bold.
        Assert.Equal("<b>a1b2</b>", Assert.Single(await Search("a1b2")).Uuid);

        Assert.Equal("<b>Valve</b> body", Assert.Single(await Search("valve")).DeviceType);

        // Inside a word only the substring search finds it, and marks it so.
        var inside = Assert.Single(await Search("ate"));
        // "ate" lies inside "Gate", not at a word start.
        Assert.Equal("Gate 7", inside.Name);
        Assert.True(inside.IsIdentitySubstringMatch);

        // A blank query yields no results rather than matching everything.
        Assert.Empty(await Search(" "));
        // Closed before Dispose removes the folder.
        await manager.Close();
    }

    [Fact]
    public async System.Threading.Tasks.Task AssetSearch_WithMoreThan100FullTextHits_KeepsTheBestOnes()
    {
        var manager = await DataJobTests.NewDatabaseAsync(folder);
        long best;
        await using (var dc = await manager.NewDataContext())
        {
            var pump = new Asset { Name = "Pump" };
            // A hundred longer names that also contain "pump", giving 101 full-text hits in all.
            dc.AddRange(Enumerable.Range(1, 100).Select(i => new Asset { Name = $"Pump housing spare part kit {i}" }));
            dc.Add(pump);
            await dc.SaveChangesAsync();
            // The id is read after SaveChangesAsync, once the database has assigned it.
            best = pump.Id;
        }

        await using (var dc = await manager.NewDataContext())
        {
            // Full-text rank is lower for a better hit; the plain "Pump" is the best of the 101.
            Assert.Contains(await new GetMatchingAssetsAction("pump").Execute(dc), asset => asset.Id == best);
        }
        await manager.Close();
    }

    [Fact]
    public async System.Threading.Tasks.Task AssetSearch_ForASizeInInches_FindsTheAsset()
    {
        var manager = await DataJobTests.NewDatabaseAsync(folder);
        await using (var dc = await manager.NewDataContext())
        {
            // The inch mark is a double quote inside the name, and the query must match it as
            // text.
            dc.Add(new Asset { Name = "Hose 6\"" });
            await dc.SaveChangesAsync();
        }

        await using (var dc = await manager.NewDataContext())
        {
            Assert.Single(await new GetMatchingAssetsAction("6\"").Execute(dc));
        }
        await manager.Close();
    }

    /// <summary>
    /// A session with no profile and no user session. It stands in wherever an action or
    /// FileManager needs an IHasUserSession.
    /// </summary>
    private sealed record NoSession(UserProfile UserProfile = null, UserSession UserSession = null) : IHasUserSession;

    [Fact]
    public async System.Threading.Tasks.Task CaseUpdateList_EachFilterOptionListsItsSliceOfTheCaseHistory()
    {
        var manager = await DataJobTests.NewDatabaseAsync(folder);
        await using (var dc = await manager.NewDataContext())
        {
            // The case id and the user's sync id are both 9101, matching the CaseId and UserId
            // passed to the action.
            var @case = new SR { Id = 9101, Number = "C-1" };
            var ticket = new WT { Number = "W-1", Sr = @case };
            // One case update and two work ticket updates, one with an empty description, so each
            // filter selects a different slice.
            dc.AddRange(
                new User { SyncId = 9101 },
                new SRUpdate { Sr = @case, Description = "case note" },
                new WTUpdate { Sr = @case, Wt = ticket, Description = "" },
                new WTUpdate { Sr = @case, Wt = ticket, Description = "ticket comment" });
            await dc.SaveChangesAsync();
        }

        async Task<string[]> List(UpdateFilterOptions option)
        {
            await using var dc = await manager.NewDataContext();
            var action = new GetCaseUpdateListDataAction(new FileManager(new NoSession())) { CaseId = 9101, UserId = 9101, UpdateFilterOptions = option };
            return (await action.Execute(dc))!.UpdateModels.Select(it => it.Description).ToArray();
        }

        // CaseUpdates lists only the case's own update, not those of its work ticket.
        Assert.Equal(["case note"], await List(UpdateFilterOptions.CaseUpdates));
        // A work ticket update without text is an update; with text only, a comment.
        Assert.Equal([""], await List(UpdateFilterOptions.AllWorkTicketUpdates));
        Assert.Equal(["ticket comment"], await List(UpdateFilterOptions.AllWorkTicketComments));
        // AllUpdates lists the case update and both work ticket updates, 3 in all.
        Assert.Equal(3, (await List(UpdateFilterOptions.AllUpdates)).Length);
        // The action does not handle the raw value 1 and throws ArgumentOutOfRangeException rather
        // than returning an empty list.
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => List((UpdateFilterOptions)1));
        await manager.Close();
    }

    [Fact]
    public async System.Threading.Tasks.Task CaseContainerContext_ForAMissingCase_IsNull_AndACaseWithoutCategoryLoads()
    {
        var manager = await DataJobTests.NewDatabaseAsync(folder);
        await using (var dc = await manager.NewDataContext())
        {
            dc.Add(new SR { Id = 9501, Number = "C-9501" });
            await dc.SaveChangesAsync();
        }

        await using (var dc = await manager.NewDataContext())
        {
            // An unknown case id gives null instead of throwing.
            Assert.Null(await new GetCaseContainerContextAction(9502).Execute(dc));
            var @case = await new GetCaseContainerContextAction(9501).Execute(dc);
            Assert.Equal("C-9501", @case.Number);
            // A case saved without a category still loads, with Category null.
            Assert.Null(@case.Category);
        }
        await manager.Close();
    }

    [Fact]
    public async System.Threading.Tasks.Task CaseTaskList_SortedBySystem_ListsTheTasksInDeviceNameOrder_EitherWay()
    {
        var manager = await DataJobTests.NewDatabaseAsync(folder);
        await using (var dc = await manager.NewDataContext())
        {
            var @case = new SR { Id = 9601, Number = "C-9601" };
            var ticket = new WT { Id = 9601, Number = "W-9601", Sr = @case };
            // Inserted as B, C, A, so insertion order alone cannot pass the sort checks.
            dc.AddRange(new[] { "Pump B", "Pump C", "Pump A" }.Select(name =>
                new TaskWT { Wt = ticket, Task = new DeviceTask { Name = "Check", Sr = @case, Device = new Device { Name = name } } }));
            await dc.SaveChangesAsync();
        }

        async Task<string[]> List(bool ascending, HashSet<long> workTicketIds)
        {
            await using var dc = await manager.NewDataContext();
            // The first argument selects work tickets by id, the other sets are empty, and
            // "System" sorts by device name. An empty ticket set gives the case's task list.
            var action = new GetEntityTaskListModelAction(workTicketIds, [], [], [], [], [], 0, 0, "System", ascending) { CaseId = 9601 };
            return (await action.Execute(dc)).TaskModels.Select(it => it.DeviceName).ToArray();
        }

        // The case's task list, then the work ticket's.
        Assert.Equal(["Pump A", "Pump B", "Pump C"], await List(true, []));
        Assert.Equal(["Pump C", "Pump B", "Pump A"], await List(false, []));
        // With the ticket's id 9601, the work ticket's list must sort the same way.
        Assert.Equal(["Pump A", "Pump B", "Pump C"], await List(true, [9601]));
        Assert.Equal(["Pump C", "Pump B", "Pump A"], await List(false, [9601]));
        await manager.Close();
    }

    [Fact]
    public async System.Threading.Tasks.Task CaseTaskList_OfExactlyOneFullPage_LoadsNoTaskTwiceWhenTheNextPageIsAskedFor()
    {
        var manager = await DataJobTests.NewDatabaseAsync(folder);
        await using (var dc = await manager.NewDataContext())
        {
            var @case = new SR { Id = 9602, Number = "C-9602" };
            var pump = new Device { Name = "Pump" };
            // Exactly 100 tasks, which is one page of size 100.
            dc.AddRange(Enumerable.Range(1, 100).Select(i => new DeviceTask { Name = $"Check {i}", Sr = @case, Device = pump }));
            await dc.SaveChangesAsync();
        }

        // As the full task list asks: page 0, then the next page while the last one was full.
        async Task<int> Count(int page)
        {
            await using var dc = await manager.NewDataContext();
            var action = new GetEntityTaskListModelAction([], [], [], [], [], [], 0, 0, "Due Date", true)
                { CaseId = 9602, IncludeAll = true, Page = page, PageSize = 100 };
            return (await action.Execute(dc)).TaskModels.Count;
        }

        // Page 0 is full, so the caller asks for page 1. It must skip all 100 tasks and return
        // none, not repeat any.
        Assert.Equal(100, await Count(0));
        Assert.Equal(0, await Count(1));
        await manager.Close();
    }

    /// <summary>A server that answers every request with 404, keeping the paths it was sent.</summary>
    private sealed class Refusing(List<string> paths) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            // Keeps only the path, so assertions do not depend on the host or base address.
            paths.Add(request.RequestUri!.AbsolutePath);
            return System.Threading.Tasks.Task.FromResult(new HttpResponseMessage(HttpStatusCode.NotFound) { RequestMessage = request });
        }
    }

    private sealed class NoNetworkChange : INetworkStatusProvider
    {
        /// <summary>
        /// Subscriptions are dropped, so StatusChanged never fires and the status stays at its
        /// default.
        /// </summary>
        public event EventHandler<EventArgs> StatusChanged { add { } remove { } }
        public NetworkStatus Status => default;
        public void Refresh() { }
    }

    /// <summary>Commits the queued server action against a server that refuses it; returns the path it was sent to.</summary>
    private static async Task<string> SentPathAsync<TAction>(DataContextManager manager, Func<IFileManager, IEventBus, IHasUserSession, INetworkStatusMonitor, TAction> create)
        where TAction : IServerUpdateAction
    {
        var session = new NoSession();
        var bus = new EventBus("Default");
        var action = create(new FileManager(session), bus, session, new NetworkStatusMonitor(bus, session, new NoNetworkChange()));
        var paths = new List<string>();
        // Each handler the factory creates writes into the same paths list. The base address has
        // an /app/ path below the host.
        using var client = new ImmsClientFactory(handlerProvider: () => new Refusing(paths)).NewImmsClient(new Uri("http://imms.test/app/"));
        await using (var dc = await manager.NewDataContext())
            await Assert.ThrowsAnyAsync<Exception>(() => action.Commit(dc, client));
        // Exactly one request must have been sent.
        return Assert.Single(paths);
    }

    [Fact]
    public async System.Threading.Tasks.Task AssetUpdate_OfAnAssetCreatedOffline_IsQueuedAndSentWithTheServerIdTheAssetGetsLater()
    {
        var manager = await DataJobTests.NewDatabaseAsync(folder);
        var session = new NoSession();
        CreateAssetUpdateSnapshot snapshot;
        await using (var dc = await manager.NewDataContext())
        {
            // The asset has no server id yet, as one created offline.
            var asset = new Asset { Name = "Spare pump", Uuid = Guid.NewGuid().ToString() };
            dc.AddRange(new User { SyncId = 11 }, asset);
            await dc.SaveChangesAsync();
            // The snapshot is taken while the asset has no server id (AssetSyncId is null).
            snapshot = await new CreateAssetUpdateLocalAction(session, new FileManager(session))
            {
                UserId = 11,
                EntityId = asset.Id,
                Model = new AssetUpdateModel(asset) { AssetId = asset.Id, AssetSyncId = null, Transition = null, Description = "oiled" },
            }.Execute(dc);
            // The asset's create, queued ahead of the update, brings it its server id.
            asset.SyncId = 900;
            await dc.SaveChangesAsync();
        }

        var path = await SentPathAsync(manager, (files, bus, user, network) => new CreateAssetUpdateServerAction(files, bus, user, network) { Snapshot = snapshot });

        // The path carries 900, the id the asset got after the snapshot was taken. So the id is
        // read at commit time.
        Assert.EndsWith("/Asset/900/update", path);
        // The commit also writes the server id into the snapshot's update payload.
        Assert.Equal(900, snapshot.Action.EntityUpdate.Asset.Id);
        await manager.Close();
    }

    [Theory]
    [InlineData(nameof(PMTask), nameof(MiscellaneousUsage))]
    [InlineData(nameof(DeviceTask), nameof(MiscellaneousUsage))]
    [InlineData(nameof(PMTask), nameof(MaterialUsage))]
    [InlineData(nameof(DeviceTask), nameof(MaterialUsage))]
    public async System.Threading.Tasks.Task TaskUsageEdit_IsSentToTheTasksServerId(string taskType, string usageType)
    {
        var manager = await DataJobTests.NewDatabaseAsync(folder);
        var session = new NoSession();
        var files = new FileManager(session);
        var device = taskType == nameof(DeviceTask);
        var material = usageType == nameof(MaterialUsage);
        Func<IFileManager, IEventBus, IHasUserSession, INetworkStatusMonitor, IServerUpdateAction> server;
        await using (var dc = await manager.NewDataContext())
        {
            // The task's server id is 500, while the local id is assigned by the database.
            ImmsTask task = device ? new DeviceTask { SyncId = 500, Name = "Lubrication" } : new PMTask { SyncId = 500, Name = "Lubrication" };
            ResourceUsage usage = material ? new MaterialUsage() : new MiscellaneousUsage();
            usage.SyncId = 700;
            usage.Name = "Rags";
            usage.Uuid = Guid.NewGuid().ToString();
            usage.Cost = new Price { Amount = 1 };
            // Server id 600 for the update that owns the usage, and usage 700 above, give the
            // three ids the path must carry.
            usage.Update = device ? new DeviceTaskUpdate { SyncId = 600, Task = task } : new PMTaskUpdate { SyncId = 600, Task = task };
            dc.AddRange(new User { SyncId = 11 }, usage);
            await dc.SaveChangesAsync();
            // With a local id other than 500, a 500 in the path can only come from the server id.
            Assert.NotEqual(500, task.Id);
            var model = new ResourceUsageUpdateModel
            {
                Type = material ? ResourceUsageModelType.MaterialUsage : ResourceUsageModelType.MiscellaneousUsage,
                Name = "Rags", ResourceAmount = 2, RelatedObjectId = task.Id,
            };
            // Chooses the matching local and server edit actions for the task and usage kind. The
            // default case is a device task with miscellaneous usage.
            switch ((device, material))
            {
                case (false, false):
                    var pmMiscellaneous = await new EditPmTaskMiscellaneousUsageLocalAction(session, files) { UserId = 11, EntityId = usage.Id, Model = model }.Execute(dc);
                    server = (f, b, u, n) => new EditPmTaskMiscellaneousUsageServerAction(f, b, u, n) { Snapshot = pmMiscellaneous };
                    break;
                case (false, true):
                    var pmMaterial = await new EditPmTaskMaterialUsageLocalAction(session, files) { UserId = 11, EntityId = usage.Id, Model = model }.Execute(dc);
                    server = (f, b, u, n) => new EditPmTaskMaterialUsageServerAction(f, b, u, n) { Snapshot = pmMaterial };
                    break;
                case (true, true):
                    var deviceMaterial = await new EditDeviceTaskMaterialUsageLocalAction(session, files) { UserId = 11, EntityId = usage.Id, Model = model }.Execute(dc);
                    server = (f, b, u, n) => new EditDeviceTaskMaterialUsageServerAction(f, b, u, n) { Snapshot = deviceMaterial };
                    break;
                default:
                    var deviceMiscellaneous = await new EditDeviceTaskMiscellaneousUsageLocalAction(session, files) { UserId = 11, EntityId = usage.Id, Model = model }.Execute(dc);
                    server = (f, b, u, n) => new EditDeviceTaskMiscellaneousUsageServerAction(f, b, u, n) { Snapshot = deviceMiscellaneous };
                    break;
            }
        }

        var path = await SentPathAsync(manager, server);

        // For example, a PMTask with MaterialUsage must end in
        // /PMTask/500/Update/600/MaterialUsage/700.
        Assert.EndsWith($"/{taskType}/500/Update/600/{usageType}/700", path);
        await manager.Close();
    }
}
