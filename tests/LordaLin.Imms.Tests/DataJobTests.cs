/*
 * Tests the local SQLite data layer against databases built as the program builds them, with
 * DataContextManager.Initialize running scripts and migrations under the compiled model. Each test
 * writes through one context and checks through a new one, so what it reads comes from the file
 * and not from the change tracker; it closes the manager at the end. The area covered is entity
 * and relation mapping and DataImport of downloaded DTOs matched by sync id. It also covers the
 * server-driven case cleanup, orphan cleanup, integrity-check cancellation and user permission
 * checks. Each test instance gets its own temporary folder, and Dispose removes it.
 */
using ImmsServer;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.CompiledModel;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.DependencyInjection;
using Task = System.Threading.Tasks.Task;

namespace LordaLin.Imms.Tests;

public class DataJobTests : IDisposable
{
    /// <summary>
    /// Contract whose cases the download test asks for.
    /// </summary>
    private const long ContractId = 100;
    /// <summary>
    /// A new temporary folder per test-class instance, so each test's database file is separate.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory("imms-data-").FullName;

    public void Dispose()
    {
        // Pooled SQLite connections can keep the database file open; clearing them first lets the
        // folder delete succeed.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        Directory.Delete(folder, recursive: true);
    }

    /// <summary>The program's database manager: the compiled model and the embedded scripts with the code migrations.</summary>
    internal static DataContextManager NewManager() => new(
        new DbContextOptionsBuilder<DataContext>().UseModel(DataContextModel.Instance).Options,
        new CustomEmbeddedScriptAndCodeProvider(new ServiceFactory(new ServiceCollection().BuildServiceProvider())));

    /// <summary>A database made as the program makes it: the embedded scripts, then the code migrations, with the compiled model.</summary>
    internal static async Task<DataContextManager> NewDatabaseAsync(string folder)
    {
        var manager = NewManager();
        // Brings the database file in the test folder up to the schema the scripts and migrations
        // define.
        await manager.Initialize(Path.Combine(folder, "imms.db"), DbInitStrategy.PerformUpgrade);
        return manager;
    }

    /// <summary>
    /// Builds an in-memory user with a single permission linked to the given contract ids; a global
    /// permission is built here with no contracts.
    /// </summary>
    private static User UserWithPermission(string entity, PermissionMode mode, bool global, params long[] contractIds) => new()
    {
        Permissions =
        [
            new UserPermission
            {
                Entity = entity,
                Mode = mode,
                Global = global,
                Contracts = contractIds.Select(id => new UserPermissionContract { ContractId = id }).ToList(),
            },
        ],
    };

    [Fact]
    public async Task NewDatabaseRoundTripsAnEntityWithItsRelations()
    {
        var manager = await NewDatabaseAsync(folder);

        await using (var dc = await manager.NewDataContext())
        {
            // SyncId holds the server id; only the building may be a root.
            var building = new LocationType { SyncId = 7, Name = "Building", CanBeRoot = true };
            var room = new LocationType { SyncId = 8, Name = "Room" };
            // The join row links room to building as its allowed parent; saving both types
            // together stores the join row too.
            room.AllowedParents = new ObservableHashSet<LocationTypeParent> { new() { Type = room, Parent = building } };
            dc.AddRange(building, room);
            await dc.SaveChangesAsync();
        }

        await using (var dc = await manager.NewDataContext())
        {
            var room = await dc.Set<LocationType>().Include(it => it.AllowedParents).ThenInclude(it => it.Parent).SingleAsync(it => it.SyncId == 8);
            Assert.Equal("Room", room.Name);
            var parent = Assert.Single(room.AllowedParents);
            Assert.Equal("Building", parent.Parent!.Name);
            Assert.True(parent.Parent.CanBeRoot);
        }

        await manager.Close();
    }

