/*
 * Loads one drawing by its sync id into a DrawingModel and, through three opt-in flags, adds
 * device models, drawing pins and extra details: filters, whether work packages exist, contracts
 * open for new cases, and task coloring reports. Execute first runs a projection query on the
 * given context, and if no drawing matches it returns null and skips every other step. The extra
 * details take their device ids from drawingModel.Devices, so they depend on the device step
 * having run first. Those details are fetched inside a callback run by the data action executor,
 * which supplies its own context and writes into the same model instance.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Actions;

public sealed class GetDrawingModelAction: IDataAction<DrawingModel>
{
    private const string TypeName = nameof(GetDrawingModelAction);

    private readonly ILogger logger;
    private readonly IDrawingManager drawingManager;
    private readonly IDataActionExecutor dataActionExecutor;

    public GetDrawingModelAction(IDrawingManager drawingManager, IDataActionExecutor dataActionExecutor)
    {
        this.logger = Logging.GetLogger<GetDrawingModelAction>();
        this.drawingManager = drawingManager;
        this.dataActionExecutor = dataActionExecutor;
    }

    /// <summary>
    /// Matched against Drawing.SyncId in both the drawing query and the drawing pin query.
    /// </summary>
    public long? DrawingSyncId { get; init; }
    /// <summary>
    /// Passed unchanged, together with LoadImage, to drawingManager.LoadDocument when devices are
    /// resolved.
    /// </summary>
    public bool ForceLoadImage { get; init; }
    public bool LoadImage { get; init; } = true;
    /// <summary>
    /// Forwarded to the device model action and used to look up the user for contract ids. When it
    /// is null, AvailableContractIds is an empty set.
    /// </summary>
    public IHasUserSession? HasUserSession { get; init; }

    /// <summary>
    /// Whether device models should be resolved from drawing.
    /// </summary>
    public bool IncludeDevices { get; init; }

    /// <summary>
    /// Whether drawing pins should be resolved from drawing.
    /// </summary>
    public bool IncludeDrawingPins { get; init; }

    /// <summary>
    /// Whether additional details should be resolved from drawing
    /// e.g. filters and reports.
    /// </summary>
    public bool IncludeAdditionalDetails { get; init; }

    public async Task<DrawingModel?> Execute(DataContext dc
        , CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();

        // Taken before the try block so that the finally block logs the total time even when a
        // step throws or the drawing is not found.
        var totalStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);
        try
        {
            var drawingModel = await ResolveDrawingAsync(dc, ct);
            if (drawingModel == null)
                return null;

            if (IncludeDevices)
                await ResolveDevicesAsync(dc, drawingModel, ct);
            if (IncludeDrawingPins)
                drawingModel.DrawingPins = await ResolveDrawingPinsAsync(dc, ct);
            if (IncludeAdditionalDetails)
            {
                // The ids come from whatever the device step left in Devices, so filters, work
                // packages and reports follow the devices on this drawing.
                var deviceIds = drawingModel.Devices
                    .Select(it => it.Id)
                    .ToList();
                await ResolveAdditionalDetailsAsync(drawingModel, deviceIds, ct);
            }

            return drawingModel;
        }
        finally
        {
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, totalStartTimestamp.GetElapsedTime());
        }
    }

    /// <summary>
    /// The filter runs on the projected SyncId after the Select. IsFloorPlan is true only when a
    /// designator exists and its type is Type1. Size falls back to 0 and Digest to null when the
    /// drawing has no file metadata.
    /// </summary>
    private Task<DrawingModel?> ResolveDrawingAsync(DbContext dc, CancellationToken ct)
    {
        return dc.Set<Drawing>()
            .Include(it => it.DrawingSet)
            .AsNoTrackingWithIdentityResolution()
            .Select(drawing => new DrawingModel
            {
                Id = drawing.Id,
                SyncId = drawing.SyncId,
                Name = drawing.Name,
                Location = drawing.Location,
                RootDeviceId = drawing.DrawingSet == null
                    ? null
                    : drawing.DrawingSet.RootDeviceId,
                IsFloorPlan = drawing.Designator != null
                    && drawing.Designator.Type == DrawingNCSEnumsType.Type1,
                Digest = drawing.FileMetaData == null
                    ? null
                    : drawing.FileMetaData.Digest,
                Size = drawing.FileMetaData == null
                    ? 0
                    : drawing.FileMetaData.Size,
                AllowPinPlacement = drawing.AllowSrPlacement,
            })
            .FirstOrDefaultAsync(it => it.SyncId == DrawingSyncId, ct);
    }

    private async Task ResolveDevicesAsync(DataContext dc, DrawingModel drawingModel, CancellationToken ct)
    {
        // A missing sync id, or a root device id that is null or 0, yields an empty device list
        // without loading the document at all.
        if (drawingModel.SyncId == null || drawingModel.RootDeviceId == null || drawingModel.RootDeviceId == 0)
        {
            drawingModel.Devices = [];
            return;
        }
        var stepStartTimestamp = Stopwatch.GetTimestamp();
        // The loaded document stays on the model even if a later step empties the device list.
        drawingModel.SplnxDocument = await drawingManager.LoadDocument(drawingModel.SyncId.Value, LoadImage, ForceLoadImage, ct);
        logger.LogInformation("{TypeName} splnx parsed. Elapsed: {Elapsed}", TypeName, stepStartTimestamp.GetElapsedTime());

        stepStartTimestamp = Stopwatch.GetTimestamp();
        if (drawingModel.SplnxDocument == null)
        {
            logger.LogInformation("{TypeName} no splnx document available", TypeName);
            drawingModel.Devices = [];
            return;
        }

        var deviceModels = await GetDeviceModelsAsync(dc, drawingModel, ct);
        // Null here only comes from a cancelled device lookup, which GetDeviceModelsAsync
        // swallows.
        if (deviceModels == null)
        {
            logger.LogInformation("{TypeName} deviceModels == null", TypeName);
            drawingModel.Devices = [];
            return;
        }

        // With no assemblies to compare against, every device counts as shown, so no device can
        // have locked children off the drawing.
        if (drawingModel.SplnxDocument.Assemblies == null)
        {
            logger.LogInformation("{TypeName} splnx document has no assemblies", TypeName);
            foreach (var it in deviceModels)
                it.ShownOnDrawing = true;
            UpdateOffDrawingLockedComponentState(deviceModels);
            drawingModel.Devices = deviceModels;
            return;
        }

        // A device is shown only when its Name equals the ResolveName of some assembly. The
        // comparison uses the set's default string equality.
        var drawingDeviceNames = drawingModel.SplnxDocument.Assemblies
            .Select(it => it.ResolveName)
            .ToHashSet();
        foreach (var it in deviceModels)
            it.ShownOnDrawing = drawingDeviceNames.Contains(it.Name!);
        UpdateOffDrawingLockedComponentState(deviceModels);
        drawingModel.Devices = deviceModels;

        logger.LogInformation("{TypeName} drawing devices resolved. Elapsed: {Elapsed}", TypeName, stepStartTimestamp.GetElapsedTime());
    }

    /// <summary>
    /// Sets HasLockedComponentsOffDrawing when any locked child id is not among the shown devices'
    /// ids. For example, locked children {5, 7} with shown ids {5, 9} gives true. A child id that
    /// is absent from the list entirely also counts as off the drawing.
    /// </summary>
    private static void UpdateOffDrawingLockedComponentState(ICollection<DrawingDeviceModel> deviceModels)
    {
        if (deviceModels.Count == 0)
            return;

        var shownDeviceIds = deviceModels
            .Where(device => device.ShownOnDrawing)
            .Select(device => device.Id)
            .ToHashSet();

        foreach (var device in deviceModels)
            device.HasLockedComponentsOffDrawing = device.LockedChildDeviceIds
                .Any(childDeviceId => !shownDeviceIds.Contains(childDeviceId));
    }

    /// <summary>
    /// Cancellation is reported to ExceptionHandler and turned into null so that the caller sets an
    /// empty device list. Any other exception propagates out of Execute.
    /// </summary>
    private async Task<ICollection<DrawingDeviceModel>?> GetDeviceModelsAsync(DataContext dc, DrawingModel drawingModel, CancellationToken ct)
    {
        try
        {
            return await new GetDrawingDeviceModelsAction
            {
                HasUserSession = HasUserSession,
                DrawingModel = drawingModel,
            }.Execute(dc, ct);
        }
        catch (OperationCanceledException e)
        {
            ExceptionHandler.OnIgnoredException(e);
            return null;
        }
    }

    /// <summary>
    /// Builds one pin for each SR whose drawing pin lies on the drawing with DrawingSyncId. Each
    /// pin is created as a CaseDrawingPinModel and upcast to the base type. AsSingleQuery fetches
    /// the symptom ids in the same SQL statement rather than in split queries.
    /// </summary>
    private Task<List<DrawingPinModel>> ResolveDrawingPinsAsync(DbContext dc, CancellationToken ct)
    {
        return dc.Set<SR>()
            .Include(it => it.State)
            .ThenInclude(it => it!.Logicals)
            .AsNoTrackingWithIdentityResolution()
            .Where(it => it.DrawingPin.Drawing.SyncId == DrawingSyncId)
            .Select(sr => new CaseDrawingPinModel(sr.Id)
            {
                DrawingId = sr.DrawingPin.Drawing.Id,
                X = sr.DrawingPin.X,
                Y = sr.DrawingPin.Y,
                DisplayName = sr.Number,
                State = sr.State,
                SrSymptomIds = sr.Symptoms
                    .Select(it => it.Id)
                    .ToHashSet(),
            } as DrawingPinModel)
            .AsSingleQuery()
            .ToListAsync(ct);
    }

    private Task ResolveAdditionalDetailsAsync(DrawingModel drawingModel
        , List<long> deviceIds
        , CancellationToken ct)
    {
        // The four lookups are awaited one after another on the single supplied context, because
        // an EF Core context does not support concurrent operations.
        return dataActionExecutor.Run(async (dc, innerCt) =>
        {
            drawingModel.Filters = await ResolveFiltersAsync(dc, deviceIds, innerCt);
            drawingModel.HasWorkPackages = await ResolveHasWorkPackagesAsync(dc, deviceIds, innerCt);
            drawingModel.AvailableContractIds = await ResolveAvailableContractIdsAsync(dc, drawingModel, innerCt);
            drawingModel.TaskColoringReports = await ResolveTaskColoringReportsAsync(dc, deviceIds, innerCt);
        }, ct);
    }

    private static Task<ICollection<DrawingModel.QuickFilterModel>> ResolveFiltersAsync(DataContext dc
        , List<long> deviceIds
        , CancellationToken ct)
    {
        return new GetDrawingQuickFiltersAction
        {
            DeviceIds = deviceIds,
        }.Execute(dc, ct);
    }

    private static async Task<bool> ResolveHasWorkPackagesAsync(DataContext dc
        , List<long> deviceIds
        , CancellationToken ct)
    {
        // An empty id list short-circuits to false without running the work package query.
        return deviceIds.Count != 0
            && await new GetDrawingHasWorkPackagesAction
            {
                DeviceIds = deviceIds,
            }.Execute(dc, ct);
    }

    private async Task<HashSet<long>> ResolveAvailableContractIdsAsync(DataContext dc
        , DrawingModel drawingModel
        , CancellationToken ct)
    {
        // When there is no session or no matching user, no contracts are returned.
        var user = HasUserSession == null
            ? null
            : await dc.GetUserAsync(HasUserSession, ct);
        if (user == null)
            return [];

        List<long>? deviceContractIds = null;
        // The pattern excludes both null and non-positive root device ids, leaving
        // deviceContractIds null and the result empty.
        if (drawingModel.RootDeviceId is > 0)
        {
            deviceContractIds = await dc.Set<DeviceContract>()
                .Where(it => it.DeviceId == drawingModel.RootDeviceId)
                .Select(it => it.ContractId)
                .ToListAsync(ct);
        }
        if (deviceContractIds == null || deviceContractIds.Count == 0)
            return [];

        // Keeps only the root device's contracts for which the user can create a case. For
        // example, contracts [3, 8] where the user may create cases only for 8 give {8}. Duplicate
        // contract ids collapse in the set.
        var contractIds = new HashSet<long>(deviceContractIds.Count);
        foreach (var it in deviceContractIds)
        {
            if (user.CanCreateCase(it))
                contractIds.Add(it);
        }

        return contractIds;
    }

    /// <summary>
    /// Reports are keyed by string, as returned by GetDrawingReportsAction for the given device
    /// ids.
    /// </summary>
    private static Task<Dictionary<string, TaskDrawingReportModel>> ResolveTaskColoringReportsAsync(DataContext dc
        , List<long> deviceIds
        , CancellationToken ct)
    {
        return new GetDrawingReportsAction
        {
            DeviceIds = deviceIds,
        }.Execute(dc, ct);
    }
}
