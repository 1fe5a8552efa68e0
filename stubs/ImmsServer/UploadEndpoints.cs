// Stand-in for the maintenance server: the uploads of the client's queue (cases, work tickets, devices, tasks, assets, activities, usages, logs).
using LordaLin.Imms.Client;

namespace ImmsServer;

/// <summary>
/// Each upload reads the client's own action type, does it on the state and answers with the
/// mobile list envelope holding the one entity (with the server's ids for the client's uuids).
/// </summary>
public static class UploadEndpoints
{
    /// <summary>Path (with {id} for an existing entity) → kind and action type.</summary>
    private static readonly (string Path, string Kind, Type Action)[] Actions =
    [
        ("SR", "SR", typeof(SRCreate)), ("SR/{id:long}", "SR", typeof(SREdit)),
        ("SR/{id:long}/update", "SR", typeof(SRUpdate)), ("SR/{id:long}/transit", "SR", typeof(SRTransit)),
        ("WT", "WT", typeof(WTCreate)), ("WT/{id:long}", "WT", typeof(WTEdit)),
        ("WT/{id:long}/update", "WT", typeof(WTUpdate)), ("WT/{id:long}/transit", "WT", typeof(WTTransit)),
        ("Device/{id:long}/update", "Device", typeof(DeviceUpdate)), ("Device/{id:long}/transit", "Device", typeof(DeviceTransit)),
        ("DeviceTask", "DeviceTask", typeof(DeviceTaskCreate)), ("DeviceTask/{id:long}/update", "DeviceTask", typeof(DeviceTaskUpdate)),
        ("PMTask/{id:long}/update", "PMTask", typeof(PMTaskUpdate)),
        ("Asset", "Asset", typeof(AssetCreate)), ("Asset/{id:long}", "Asset", typeof(AssetEdit)),
        ("Asset/{id:long}/update", "Asset", typeof(AssetUpdate)), ("Asset/{id:long}/transit", "Asset", typeof(AssetTransit)),
        ("Asset/{id:long}/confirm", "Asset", typeof(AssetConfirm)),
        ("Activity", "Activity", typeof(ActivityCreate)), ("Activity/{id:long}", "Activity", typeof(ActivityEdit)),
        ("Location/{id:long}", "Location", typeof(LocationEdit)),
        ("DeviceTask/{id:long}/reset", "DeviceTask", typeof(DeviceTaskReset)),
        ("DeviceTask/{id:long}/update/PDF", "DeviceTask", typeof(DeviceTaskSubmitPDFForm)),
        ("DeviceTask/{id:long}/update/native", "DeviceTask", typeof(DeviceTaskSubmitNativeForm)),
        ("PMTask/{id:long}/reset", "PMTask", typeof(PMTaskReset)),
        ("PMTask/{id:long}/submit/PDF", "PMTask", typeof(PMTaskSubmitPDFForm)),
        ("PMTask/{id:long}/submit/native", "PMTask", typeof(PMTaskSubmitNativeForm)),
        ("PMTask/{id:long}/SR/{srId:long}", "PMTask", typeof(PMTaskSetFollowupSR)),
        ("SR/{parentId:long}/FormTask/{id:long}/reset", "SRFormTask", typeof(SRFormTaskReset)),
        ("SR/{parentId:long}/FormTask/{id:long}/submit/PDF", "SRFormTask", typeof(SRFormTaskSubmitPDF)),
        ("SR/{parentId:long}/FormTask/{id:long}/submit/native", "SRFormTask", typeof(SRFormTaskSubmitNative)),
        ("WT/{parentId:long}/FormTask/{id:long}/reset", "WTFormTask", typeof(WTFormTaskReset)),
        ("WT/{parentId:long}/FormTask/{id:long}/submit/PDF", "WTFormTask", typeof(WTFormTaskSubmitPDF)),
        ("WT/{parentId:long}/FormTask/{id:long}/submit/native", "WTFormTask", typeof(WTFormTaskSubmitNative)),
    ];

    /// <summary>Path → parent kind, child kind and action type of the creates of a part kept as its own kind (form tasks).</summary>
    private static readonly (string Path, string ParentKind, string Kind, Type Action)[] Children =
    [
        ("SR/{parentId:long}/FormTask", "SR", "SRFormTask", typeof(SRFormTaskCreate)),
        ("WT/{parentId:long}/FormTask", "WT", "WTFormTask", typeof(WTFormTaskCreate)),
    ];

