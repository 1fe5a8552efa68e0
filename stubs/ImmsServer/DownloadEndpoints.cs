// Stand-in for the maintenance server: the static-data and per-contract downloads (updatedAfter, ids lists, deletions).
using LordaLin.Imms.Client;

namespace ImmsServer;

/// <summary>
/// Lists from the state: each takes contractId(s) and updatedAfter (epoch ms) and returns the
/// live entities changed since; "ids" lists every live one when returnAllIds or updatedAfter is sent.
/// </summary>
public static class DownloadEndpoints
{
    /// <summary>Path → kind of the plain per-contract lists the loaders call.</summary>
    private static readonly (string Path, string Kind)[] Lists =
    [
        ("SR/all", "SR"), ("SR", "SR"), ("WT", "WT"), ("Device/all", "Device"), ("Device", "Device"), ("Asset", "Asset"),
        ("Location", "Location"), ("Task", "Task"), ("DeviceTask", "DeviceTask"), ("PMTask", "PMTask"), ("Activity", "Activity"),
        ("DrawingSet", "DrawingSet"), ("Drawing", "Drawing"), ("SRFormTask", "SRFormTask"), ("WTFormTask", "WTFormTask"),
        ("DeviceTaskTemplate", "DeviceTaskTemplate"), ("DeviceTaskSetTemplate", "DeviceTaskSetTemplate"), ("SRTaskRule", "SRTaskRule"),
        ("WorkForm", "WorkForm"), ("JobNumber", "JobNumber"), ("LaborCategory", "LaborCategory"), ("DeviceLink", "DeviceLink"),
    ];