    [Fact]
    public async Task EveryTableOfTheCompiledModelReadsOnANewDatabase()
    {
        var manager = await NewDatabaseAsync(folder);
        // Picks the parameterless generic DbContext.Set<T>() among the Set overloads.
        var set = typeof(DbContext).GetMethods().Single(it => it.Name == nameof(DbContext.Set) && it.GetParameters().Length == 0);
        var failures = new List<string>();
        await using (var dc = await manager.NewDataContext())
        {
            // Skips owned types, derived types and shared-type entities, which cannot be queried
            // through their own Set<T>() this way.
            foreach (var type in DataContextModel.Instance.GetEntityTypes().Where(it => !it.IsOwned() && it.BaseType == null && !it.HasSharedClrType))
            {
                try
                {
                    // Take(1) is enough to make SQLite run a select on the table, which fails if
                    // the table or a mapped column does not exist.
                    _ = ((IQueryable<object>)set.MakeGenericMethod(type.ClrType).Invoke(dc, null)!).Take(1).ToList();
                }
                catch (Exception e)
                {
                    // Keeps the inner exception when there is one, and only the first line of the
                    // message, so each failing type gives a short entry.
                    failures.Add($"{type.ClrType.Name}: {(e.InnerException ?? e).Message.Split('\n')[0]}");
                }
            }
        }

        await manager.Close();
        // Failures are collected rather than asserted one by one, so a single run reports every
        // table that fails.
        Assert.Empty(failures);
    }

    [Fact]
    public async Task UsersAndSrsQueryWithTheirSubscriptions()
    {
        var manager = await NewDatabaseAsync(folder);

        await using (var dc = await manager.NewDataContext())
        {
            var user = new User { SyncId = 3, FirstName = "Ada", LastName = "King", FullName = "Ada King" };
            var second = new User { SyncId = 4, FirstName = "Bo", LastName = "Lind", FullName = "Bo Lind" };
            var sr = new SR { SyncId = 9 };
            // Both users subscribe to the same case through separate subscription rows.
            dc.AddRange(user, second, sr, new SRSubscriptionMobile { Sr = sr, Person = user }, new SRSubscriptionMobile { Sr = sr, Person = second });
            await dc.SaveChangesAsync();
        }

        await using (var dc = await manager.NewDataContext())
        {
            var user = await dc.Users.Include(it => it.SrSubscriptionMobiles).ThenInclude(it => it.Sr).SingleAsync(it => it.SyncId == 3);
            Assert.Equal(9, Assert.Single(user.SrSubscriptionMobiles).Sr!.SyncId);

            var sr = await dc.Set<SR>().Include(it => it.PersonNotificationSubscribers).ThenInclude(it => it.Person).SingleAsync();
            // Ordered before comparing, because the query gives no order for the subscribers.
            Assert.Equal(["Ada King", "Bo Lind"], sr.GetNotified().Select(it => it.FullName).Order());
        }

        await manager.Close();
    }

    [Fact]
    public async Task ImportStoresDownloadedDtosAndUpdatesThemBySyncId()
    {
        var manager = await NewDatabaseAsync(folder);

        await using (var dc = await manager.NewDataContext())
        {
            // Each DTO's Id is stored as the entity's SyncId.
            var import = DataImport.NewDataModelImport(dc)
                .AddRange([new LocationType_DTO { Id = 7, Name = "Building", CanBeRoot = true }, new LocationType_DTO { Id = 8, Name = "Room" }])
                .Build();
            await import.RunImport(dc);
        }

        await using (var dc = await manager.NewDataContext())
        {
            // The second import sends id 8 again with a new name; the count of 2 below shows that
            // it updated the existing row instead of adding one.
            var import = DataImport.NewDataModelImport(dc)
                .Add(new LocationType_DTO { Id = 8, Name = "Office" })
                .Build();
            await import.RunImport(dc);
        }

        await using (var dc = await manager.NewDataContext())
        {
            var names = await dc.Set<LocationType>().OrderBy(it => it.SyncId).Select(it => new { it.SyncId, it.Name, it.CanBeRoot }).ToListAsync();
            Assert.Equal(2, names.Count);
            // Type 7 was not in the second import, so its name and CanBeRoot flag stay as first
            // stored.
            Assert.Equal((7L, "Building", true), (names[0].SyncId!.Value, names[0].Name, names[0].CanBeRoot));
            Assert.Equal((8L, "Office"), (names[1].SyncId!.Value, names[1].Name));
        }

        await manager.Close();
    }

