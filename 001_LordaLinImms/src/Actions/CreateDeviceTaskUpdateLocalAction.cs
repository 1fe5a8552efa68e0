/*
 * Records a device task update locally and returns a snapshot for later sending. It loads the user
 * and task, rejects completed tasks, and runs the update permission check. It builds a new
 * DeviceTaskUpdate entity pair from the update model and wraps it in a client DeviceTaskUpdate
 * action. It then applies custom field values and saves the update records. The result combines
 * the action with the automatic device and case transition records, which are created only after
 * the save succeeds.
 */
using System.Collections.Immutable;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Utilities;
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;
using Entities = LordaLin.Imms.Data.Entities;
using DeviceTaskUpdate = LordaLin.Imms.Client.DeviceTaskUpdate;

namespace LordaLin.Imms.Actions;

public sealed class CreateDeviceTaskUpdateLocalAction(IHasUserSession hasUserSession, IFileManager fileManager, IUserLocationService userLocationService)
    : DeviceTaskUpdateLocalAction<DeviceTaskUpdate, CreateDeviceTaskUpdateSnapshot>(hasUserSession, fileManager, userLocationService)
{
    private const string TypeName = nameof(CreateDeviceTaskUpdateLocalAction);
    private readonly ILogger logger = Logging.GetLogger<CreateDeviceTaskUpdateLocalAction>();

    public TaskUpdateModel? TaskUpdateModel { get; init; }
    public Entities.Device? Device { get; init; }
    public Entities.DeviceTask? DeviceTask { get; init; }
    public bool DeviceTaskIncludesPermissionDetails { get; init; }

    public override async Task<CreateDeviceTaskUpdateSnapshot> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        var totalWatchStartTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var user = await LoadUserAsync(dc, ct)
                   ?? throw new InvalidOperationException("user");

        // The caller-supplied DeviceTask wins; otherwise the task is loaded, and a null from
        // either path throws.
        var task = DeviceTask ?? await LoadDeviceTaskAsync(dc, ct)
                   ?? throw new InvalidOperationException("task");

        // A supplied task without permission details is reloaded by its Id. A task that was loaded
        // here, or supplied with DeviceTaskIncludesPermissionDetails set, is used as it is.
        if (DeviceTask is not null && !DeviceTaskIncludesPermissionDetails)
        {
            task = await LoadDeviceTaskAsync(dc, task.Id, ct)
                   ?? throw new InvalidOperationException("task");
        }

        if (task.Status == TaskStatus.Completed)
        {
            // Allow unable to perform device task to be updated because in case
            // a device is replaced, we need to be able to perform corrective update
            // on the unable to perform device task.
            throw new InvalidOperationException(
                $"Task {task.SyncId} status is completed for device: {task.DeviceId}");
        }

        ThrowIfCannotUpdateDeviceTask(user, task);

        var date = DateTime.Now;
        var mapper = new DataMapper();

        // Each value falls back to Model independently. So comments may come from Model while
        // effective time comes from TaskUpdateModel.
        var comments = TaskUpdateModel?.Comments ?? Model?.Comments;
        var effectiveTime = TaskUpdateModel?.EffectiveTime ?? Model?.EffectiveTime;
        var activityUpdateModels = TaskUpdateModel?.ActivityUpdateModels ?? Model?.ActivityUpdateModels;
        var resourceUsageUpdateModels = TaskUpdateModel?.ResourceUsageUpdateModels ?? Model?.ResourceUsageUpdateModels;

        long? statusReasonId = TaskUpdateModel?.StatusReason?.Id ?? Model?.StatusReason?.Id;

        // Without a status reason id no lookup is made and the reason stays null.
        var statusReason = statusReasonId == null
            ? null
            : await dc.FindAsync<Entities.TaskStatusReason>([statusReasonId.Value], ct);

        // Progress is dropped for Completed and UnableToPerform. Otherwise it comes only from
        // TaskUpdateModel, never from Model.
        int? progress =
            Status is TaskStatus.Completed or TaskStatus.UnableToPerform
                ? null
                : TaskUpdateModel?.Progress;

        var taskUpdate = new Entities.DeviceTaskUpdate();

        // Both calls share taskUpdate, mapper and date, so the entity and its update are built
        // from the same state and timestamp.
        var entity = UpdateLocalEntity(task, taskUpdate, null, statusReason, progress, user, mapper, date);

        var entityUpdate = await UpdateLocalEntityUpdateAsync(dc, task, taskUpdate, user,
            mapper, date, statusReason, progress, comments, effectiveTime, activityUpdateModels, resourceUsageUpdateModels, ct);

        mapper.Reset();

        // Every execution gets a fresh Guid as ActionId, and Subject is copied from the update's
        // Sr.
        var taskUpdateAction = new DeviceTaskUpdate
        {
            ActionId = Guid.NewGuid().ToString(),
            SkipDependencies = true,
            Entity = entity,
            EntityUpdate = entityUpdate,
            Subject = entityUpdate.Sr
        };

        // The Device property is preferred over the task's own Device.
        await ProcessCustomFieldsAsync(dc, Device ?? task.Device, taskUpdateAction, ct);

        try
        {
            // On failure the error is logged with the task's references and rethrown, so no
            // transition records are created.
            await SaveUpdateRecordsAsync(dc, ct);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to save to database [Error: {Error}, Info: {Info}]",
                ex.Message, await DeviceTaskHelper.GetDeviceTaskReferencesAsync(dc, task, ct));

            throw;
        }

        var deviceUpdateRecords = await CreateDeviceAutomaticTransitionRecordsIfNeeded(dc,
            task, undo: false, ct, Device);

        var caseUpdateRecords = await CreateCaseAutomaticTransitionRecordsIfNeeded(dc, task, ct);
        // Union drops duplicate records that appear in both the device and case sets.
        var additionalUpdateRecords = deviceUpdateRecords.Union(caseUpdateRecords);

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName,
            StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

        // Updates is an immutable set of the transition records plus all tracked UpdateRecords
        // values.
        return new CreateDeviceTaskUpdateSnapshot
        {
            Action = taskUpdateAction,
            Updates = additionalUpdateRecords.Union(UpdateRecords.Values).ToImmutableHashSet()
        };
    }

    /// <summary>
    /// Applies custom field values to the device's stored attribute values and to the action. It
    /// does nothing when there are no new values.
    /// </summary>
    private async Task ProcessCustomFieldsAsync(DbContext dc, Entities.Device device,
        DeviceTaskUpdate action, CancellationToken ct)
    {
        // All groups' values are flattened into one array. A null CustomFields or an empty result
        // returns early.
        if (CustomFields?.GroupTypeMap.SelectMany(it => it.Value).ToArray() is not
            { Length: > 0 } newCustomFieldValues)
        {
            return;
        }

        await PreProcessCustomFieldFileDigestsAsync(dc, newCustomFieldValues,
            isWorkForm: false, ct);

        // Existing values are keyed by Uuid. Blank Uuids are skipped, and for duplicate Uuids only
        // the first value is kept.
        var eavValues = device.GetCustomFieldValues()
            .Where(it => !string.IsNullOrWhiteSpace(it.Uuid)).GroupBy(it => it.Uuid)
            .Where(it => it.Any()).ToDictionary(it => it.Key, it => it.First());

        // Update CustomField EAV
        await UpdateCustomFieldsAsync(dc, eavValues, newCustomFieldValues,
            cfv => cfv.ToDeviceAttributeValue(device), ct);

        // Update device task update action
        new DeviceTaskUpdateActionBuilder<DeviceTaskUpdate>(action)
            .AddRange(newCustomFieldValues)
            .Build();

        // FileValues is replaced by GetNewFileValues, computed from the current file values and
        // the new custom field values.
        action.FileValues = GetNewFileValues(action.FileValues, newCustomFieldValues);

        // Ensure required custom field values
        if (newCustomFieldValues.Where(it => it.IsRequired).ToArray() is { Length: > 0 } requiredCustomFieldValues)
        {
            // This is diagnostic only. For each required field it logs, as JSON, the existing
            // values with the same attribute id plus the new, deleted and dirty values. A null
            // SyncId is logged as 0.
            var requiredCustomFieldStates = requiredCustomFieldValues.Select(it => new
            {
                it.Name,
                VALUES = eavValues.Values.Where(eav => eav.AttributeId == it.TypeAttributeModel.Attribute.Id)
                    .Select(eav => new { eav.Uuid, eav.Id, SyncId = eav.SyncId ?? 0 }),
                NEW_OFFLINE_IS_NEW_OR_IS_NEW_FILE = it.Values
                    .Where(cfv => cfv.IsNew || cfv.IsNewFile)
                    .Select(cfv => new { Uuid = cfv.Uuid}),
                DELETED = it.Values.Where(cfv => cfv.IsDeleted)
                    .Select(cfv => new { cfv.Uuid, cfv.Id, SyncId = cfv.SyncId ?? 0 }),
                DIRTY = it.Values.Where(cfv => cfv.IsDirty())
                    .Select(cfv => new { cfv.Uuid, cfv.Id, SyncId = cfv.SyncId ?? 0 })
            });

            logger.LogInformation("Required custom field values: {RequiredCustomFields}",
                System.Text.Json.JsonSerializer.Serialize(requiredCustomFieldStates));
        }
    }
}