    public static void Map(RouteGroupBuilder secured)
    {
        secured.MapGet("StaticData", StaticData);
        foreach (var (path, kind) in Lists)
        {
            secured.MapGet(path, (HttpRequest request, ServerState state) => List(request, state, kind));
            if (!path.Contains('/'))
                secured.MapGet(path + "/{id:long}", (long id, ServerState state) =>
                    Wire.List(state, state.Query(kind, null, null, new HashSet<long> { id }).Data));
        }
        secured.MapGet("SRUpdate", (HttpRequest request, ServerState state) => Updates(request, state, "SR", "srId"));
        secured.MapGet("WTUpdate", (HttpRequest request, ServerState state) => Updates(request, state, "WT", "wtId"));
        secured.MapGet("SR/ids", (HttpRequest request, ServerState state) => Ids(request, state, "SR"));
        secured.MapGet("Device/ids", (HttpRequest request, ServerState state) => Ids(request, state, "Device"));
        secured.MapGet("SR/deleted/entityIds", (HttpRequest request, ServerState state) =>
            Wire.Json(state, new IdListResult { Data = state.DeletedIds("SR", Wire.Time(request, "deletedAfter")) }));
        secured.MapGet("Asset/deletedIds", (HttpRequest request, ServerState state) =>
            Wire.Json(state, new IdListResult { Data = state.DeletedIds("Asset", Wire.Time(request, "updatedAfter")) }));
        secured.MapPost("Device/devices", async (HttpRequest request, ServerState state) =>
        {
            var body = await Wire.Read<DevicePostIdsGetData>(state, request);
            return Wire.List(state, state.Query("Device", null, null, body.DeviceIds?.ToHashSet() ?? []).Data);
        });
        secured.MapPost("Device/contractids", async (HttpRequest request, ServerState state) =>
        {
            var body = await Wire.Read<DevicePostIdsGetData>(state, request);
            var devices = state.Query("Device", null, null, body.DeviceIds?.ToHashSet() ?? []).Data;
            return Wire.List(state, devices.Select(d => new DeviceContractMap_MDTO { Id = d.Id, DeviceId = d.Id, ContractIds = EntityGraph.ContractIds(d).ToList() }));
        });
        secured.MapPost("DeviceUpdate", async (HttpRequest request, ServerState state) =>
        {
            var body = await Wire.Read<DeviceUpdateFetchData>(state, request);
            return Wire.List(state, state.Updates("Device", body.ContractIds, null, body.DeviceIds));
        });
        secured.MapPost("Task/entities", async (HttpRequest request, ServerState state) =>
        {
            var body = await Wire.Read<TaskGetAllList>(state, request);
            var refs = new HashSet<long>((body.DeviceIds ?? new HashSet<long>()).Concat(body.SrIds ?? new HashSet<long>()));
            var (data, ids) = state.Query("Task", null, null, null, dto => refs.Count == 0 || Refers(dto, refs));
            return Wire.List(state, data, body.ReturnAllIds ? ids : null);
        });
        secured.MapPost("DeviceTypeAttributeStateBehavior/entities", async (HttpRequest request, ServerState state) =>
        {
            var body = await Wire.Read<DeviceTypeAttributeStateBehaviorGetData>(state, request);
            var types = body.DeviceTypeIds ?? new HashSet<long>();
            return Wire.List(state, state.Query("DeviceTypeAttributeStateBehavior", body.ContractIds, null, null,
                dto => types.Count == 0 || EntityGraph.Get(dto, "DeviceType") is EntityWithId_DTO t && types.Contains(t.Id)).Data);
        });
        secured.MapPost("SR/refresh", async (HttpRequest request, ServerState state) =>
        {
            var body = await Wire.Read<SRsGet>(state, request);
            return Wire.List(state, state.Query("SR", null, body.UpdatedAfter, body.SrIds?.ToHashSet() ?? []).Data);
        });
        secured.MapPost("Device/refresh", async (HttpRequest request, ServerState state) =>
            Wire.Json(state, DeviceBundle(state, await Wire.Read<DevicesGet>(state, request))));
        // Spares: the assets of the contracts that no device holds.
        secured.MapGet("Asset/spare", (HttpRequest request, ServerState state) =>
        {
            var installed = state.Query("Device", null, null).Data.Select(d => ((DeviceBase_DTO)d).Asset?.Id).ToHashSet();
            return List(request, state, "Asset", dto => !installed.Contains(dto.Id));
        });
        secured.MapPost("Asset/assets", async (HttpRequest request, ServerState state) =>
            Wire.List(state, state.Query("Asset", null, null, (await Wire.Read<AssetIdsData_Dto>(state, request)).AssetIds?.ToHashSet() ?? []).Data));
        secured.MapPost("PMTask/tasks", async (HttpRequest request, ServerState state) =>
            Wire.List(state, state.Query("PMTask", null, null, (await Wire.Read<PMTaskIdsGetList>(state, request)).TaskIds?.ToHashSet() ?? []).Data));
        secured.MapGet("Device/{id:long}/SR", (long id, ServerState state) =>
            Wire.List(state, state.Query("SR", null, null, null, dto => Refers(dto, new HashSet<long> { id })).Data));
        secured.MapGet("Device/{id:long}/Update", (long id, HttpRequest request, ServerState state) =>
            Wire.List(state, state.Updates("Device", null, Wire.Time(request, "updatedAfter"), new HashSet<long> { id })));
        secured.MapGet("SR/{id:long}/Device", (long id, ServerState state) =>
        {
            var (cases, _) = state.Query("SR", null, null, new HashSet<long> { id });
            var deviceIds = new HashSet<long>();
            foreach (var sr in cases)
                EntityGraph.Walk(sr, part => { if (part is Device_DTO) deviceIds.Add(part.Id); });
            return Wire.List(state, deviceIds.Count == 0 ? [] : state.Query("Device", null, null, deviceIds).Data);
        });
        secured.MapPost("SR/contractsdevices", async (HttpRequest request, ServerState state) =>
        {
            var body = await Wire.Read<SRForContractsAndDevicesGetList>(state, request);
            var devices = body.DeviceIds ?? new HashSet<long>();
            return Wire.List(state, state.Query("SR", null, null, null, dto => Refers(dto, devices)).Data);
        });
        secured.MapPost("PMTask/recentCompleted", async (HttpRequest request, ServerState state) =>
        {
            var devices = await Wire.Read<HashSet<long>>(state, request);
            return Wire.List(state, state.Query("PMTask", null, null, null, dto => Refers(dto, devices)).Data);
        });
        secured.MapPost("User/SR/openWork", async (HttpRequest request, ServerState state) => OpenWork(state, "SR", await Wire.Read<SROpenWorkConfig>(state, request)));
        secured.MapPost("User/WT/openWork", async (HttpRequest request, ServerState state) => OpenWork(state, "WT", await Wire.Read<WTOpenWorkConfig>(state, request)));
        secured.MapPost("Drawing/DevicesForDrawingsMapList", async (HttpRequest request, ServerState state) =>
        {
            var body = await Wire.Read<DevicesForDrawingsData>(state, request);
            var drawings = body.DrawingIds?.ToHashSet() ?? [];
            return Wire.List(state, state.Query("DrawingAssembly", body.ContractIds, null, null,
                dto => drawings.Count == 0 || EntityGraph.Get(dto, "Drawing") is EntityWithId_DTO d && drawings.Contains(d.Id)).Data);
        });
        // The ACC model viewer links live in Autodesk's cloud, which this stand-in keeps no models of: no device has one.
        secured.MapPost("Device/AccViewer", (ServerState state) => Wire.List(state, Array.Empty<DeviceAccDrawing_MDTO>()));
        secured.MapGet("SR/contractworkperformedIds", (HttpContext http, ServerState state) =>
        {
            long userId = Wire.User(http).Id;
            int days = (int)(Wire.Long(http.Request, "resolveInLastDays") ?? 0);
            DateTime? since = days > 0 ? DateTime.UtcNow.AddDays(-days) : Wire.Time(http.Request, "updatedAfter");
            var (cases, _) = state.Query("SR", null, since, null, dto => Mentions(dto, userId));
            return Wire.Json(state, new IdListResult { Data = cases.SelectMany(EntityGraph.ContractIds).Distinct().ToList() });
        });
        secured.MapGet("User/{userId:long}/Activity/userRelated", (long userId, HttpRequest request, ServerState state) =>
            List(request, state, "Activity", dto => Mentions(dto, userId)));
        secured.MapGet("User/{userId:long}/{kind}", (long userId, string kind, HttpRequest request, ServerState state) =>
            List(request, state, kind, dto => Mentions(dto, userId)));
    }