    [Fact]
    public async Task ImportStoresDownloadedLocationsAssetsAndInvoicesWithTheirLinks()
    {
        var manager = await NewDatabaseAsync(folder);
        // The asset below refers to this same location object, and each invoice item points back
        // to its invoice, so the import has to handle shared and cyclic references.
        var location = new Location_MDTO { Id = 20, Name = "Plant 1", Type = new LocationType_DTO { Id = 7, Name = "Building" }, Address = new Address_DTO { City = "Leeds" }, MaterializedPath = new MaterializedPath_DTO { Path = "20" } };
        var invoice = new Invoice_DTO { Id = 40, Number = "INV-40", Total = new Price_DTO { Amount = 12.5m } };
        invoice.Items = [new InvoiceItem_DTO { Id = 41, Description = "Seal kit", Invoice = invoice }];

        await using (var dc = await manager.NewDataContext())
        {
            var import = DataImport.NewDataModelImport(dc)
                .AddRange([location, new Asset_DTO { Id = 30, Name = "Pump P-1", Location = location }, invoice])
                .Build();
            await import.RunImport(dc);
        }

        await using (var dc = await manager.NewDataContext())
        {
            var asset = await dc.Set<Asset>().Include(it => it.Location).SingleAsync();
            // The asset's location is linked through sync id 20, with its address and path read
            // back from the database.
            Assert.Equal((30L, "Pump P-1", 20L, "Plant 1", "Leeds", "20"), (asset.SyncId!.Value, asset.Name, asset.Location!.SyncId!.Value, asset.Location.Name, asset.Location.Address!.City, asset.Location.MaterializedPath!.Path));
            var stored = await dc.Set<Invoice>().Include(it => it.Items).SingleAsync();
            Assert.Equal((40L, "INV-40", 12.5m), (stored.SyncId!.Value, stored.Number, stored.Total!.Amount));
            Assert.Equal("Seal kit", Assert.Single(stored.Items!).Description);
        }

        await manager.Close();
    }

    [Fact]
    public async Task ImportStoresAWorkTicketUpdateWithItsGeolocation()
    {
        var manager = await NewDatabaseAsync(folder);

        await using (var dc = await manager.NewDataContext())
        {
            var import = DataImport.NewDataModelImport(dc)
                .Add(new WTUpdate_DTO { Id = 60, Geolocation = new Geolocation_DTO { Latitude = 53.8f, Longitude = -1.5f } })
                .Build();
            await import.RunImport(dc);
        }

        await using (var dc = await manager.NewDataContext())
        {
            var update = await dc.Set<Data.Entities.WTUpdate>().SingleAsync();
            Assert.Equal((53.8f, -1.5f), (update.Geolocation?.Latitude, update.Geolocation?.Longitude));
        }

        await manager.Close();
    }

    [Fact]
    public async Task DeletingAWorkForm_DeletesTheRuleLinksThatUseIt()
    {
        var manager = await NewDatabaseAsync(folder);

        await using (var dc = await manager.NewDataContext())
        {
            var form = new WorkForm { SyncId = 5, Name = "Inspection" };
            var rule = new PMRule { SyncId = 6 };
            dc.AddRange(form, rule, new PMRuleDevice { SyncId = 7, Rule = rule, WorkForm = form }, new PMRuleDeviceType { SyncId = 8, Rule = rule, WorkForm = form });
            await dc.SaveChangesAsync();
        }

        await using (var dc = await manager.NewDataContext())
        {
            // The rule's links are loaded, so the context itself sees which rows use the form.
            _ = await dc.Set<PMRule>().Include(it => it.Devices).Include(it => it.DeviceTypes).SingleAsync();
            // Only the form is removed; the rule rows that use it are expected to be deleted with
            // it.
            dc.Remove(await dc.Set<WorkForm>().SingleAsync());
            await dc.SaveChangesAsync();
        }

        await using (var dc = await manager.NewDataContext())
        {
            Assert.Empty(await dc.Set<PMRuleDevice>().ToListAsync());
            Assert.Empty(await dc.Set<PMRuleDeviceType>().ToListAsync());
        }

        await manager.Close();
    }