    /// <summary>Kind → the action types of its material and miscellaneous usage edits.</summary>
    private static readonly (string Kind, Type Material, Type Miscellaneous)[] Usages =
    [
        ("SR", typeof(SRMaterialUsageEdit), typeof(SRMiscellaneousUsageEdit)),
        ("WT", typeof(WTMaterialUsageEdit), typeof(WTMiscellaneousUsageEdit)),
        ("DeviceTask", typeof(DeviceTaskMaterialUsageEdit), typeof(DeviceTaskMiscellaneousUsageEdit)),
        ("PMTask", typeof(PMTaskMaterialUsageEdit), typeof(PMTaskMiscellaneousUsageEdit)),
    ];

    /// <summary>The custom-field value lists of the edit actions, added to the entity's values.</summary>
    private static readonly string[] ValueLists = ["StringValues", "LongValues", "DoubleValues", "ChoiceValues", "DatetimeValues", "FileValues"];

    public static void Map(RouteGroupBuilder secured)
    {
        foreach (var (path, kind, action) in Actions)
        {
            secured.MapPost(path, async (HttpRequest request, ServerState state) =>
            {
                object body = await Wire.Read(state, request, action);
                long? id = request.RouteValues.TryGetValue("id", out object value) ? long.Parse((string)value!) : null;
                var entity = state.Apply(kind, body, id, ValueLists);
                return Wire.List(state, [entity]);
            });
        }
        foreach (var (path, parentKind, kind, action) in Children)
        {
            secured.MapPost(path, async (long parentId, HttpRequest request, ServerState state) =>
            {
                object body = await Wire.Read(state, request, action);
                var child = state.Apply(kind, body, null, ValueLists);
                state.Attach(parentKind, parentId, "FormTasks", child);
                return Wire.List(state, [child]);
            });
        }
        foreach (var (kind, material, miscellaneous) in Usages)
        {
            MapPart(secured, kind + "/{id:long}/Update/{updateId:long}/MaterialUsage/{partId:long}", kind, material);
            MapPart(secured, kind + "/{id:long}/Update/{updateId:long}/MiscellaneousUsage/{partId:long}", kind, miscellaneous);
        }
        secured.MapPost("Device/SetAsset", async (HttpContext http, ServerState state) =>
        {
            var body = await Wire.Read<DeviceAssetSet>(state, http.Request);
            return Wire.List(state, [state.SetDeviceAsset(body.DeviceId, body.AssetId, body.AssetTransitionId, null, Wire.User(http), remove: false)]);
        });
        secured.MapPost("Device/RemoveAsset", async (HttpContext http, ServerState state) =>
        {
            var body = await Wire.Read<DeviceAssetRemove>(state, http.Request);
            return Wire.List(state, [state.SetDeviceAsset(body.DeviceId, body.AssetId, body.AssetTransitionId, body.LocationId, Wire.User(http), remove: true, body.ConditionId)]);
        });
        secured.MapPost("User/CurrentGeolocation", async (HttpContext http, ServerState state) =>
            Wire.List(state, [state.Apply("User", await Wire.Read<UserCurrentGeolocationUpdate>(state, http.Request), Wire.User(http).Id, ValueLists)]));
        secured.MapPost("public/drawings/{id:long}", async (long id, HttpRequest request, ServerState state) =>
            Wire.Json(state, state.EditDrawing(id, await Wire.Read<DrawingCreateEdit_IDTO>(state, request))));
        secured.MapPost("Log", async (HttpRequest request, ServerState state) =>
        {
            var log = await Wire.Read<RequestLogCreate>(state, request);
            lock (state.Logs)
                state.Logs.Add(log);
            return Results.Ok();
        });
    }

    private static void MapPart(RouteGroupBuilder secured, string path, string kind, Type action) =>
        secured.MapPost(path, async (long id, long partId, HttpRequest request, ServerState state) =>
            Wire.List(state, [state.ApplyToPart(kind, id, partId, await Wire.Read(state, request, action))]));
}