    /// <summary>GET StaticData?entity=…&amp;contractId=…&amp;updatedAfter=: the named lists, and every live id of each.</summary>
    private static IResult StaticData(HttpRequest request, ServerState state, IConfiguration configuration)
    {
        HashSet<long> contracts = Wire.Longs(request, "contractId");
        DateTime? updatedAfter = Wire.Time(request, "updatedAfter");
        var result = new StaticDataResult { Entities = new Dictionary<string, IList<IModelId>>(), AllEntityIds = new Dictionary<string, ISet<long>>() };
        foreach (string name in request.Query["entity"].SelectMany(v => (v ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)).Distinct())
        {
            // The contract list itself is not cut down to the contracts asked for.
            var (data, ids) = state.Query(name, name == "Contract" ? null : contracts, updatedAfter);
            var (others, otherIds) = state.Plain(name, updatedAfter);
            // The one instance setting, as GET InstanceSetting gives it.
            if (name == "InstanceSetting" && InstanceSettingEndpoints.Current(request, state, configuration) is var setting)
                (others, otherIds) = (others.Count > 0 || updatedAfter is null ? [setting] : [], [setting.Id]);
            result.Entities[name] = data.Cast<IModelId>().Concat(others).ToList();
            result.AllEntityIds[name] = new SortedSet<long>(ids.Concat(otherIds));
        }
        return Wire.Json(state, result);
    }