    [Fact]
    public async Task AGlobalCaseAssignPermissionInUpdateMode_LeavesOnlyTheContractsReadPermission()
    {
        var manager = await NewDatabaseAsync(folder);

        await using (var dc = await manager.NewDataContext())
        {
            // Id and SyncId are both 870, the id the permission query below takes.
            var contract = new Contract { Id = 870, SyncId = 870, Name = "North plant" };
            var user = new User { SyncId = 871, FullName = "Ada King", Status = UserStatus.Enabled };
            // Two case-assign permissions for one user: a global one in Update mode and a Read one
            // scoped to contract 870.
            dc.AddRange(contract, user,
                new UserPermission { User = user, Entity = PermissionTypes.CaseCanBeAssigned, Mode = PermissionMode.Update, Global = true },
                new UserPermission { User = user, Entity = PermissionTypes.CaseCanBeAssigned, Mode = PermissionMode.Read, Contracts = new ObservableHashSet<UserPermissionContract> { new() { Contract = contract } } });
            await dc.SaveChangesAsync();
        }

        await using (var dc = await manager.NewDataContext())
        {
            // For contract 870 exactly one permission comes back, and it is not global, so the
            // global Update permission was left out.
            var permissions = await Data.Queries.CaseCreateQueries.GetCaseAssignableUserPermissionsAsync(dc, 870, default);
            Assert.False(Assert.Single(permissions).Value.Global);
        }

        await manager.Close();
    }

    [Fact]
    public async Task ALaterDownloadWhoseIdsOmitACaseRemovesIt()
    {
        // A local server started on a free port; the client logs in as tech before downloading.
        await using var server = StandIn.Build(["--Port=0"]);
        await server.StartAsync();
        var client = new ImmsClientFactory().NewImmsClient(StandIn.Address(server));
        using (var login = await client.Authentication.Login(new LoginParameters { Username = "tech", Password = "tech-pass", Provider = "Internal" }))
            Assert.True(login.Content.Success);
        var manager = await NewDatabaseAsync(folder);

        await using (var dc = await manager.NewDataContext())
        {
            // An earlier download left cases 300 and 301 (the server has since deleted 301); one case is only local.
            dc.AddRange(new SR { SyncId = 300, Name = "Leaking seal on P-1" }, new SR { SyncId = 301, Name = "Duplicate of SR-300" }, new SR { Name = "Not yet uploaded" });
            await dc.SaveChangesAsync();

            // Downloads the cases of ContractId; cases whose sync id is missing from the server's
            // id list are removed locally.
            await new GetAllCasesNetworkAction(new HashSet<long> { ContractId }).Execute(dc, client);
        }

        await using (var dc = await manager.NewDataContext())
        {
            var left = await dc.Set<SR>().OrderBy(it => it.Name).Select(it => new { it.SyncId, it.Name }).ToListAsync();
            // Ordered by name: case 300 stays, 301 is gone and the local case with a null SyncId
            // is kept.
            Assert.Equal([(300L, "Leaking seal on P-1"), (null, "Not yet uploaded")], left.Select(it => (it.SyncId, it.Name)));
        }

        await manager.Close();
    }

    [Fact]
    public async Task TheCleanupAfterARefresh_KeepsLocalAutomaticWorkflowUpdatesNotYetUploaded()
    {
        var manager = await NewDatabaseAsync(folder);

        await using (var dc = await manager.NewDataContext())
        {
            // A completed task moved a device and its case on by their automatic transitions; neither update is uploaded yet.
            var device = new Device { Name = "P-1" };
            var deviceRecord = new DeviceStateUpdateRecord { Device = device, Transition = new DeviceMachineTransition { Name = "Start" } };
            var @case = new SR { Name = "Leaking seal on P-1" };
            var caseRecord = new SRStateUpdateRecord { Sr = @case, Transition = new SRMachineTransition { Name = "Work" } };
            dc.AddRange(
                new Data.Entities.DeviceUpdate { Device = device, StateUpdate = deviceRecord, Description = AppResources.AutomaticWorkflowUpdate },
                new Data.Entities.SRUpdate { Sr = @case, StateUpdate = caseRecord, Description = AppResources.AutomaticWorkflowUpdate });
            await dc.SaveChangesAsync();

            // The cleanup must find nothing to delete: both updates still reference their state
            // records.
            Assert.Equal(0, (await new Actions.DeleteOrphanDataAction().ExecuteWithResultAsync(dc)).DeletedRowCount);
        }

        await using (var dc = await manager.NewDataContext())
        {
            // Each update still exists with its state-update link in place.
            Assert.NotNull(await dc.Set<Data.Entities.DeviceUpdate>().SingleOrDefaultAsync(it => it.StateUpdateId != null));
            Assert.NotNull(await dc.Set<Data.Entities.SRUpdate>().SingleOrDefaultAsync(it => it.StateUpdateId != null));
        }

        await manager.Close();
    }

