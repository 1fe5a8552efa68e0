/*
 * Applies a device update to the local database and packages it as a snapshot for later sending.
 * Execute loads the user and the device, which must already have a SyncId, updates the device
 * entity and a new update record with one shared timestamp, builds the client-side DeviceUpdate
 * action, copies any native or PDF work form data, processes custom fields, saves the tracked
 * update records and returns them with the action.
 */
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;
using System.Collections.Immutable;
using System.Diagnostics;
using DeviceUpdate = LordaLin.Imms.Client.DeviceUpdate;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;

namespace LordaLin.Imms.Actions;

public sealed class CreateDeviceUpdateSnapshot : DeviceUpdateSnapshot<DeviceUpdate>
{
    /// <summary>
    /// Null parts of the entity print as empty text in the label.
    /// </summary>
    public override string Description
        => $"Device Update: {Action?.Entity?.Name} with ID: {Action?.Entity?.Id}";
}

public sealed class CreateDeviceUpdateLocalAction : DeviceUpdateLocalAction<DeviceUpdate, CreateDeviceUpdateSnapshot>
{
    //// LoggerHolder ////
    private const string TypeName = nameof(CreateDeviceUpdateLocalAction);
    private readonly ILogger logger = Logging.GetLogger<CreateDeviceUpdateLocalAction>();

    /// <summary>
    /// Must be set before Execute, which reads its Comment and WorkFormData.
    /// </summary>
    public DeviceUpdateModel DeviceUpdateModel { get; set; }

    public CreateDeviceUpdateLocalAction(
        IHasUserSession hasUserSession,
        IFileManager fileManager)
        : base(hasUserSession, fileManager) { }

    //// Methods ////

    public override async Task<CreateDeviceUpdateSnapshot> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        var totalWatchStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var user = await LoadUserAsync(dc, ct) ?? throw new InvalidOperationException("user");
        // A Device already set on the action is used as is; only otherwise is it loaded.
        var device = Device ?? await LoadDeviceAsync(dc, ct) ?? throw new InvalidOperationException("device");
        if (device.SyncId == null)
        {
            throw new InvalidOperationException("device.SyncId");
        }

        // One local timestamp is passed to both entity updates so they carry the same time.
        var eventTime = DateTime.Now;
        var dataMapper = new DataMapper();

        TrackChanges(EntityUpdateType.Update, device);

        var deviceUpdateOnDevice = new Data.Entities.DeviceUpdate();
        var deviceOnDevice = UpdateLocalEntity(device, deviceUpdateOnDevice, user, dataMapper, eventTime);
        var deviceUpdateOnDto = await UpdateLocalEntityUpdateAsync(dc, device, deviceUpdateOnDevice, user, dataMapper, eventTime, DeviceUpdateModel, DeviceUpdateModel.Comment, ct);

        // Each execution gets a new ActionId.
        var deviceUpdateAction = new DeviceUpdate
        {
            ActionId = Guid.NewGuid().ToString(),
            SkipDependencies = true,
            Entity = deviceOnDevice,
            EntityUpdate = deviceUpdateOnDto,
        };

        // Only native and PDF work form types are copied; any other value, including null, leaves
        // both work form fields unset.
        switch (DeviceUpdateModel.WorkFormData)
        {
            case WorkFormNativeData_MDTO native:
                {
                    deviceUpdateAction.WorkFormNativeData = native;
                    break;
                }
            case WorkFormPDFData_DTO pdf:
                {
                    deviceUpdateAction.WorkFormPDFData = pdf;
                    break;
                }
        }
        await ProcessCustomFieldsAsync(dc, device, deviceUpdateAction, ct);

        // Persists the records gathered in UpdateRecords, whose values the snapshot then copies
        // into a set.
        await SaveUpdateRecordsAsync(dc, ct);

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

        return new CreateDeviceUpdateSnapshot()
        {
            Action = deviceUpdateAction,
            Updates = UpdateRecords.Values.ToHashSet(),
        };
    }
}