    /// <summary>
    /// Device/refresh: the devices asked for (by id, else of the contracts) changed after updatedAfter, their
    /// contracts and updates, and what the include flags ask for of the tasks and cases that refer to them.
    /// </summary>
    private static DeviceGetBundle_MDTO DeviceBundle(ServerState state, DevicesGet body)
    {
        var devices = state.Query("Device", body.DeviceIds is { Count: > 0 } ? null : body.ContractIds, body.UpdatedAfter, body.DeviceIds).Data;
        var ids = devices.Select(d => d.Id).ToHashSet();
        List<T> Of<T>(bool include, string kind) =>
            include && ids.Count > 0 ? state.Query(kind, null, null, null, dto => Refers(dto, ids)).Data.OfType<T>().ToList() : [];
        var cases = Of<SR_MDTO>(body.IncludeSRs || body.IncludeSRUpdates, "SR");
        var caseIds = cases.Select(c => c.Id).ToHashSet();
        return new DeviceGetBundle_MDTO
        {
            Devices = devices.OfType<Device_MDTO>().ToList(),
            DeviceContracts = devices.OfType<Device_DTO>().SelectMany(d => d.Contracts ?? []).ToList(),
            DeviceUpdates = ids.Count == 0 ? [] : state.Updates("Device", null, null, ids).OfType<DeviceUpdate_DTO>().ToList(),
            DeviceTasks = Of<DeviceTask_DTO>(body.IncludeDeviceTasks, "DeviceTask"),
            PmTasks = Of<PMTask_DTO>(body.IncludePMTasks, "PMTask").Where(t => body.IncludeCompletedPMTasks || t.Completed is null).ToList(),
            Srs = body.IncludeSRs ? cases : [],
            SrUpdates = body.IncludeSRUpdates && caseIds.Count > 0 ? state.Updates("SR", null, null, caseIds).OfType<SRUpdate_MDTO>().ToList() : [],
            SrFormTasks = Of<SRFormTask_DTO>(body.IncludeSRFormTasks, "SRFormTask"),
        };
    }

    private static IResult List(HttpRequest request, ServerState state, string kind, Func<EntityWithId_DTO, bool> filter = null)
    {
        HashSet<long> contracts = Wire.Longs(request, "contractId");
        contracts.UnionWith(Wire.Longs(request, "contractIds"));
        HashSet<long> only = Wire.Longs(request, "id");
        only.UnionWith(Wire.Longs(request, kind == "SR" ? "srId" : kind == "Device" ? "deviceId" : "id"));
        HashSet<long> categories = Wire.Longs(request, "categoryId");
        DateTime? updatedAfter = Wire.Time(request, "updatedAfter");
        var (data, ids) = state.Query(kind, contracts, updatedAfter, only, dto =>
            (filter is null || filter(dto)) && (categories.Count == 0 || EntityGraph.Get(dto, "Category") is not EntityWithId_DTO c || categories.Contains(c.Id)));
        bool withIds = Wire.Bool(request, "returnAllIds") || updatedAfter is not null;
        return Wire.List(state, data, withIds ? ids : null);
    }

    /// <summary>The updates of the cases (work tickets) in the contracts, of those changed after updatedAfter.</summary>
    private static IResult Updates(HttpRequest request, ServerState state, string kind, string idKey)
    {
        return Wire.List(state, state.Updates(kind, Wire.Longs(request, "contractId"), Wire.Time(request, "updatedAfter"), Wire.Longs(request, idKey)));
    }

    /// <summary>Whether the entity refers to (holds a part with) one of the ids.</summary>
    internal static bool Refers(EntityWithId_DTO dto, ISet<long> ids)
    {
        bool found = false;
        EntityGraph.Walk(dto, part => found |= !ReferenceEquals(part, dto) && ids.Contains(part.Id));
        return found;
    }

    private static IResult Ids(HttpRequest request, ServerState state, string kind) =>
        Wire.Json(state, new IdListResult { Data = state.Query(kind, Wire.Longs(request, "contractId"), null).Ids });

    /// <summary>The cases (work tickets) of the users given, changed after updatedAfter.</summary>
    private static IResult OpenWork(ServerState state, string kind, AbstractOpenWorkConfig config)
    {
        var users = config.UserIds ?? new HashSet<long>();
        DateTime? after = config.UpdatedAfter is long ms ? DateTimeOffset.FromUnixTimeMilliseconds(ms).UtcDateTime : null;
        return Wire.List(state, state.Query(kind, null, after, null, dto => users.Any(u => Mentions(dto, u))).Data);
    }

    /// <summary>Whether a user-scoped list holds the entity: the user is named in it (assigned, created by, …).</summary>
    internal static bool Mentions(EntityWithId_DTO dto, long userId)
    {
        bool found = false;
        EntityGraph.Walk(dto, part => found |= part is User_DTO user && user.Id == userId);
        return found;
    }
}