    [Fact]
    public async Task ADrawingsActivityList_FollowsTheWorkPackagePickedEachTime()
    {
        var manager = await NewDatabaseAsync(folder);

        await using (var dc = await manager.NewDataContext())
        {
            // A device with an ad hoc task in each of two work packages (ids apart from other tests' devices and cases).
            var device = new Device { Id = 9001, Name = "P-1" };
            SR first = new() { Id = 9101, Name = "Package 1" }, second = new() { Id = 9102, Name = "Package 2" };
            dc.AddRange(
                new DeviceTask { Device = device, Sr = first, TaskSet = new TaskSet(), TaskTemplate = new DeviceTaskTemplate { Name = "Inspect" } },
                new DeviceTask { Device = device, Sr = second, TaskSet = new TaskSet(), TaskTemplate = new DeviceTaskTemplate { Name = "Seal" } });
            await dc.SaveChangesAsync();

            // Builds the activity list for this device with one selected work package and returns
            // the activity names.
            async Task<string[]> ActivitiesAsync(SR package) => (await new Actions.GetWorkActivityListModelAction
            {
                DeviceIds = [device.Id],
                DrawingModel = new Models.DrawingModel { SelectedWorkPackageIds = [package.Id] },
            }.Execute(dc)).WorkActivities.Select(it => it.Name).ToArray();

            // Each package shows only the task it holds, so the list follows the package chosen on
            // each call.
            Assert.Equal(["Inspect"], await ActivitiesAsync(first));
            Assert.Equal(["Seal"], await ActivitiesAsync(second));
        }

        await manager.Close();
    }

    [Fact]
    public async Task AServedFeedbackSettingWithAnEmailAndNoJiraFlag_ReadsBackWithItsEmail()
    {
        var manager = await NewDatabaseAsync(folder);

        // The feedback setting carries only an email; no other flag is set.
        await using (var dc = await manager.NewDataContext())
            await DataImport.NewDataModelImport(dc)
                .Add(new InstanceSetting_MDTO { Id = 1, FeedbackSetting = new InstanceSettingFeedbackSetting_MDTO { Email = "support@plant.example" } })
                .Build().RunImport(dc);

        // The included feedback setting must come back with the same email.
        await using (var dc = await manager.NewDataContext())
            Assert.Equal("support@plant.example", (await dc.Set<InstanceSetting>().Include(it => it.FeedbackSetting).SingleAsync()).FeedbackSetting?.Email);

        await manager.Close();
    }

    [Fact]
    public async Task TwoChoicesOfOneTemplateElementAndTwoTimesOfOneSiteAttribute_AllReadBack()
    {
        var manager = await NewDatabaseAsync(folder);

        await using (var dc = await manager.NewDataContext())
        {
            // One attribute is shared by all four value rows, so each owner holds two rows for the
            // same attribute.
            var attribute = new EavAttribute { Name = "Finish" };
            var element = new AssemblyTemplateElement { Name = "Rack" };
            // Two choice rows with the same element and attribute, each with its own choice value.
            element.ChoiceFields = new ObservableHashSet<AssemblyTemplateElementAttributeChoice>
            {
                new() { Attribute = attribute, Value = new AttributeChoice { Attribute = attribute } },
                new() { Attribute = attribute, Value = new AttributeChoice { Attribute = attribute } },
            };
            var site = new Location { Name = "Plant" };
            // Two datetime rows with the same location and attribute, differing only in their
            // value.
            site.TimeFields = new ObservableHashSet<LocationAttributeDatetime>
            {
                new() { Attribute = attribute, Value = new DateTime(2024, 1, 1) },
                new() { Attribute = attribute, Value = new DateTime(2024, 2, 1) },
            };
            dc.AddRange(element, site);
            await dc.SaveChangesAsync();
        }

        await using (var dc = await manager.NewDataContext())
        {
            // Both choice rows read back, so rows with the same owner and attribute do not replace
            // each other.
            Assert.Equal(2, (await dc.Set<AssemblyTemplateElement>().Include(it => it.ChoiceFields).SingleAsync()).ChoiceFields!.Count);
            Assert.Equal(2, (await dc.Set<Location>().Include(it => it.TimeFields!).ThenInclude(it => it.Attribute).SingleAsync()).TimeFields!.Count(it => it.Attribute?.Name == "Finish"));
        }

        await manager.Close();
    }

