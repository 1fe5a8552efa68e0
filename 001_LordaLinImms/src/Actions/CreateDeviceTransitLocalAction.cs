/*
 * Applies a device state transition locally and packages it as a DeviceTransit action for the
 * action queue. Execute loads the user, device and transition and validates them. It then records
 * a new DeviceStateUpdateRecord on the device, marking the previous record undone when the
 * transition is an undo. It also builds the action's entity, update and transition DTOs, adding
 * asset uninstallation and installation only when the device supports assets. The helpers below
 * apply the asset changes and asset custom fields to tracked entities and to the same action, and
 * one DataMapper instance is shared across these steps.
 */
using System.Diagnostics;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Utilities;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using DeviceUpdate = LordaLin.Imms.Data.Entities.DeviceUpdate;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Callers set the properties below before calling Execute; TransitionId must match an existing
/// DeviceMachineTransition row.
/// </summary>
public sealed class CreateDeviceTransitLocalAction(IHasUserSession hasUserSession, IFileManager fileManager)
    : DeviceUpdateLocalAction<DeviceTransit, CreateDeviceTransitSnapshot>(hasUserSession, fileManager)
{
    private const string TypeName = nameof(CreateDeviceTransitLocalAction);
    private readonly ILogger logger = Logging.GetLogger<CreateDeviceTransitLocalAction>();

    public long TransitionId { get; set; }
    public long? StateReasonId { get; set; }
    /// <summary>
    /// Fallback for the record's ExpectedRelease, used only when DeviceAssetTransitionModel gives
    /// no ExpectedReleaseDate.
    /// </summary>
    public DateTime? ExpectedReleaseDate { get; set; }
    /// <summary>
    /// When left null, Execute takes this from DeviceUpdateModel.DeviceAssetTransitionModel.
    /// </summary>
    public DeviceAssetTransitionModel? DeviceAssetTransitionModel { get; set; }

    /// <summary>
    /// Passed to UpdateLocalEntityUpdateAsync; its ScopeSrId, if set, is resolved to an SR sync id
    /// on the action.
    /// </summary>
    public DeviceUpdateModel? DeviceUpdateModel { get; set; }

    public override async Task<CreateDeviceTransitSnapshot> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        var totalWatchStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var user = await LoadUserAsync(dc, ct) ??
            throw new InvalidOperationException("user");

        // A Device already set on the action is used as is; only otherwise is it loaded.
        var device = Device ?? await LoadDeviceAsync(dc, ct) ??
            throw new InvalidOperationException("device");

        // A device without a SyncId stops the action here, before any entity is tracked or
        // changed.
        _ = device.SyncId ??
            throw new InvalidOperationException($"{nameof(device)}.{nameof(device.SyncId)} == null");

        // Runs before any entity is loaded for the transition, so stale LastUpdateId and
        // LastStateUpdateId values no longer point at rows that are gone.
        await ClearOrphanedLastUpdateReferencesAsync(dc, ct);

        // Target is loaded with its Reasons because it becomes the device's State and the new
        // record's State.
        var transition = await dc
            .Set<DeviceMachineTransition>()
            .Include(it => it.Target)
                .ThenInclude(it => it.Reasons)
            .FirstOrDefaultAsync(it => it.Id == TransitionId, ct) ??
                throw new InvalidOperationException("transition");

        // The null-forgiving SyncId read when building EntityTransition relies on this check.
        _ = transition.SyncId ??
            throw new InvalidOperationException($"{nameof(transition)}.{nameof(transition.SyncId)} == null");

        await DeviceTransitionComponentsValidator.ValidateAsync(dc, device.Id, transition.Id, ct);

        var ops = await DeviceQueries.GetDeviceAssetTransitionContextAsync(dc, device.Id, ct) ??
            throw new InvalidOperationException(nameof(device));

        // An explicitly set DeviceAssetTransitionModel wins over the one inside DeviceUpdateModel.
        DeviceAssetTransitionModel ??= DeviceUpdateModel?.DeviceAssetTransitionModel;

        // When the device does not support assets, the model is dropped, so the action carries no
        // install or uninstall and ProcessAssetUpdatesAsync returns at once.
        var assetOperationsModel = ops.SupportsAssets ? DeviceAssetTransitionModel : null;

        // One timestamp is shared by the entity and its update record.
        var updateDateTime = DateTime.Now;
        var mapper = new DataMapper();
        _ = TrackChanges(EntityUpdateType.Update, device);

        var deviceUpdate = new DeviceUpdate();
        var entity = UpdateLocalEntity(device, deviceUpdate, user, mapper, updateDateTime);
        var entityUpdate = await UpdateLocalEntityUpdateAsync(
            dc, device, deviceUpdate, user, mapper, updateDateTime, DeviceUpdateModel, Description, ct);

        // The new state is carried to the action through entityUpdate.StateUpdate, which is built
        // below.
        device.State = transition.Target;

        // Example: a model reason id 5 with StateReasonId 7 gives 5; with no model reason it gives
        // 7; if both are null, Reason stays null.
        var stateReasonId = DeviceAssetTransitionModel?.TargetStateReason?.Id ?? StateReasonId;
        var transitionedFrom = await ResolveExistingStateUpdateRecordAsync(
            dc, device.LastStateUpdate, ct);

        // FindAsync yields null for an unknown reason id, so a missing reason row leaves Reason
        // null rather than failing.
        deviceUpdate.StateUpdate = TrackChanges(EntityUpdateType.Add, new DeviceStateUpdateRecord
        {
            Device = device,
            Update = deviceUpdate,
            Transition = transition,
            State = transition.Target,
            TransitionedFrom = transitionedFrom,
            Reason = stateReasonId != null
                ? await dc.FindAsync<DeviceStateReason>([stateReasonId.Value], ct)
                : null,
            ExpectedRelease = DeviceAssetTransitionModel?.ExpectedReleaseDate ?? ExpectedReleaseDate
        });

        // An undo transition marks the previous record as undone and links it from the new one;
        // with no previous record, the Undo flag has no effect.
        if (transitionedFrom is not null && transition.Undo)
        {
            _ = TrackChanges(EntityUpdateType.Update, transitionedFrom);
            transitionedFrom.Undone = true;
            deviceUpdate.StateUpdate.UndoneRecord = transitionedFrom;
        }

        // The new record becomes the device's last state update, so the next transition will
        // resolve it as transitionedFrom.
        device.LastStateUpdate = deviceUpdate.StateUpdate;
        mapper.Reset();
        // The mapped DTO's Update is cleared, since the DTO itself is attached to entityUpdate.
        entityUpdate.StateUpdate = mapper.Map<StateUpdateRecord_DTO>(deviceUpdate.StateUpdate);
        entityUpdate.StateUpdate.Update = null;

        // Each run gets a fresh Guid as ActionId; the asset operations come from
        // assetOperationsModel, so they are null when assets are unsupported.
        var deviceTransit = new DeviceTransit
        {
            ActionId = Guid.NewGuid().ToString(),
            SkipDependencies = true,
            Entity = entity,
            EntityUpdate = entityUpdate,
            EntityTransition = new DeviceMachineTransition_DTO { Id = transition.SyncId!.Value, Name = transition.Name },
            AssetUninstallation = assetOperationsModel?.GetAssetUninstallation(),
            AssetInstallation = assetOperationsModel?.GetAssetInstallation()
        };

        // ScopeSRId becomes the SR row's SyncId; if no row matches or its SyncId is null, it stays
        // null.
        if (DeviceUpdateModel?.ScopeSrId is not null)
        {
            deviceTransit.ScopeSRId = await dc
                .Set<SR>()
                .Where(it => it.SyncId != null && it.Id == DeviceUpdateModel.ScopeSrId.Value)
                .Select(it => it.SyncId)
                .FirstOrDefaultAsync(ct);
        }

        // Asset changes are applied first, then the device custom fields, and the update records
        // are saved last.
        await ProcessAssetUpdatesAsync(assetOperationsModel, deviceTransit, mapper, dc, ct);
        await ProcessCustomFieldsAsync(dc, device, deviceTransit, ct);
        await SaveUpdateRecordsAsync(dc, ct);

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

        // The snapshot holds the action and the values of UpdateRecords as a set.
        return new CreateDeviceTransitSnapshot { Action = deviceTransit, Updates = UpdateRecords.Values.ToHashSet() };
    }

    /// <summary>
    /// Clears <see cref="Device.LastUpdateId"/> and <see cref="Device.LastStateUpdateId"/>
    /// where the referenced <see cref="DeviceUpdate"/> or <see cref="DeviceStateUpdateRecord"/>
    /// does not exist.
    /// </summary>
    private static async Task ClearOrphanedLastUpdateReferencesAsync(DataContext dc, CancellationToken ct)
    {
        // Each statement is a single bulk UPDATE over every Device row, not just this device, and
        // runs directly in the database outside the change tracker.
        await dc.Set<Device>()
            .Where(it => it.LastStateUpdateId != null &&
                !dc.Set<DeviceStateUpdateRecord>().Any(r => r.Id == it.LastStateUpdateId))
            .ExecuteUpdateAsync(setters => setters.SetProperty(it => it.LastStateUpdateId, _ => null), ct);

        await dc.Set<Device>()
            .Where(it => it.LastUpdateId != null &&
                !dc.Set<DeviceUpdate>().Any(u => u.Id == it.LastUpdateId))
            .ExecuteUpdateAsync(setters => setters.SetProperty(it => it.LastUpdateId, _ => null), ct);
    }

    /// <summary>
    /// FirstAsync throws when no asset has the id; Devices is included so that the uninstall and
    /// install steps change the loaded collection.
    /// </summary>
    private static Task<Asset> LoadAssetAsync(DbContext dc, long assetId, CancellationToken ct) => dc.Set<Asset>()
        .Include(it => it.State)
            .Include(it => it.Location)
            .Include(it => it.ConditionCode)
            .Include(it => it.Devices)
        .GetCustomFieldValues()
        .FirstAsync(it => it.Id == assetId, ct);

    private async Task ProcessAssetUpdatesAsync(
        DeviceAssetTransitionModel? model,
        DeviceTransit deviceTransit,
        IMapper mapper,
        DataContext dc,
        CancellationToken ct)
    {
        // The model is null when the device does not support assets.
        if (model is null)
        {
            return;
        }

        // Each operation needs both a model asset and an action-side operation; uninstallation is
        // always handled before installation.
        if (model.UnInstallModel?.Asset is not null && deviceTransit.AssetUninstallation is not null)
        {
            var asset = await LoadAssetAsync(dc, model.UnInstallModel.Asset.Id, ct);
            await ProcessAssetUninstallationAsync(dc, model.UnInstallModel, deviceTransit.AssetUninstallation, mapper, asset, ct);
        }

        if (model.InstallModel?.Asset is not null && deviceTransit.AssetInstallation is not null)
        {
            var asset = await LoadAssetAsync(dc, model.InstallModel.Asset.Id, ct);
            await ProcessAssetInstallationAsync(dc, model.InstallModel, deviceTransit.AssetInstallation, mapper, asset, ct);
        }
    }

    private async Task ProcessAssetUninstallationAsync(
        DbContext dc,
        AssetUnInstallModel model,
        AssetOperation assetOperation,
        IMapper mapper,
        Asset asset,
        CancellationToken ct)
    {
        if (model is null)
        {
            return;
        }

        // All three inputs are checked before the asset is tracked, so a missing one throws
        // without changing the asset.
        if (model.Transition?.Target is null)
        {
            throw new InvalidOperationException($"{nameof(AssetUnInstallModel)}.{nameof(AssetUnInstallModel.Transition)}.{nameof(AssetMachineTransition.Target)}");
        }

        if (model.Location is null)
        {
            throw new InvalidOperationException($"{nameof(AssetUnInstallModel)}.{nameof(AssetUnInstallModel.Location)}");
        }

        if (model.ConditionCode is null)
        {
            throw new InvalidOperationException($"{nameof(AssetUnInstallModel)}.{nameof(AssetUnInstallModel.ConditionCode)}");
        }

        _ = TrackChanges(EntityUpdateType.Update, asset);

        // Uninstalling detaches the asset from every device it was linked to.
        asset.Devices.Clear();
        // FindAsync returns null for an unknown id, which would set the property to null.
        asset.State = await dc.FindAsync<AssetState>([model.Transition.Target.Id], ct);
        asset.Location = await dc.FindAsync<Location>([model.Location.Id], ct);
        asset.ConditionCode = await dc.FindAsync<AssetConditionCode>([model.ConditionCode.Id], ct);

        if (model.CustomFieldsModel is null)
        {
            return;
        }

        // The edit refers to the asset by SyncId only; a null SyncId gives Id 0 through
        // GetValueOrDefault.
        assetOperation.AssetEav = new AssetEdit
        {
            Entity = new Asset_MDTO
            {
                Id = asset.SyncId!.GetValueOrDefault(),
                ReferenceOnly = true
            }
        };

        await ProcessCustomFieldsAsync(dc, asset, assetOperation.AssetEav, model.CustomFieldsModel, ct);
    }

    private async Task ProcessAssetInstallationAsync(
        DbContext dc,
        AssetInstallModel model,
        AssetOperation assetOperation,
        IMapper mapper,
        Asset asset,
        CancellationToken ct)
    {
        if (model is null)
        {
            return;
        }

        if (model.Transition?.Target is null)
        {
            throw new InvalidOperationException($"{nameof(AssetInstallModel)}.{nameof(AssetInstallModel.Transition)}.{nameof(AssetMachineTransition.Target)}");
        }

        _ = TrackChanges(EntityUpdateType.Update, asset);
        // The asset is linked to the device of this action, found by EntityId.
        asset.Devices.Add(await dc.FindAsync<Device>([EntityId], ct));
        asset.State = await dc.FindAsync<AssetState>([model.Transition.Target.Id], ct);

        if (model.CustomFieldsModel is null)
        {
            return;
        }

        // Built the same way as for uninstallation, as a reference-only asset edit.
        assetOperation.AssetEav = new AssetEdit
        {
            Entity = new Asset_MDTO
            {
                Id = asset.SyncId!.GetValueOrDefault(),
                ReferenceOnly = true
            }
        };

        await ProcessCustomFieldsAsync(dc, asset, assetOperation.AssetEav, model.CustomFieldsModel, ct);
    }

    private async Task ProcessCustomFieldsAsync(
        DbContext dc,
        Asset asset,
        AssetEdit action,
        EntityCustomFieldsModel customFieldsModel,
        CancellationToken ct)
    {
        // The fields of all groups are flattened into one array; with none, nothing is changed.
        var customFields = customFieldsModel
            .GroupTypeMap
            .SelectMany(it => it.Value)
            .ToArray();

        if (!customFields.Any())
        {
            return;
        }

        await PreProcessCustomFieldFileDigestsAsync(dc, customFields, false, ct);

        // Existing values are keyed by Uuid, values with blank Uuids are skipped, and for
        // duplicate Uuids the first value is kept.
        var entityValues = asset
            .GetCustomFieldValues()
            .Where(it => !string.IsNullOrWhiteSpace(it.Uuid))
            .GroupBy(it => it.Uuid)
            .Where(it => it.Any())
            .ToDictionary(it => it.Key, it => it.First());

        // Incoming fields are matched against these existing values and converted into asset
        // attribute values with ToAssetAttributeValue.
        await UpdateCustomFieldsAsync(dc, entityValues,
            customFields, it => it.ToAssetAttributeValue(asset), ct);

        new AssetEditActionBuilder(action).AddRange(customFields).Build();
        // FileValues is replaced by the result of GetNewFileValues over the action's current file
        // values and the submitted fields.
        action.FileValues = GetNewFileValues<AssetAttributeFile_DTO>(action.FileValues, customFields);
    }
}