    [Fact]
    public async Task ClearingABoundValuesJobsAssetModel_KeepsTheJobWithNoModel()
    {
        var manager = await NewDatabaseAsync(folder);

        await using (var dc = await manager.NewDataContext())
        {
            // The job is saved with a new asset model, so it starts with a model id set.
            dc.Add(new DevicesAssetModelBoundValuesJob { SyncId = 5, AssetModel = new AssetModel { Name = "Pump" } });
            await dc.SaveChangesAsync();
        }

        await using (var dc = await manager.NewDataContext())
        {
            (await dc.Set<DevicesAssetModelBoundValuesJob>().Include(it => it.AssetModel).SingleAsync()).AssetModel = null;
            await dc.SaveChangesAsync();
        }

        await using (var dc = await manager.NewDataContext())
            Assert.Null((await dc.Set<DevicesAssetModelBoundValuesJob>().SingleAsync(it => it.SyncId == 5)).AssetModelId);

        await manager.Close();
    }

    [Fact]
    public async Task AnIntegrityCheckCancelledWhileAContextIsOpen_LeavesTheDatabaseOpenToNewContexts()
    {
        var manager = await NewDatabaseAsync(folder);
        await manager.Close();
        // Opened again, the file is due its integrity check, which waits for open contexts to close.
        await manager.Initialize(Path.Combine(folder, "imms.db"), DbInitStrategy.PerformUpgrade);

        using var cancel = new CancellationTokenSource();
        // This context stays open while the check runs, so the check is still waiting when it is
        // cancelled.
        await using (await manager.NewDataContext())
        {
            var check = manager.PerformPendingIntegrityCheckAsync(cancel.Token);
            await cancel.CancelAsync();
            // Cancelling the token ends the check with an OperationCanceledException.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => check);
        }

        // Bounds the wait, so a manager that still blocked new contexts after the cancelled check
        // would fail the test within ten seconds rather than hang it.
        using var wait = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        await using (var dc = await manager.NewDataContext(wait.Token))
            Assert.Empty(await dc.Set<SR>().ToListAsync());

        await manager.Close();
    }

    [Fact]
    public void ContractPermissionCoversOnlyItsContractsAndGlobalCoversAll()
    {
        // A Read permission for drawings scoped to contract 5 only.
        var scoped = UserWithPermission(PermissionTypes.Drawing, PermissionMode.Read, global: false, 5);
        Assert.True(scoped.CanReadDrawing(5));
        Assert.False(scoped.CanReadDrawing(6));
        // A Read permission does not grant Create, even on its own contract.
        Assert.False(scoped.HasPermission(PermissionTypes.Drawing, PermissionMode.Create, 5L));

        var global = UserWithPermission(PermissionTypes.Drawing, PermissionMode.Read, global: true);
        // A global permission with no contract links covers contract 6 too.
        Assert.True(global.CanReadDrawing(6));
    }

    [Fact]
    public void PermissionsNotLoadedAreAnErrorNotADenial()
    {
        // Null Permissions means the collection was not loaded; the check throws instead of
        // answering false.
        var user = new User { Permissions = null };
        Assert.Throws<InvalidOperationException>(() => user.HasPermission(PermissionTypes.Drawing, PermissionMode.Read, 5L));
    }
}
