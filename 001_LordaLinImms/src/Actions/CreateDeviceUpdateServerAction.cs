/*
 * Sends a stored device update to the server and applies the response locally, logging timing and
 * memory use around each step. CommitAttachments uploads snapshot files and custom-field values
 * and saves them. CommitUpdates prepares snapshot files, calls Device.Update, then inside a
 * transaction clears the change tracker, applies the returned records, updates the loaded device,
 * commits and posts an edit event. It follows the transit action's flow but calls Update instead
 * of Transit and does no asset processing.
 */
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DeviceUpdate = LordaLin.Imms.Client.DeviceUpdate;

namespace LordaLin.Imms.Actions;

public sealed class CreateDeviceUpdateServerAction : DeviceUpdateServerAction<DeviceUpdate, CreateDeviceUpdateSnapshot>
{
    //// LoggerHolder ////
    private readonly ILogger logger = Logging.GetLogger<CreateDeviceUpdateServerAction>();

    public CreateDeviceUpdateServerAction(IFileManager fileManager, IEventBus eventBus, IHasUserSession hasUserSession, INetworkStatusMonitor networkStatusMonitor)
        : base(fileManager, eventBus, hasUserSession, networkStatusMonitor) { }

    //// Methods ////

    protected override async Task CommitAttachments(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        // One stopwatch spans the whole method, so each ElapsedMs is cumulative: an upload log of
        // 1200 and a completion log of 1500 mean 300 ms went to custom fields and saving.
        var elapsed = Stopwatch.StartNew();

        // Null-conditional access lets this log line print nulls instead of throwing when parts of
        // Snapshot are missing.
        logger.LogInformation(
            "CreateDeviceUpdateServerAction.CommitAttachments started. DeviceSyncId: {DeviceSyncId}, ActionId: {ActionId}",
            Snapshot?.Action?.Entity?.Id,
            Snapshot?.Action?.ActionId);

        DiagnosticMemoryLogger.LogDiagnosticMemory(logger, nameof(CommitAttachments), "before ProcessUploadFilesAsync");
        await ProcessUploadFilesAsync(dc, client, ct);
        logger.LogInformation(
            "CreateDeviceUpdateServerAction.CommitAttachments uploaded files. DeviceSyncId: {DeviceSyncId}, ElapsedMs: {ElapsedMs}",
            Snapshot?.Action?.Entity?.Id,
            elapsed.ElapsedMilliseconds);

        DiagnosticMemoryLogger.LogDiagnosticMemory(logger, nameof(CommitAttachments), "before ProcessCustomFieldsAsync");
        await ProcessCustomFieldsAsync(dc, client, ct);

        DiagnosticMemoryLogger.LogDiagnosticMemory(logger, nameof(CommitAttachments), "before SaveChangesAsync");
        // Persists whatever the two preceding steps tracked in dc.
        await dc.SaveChangesAsync(ct);

        logger.LogInformation(
            "CreateDeviceUpdateServerAction.CommitAttachments completed. DeviceSyncId: {DeviceSyncId}, ElapsedMs: {ElapsedMs}",
            Snapshot?.Action?.Entity?.Id,
            elapsed.ElapsedMilliseconds);

        DiagnosticMemoryLogger.LogDiagnosticMemory(logger, nameof(CommitAttachments), "completed");
    }

    protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        // As in CommitAttachments, ElapsedMs values logged below are cumulative from here.
        var elapsed = Stopwatch.StartNew();

        logger.LogInformation(
            "CreateDeviceUpdateServerAction.CommitUpdates started. DeviceSyncId: {DeviceSyncId}, ActionId: {ActionId}",
            Snapshot?.Action?.Entity?.Id,
            Snapshot?.Action?.ActionId);

        DiagnosticMemoryLogger.LogDiagnosticMemory(logger, nameof(CommitUpdates), "before ProcessSnapshotFilesBeforeSendingAsync");
        await ProcessSnapshotFilesBeforeSendingAsync(dc, ct);

        DiagnosticMemoryLogger.LogDiagnosticMemory(logger, nameof(CommitUpdates), "before Device.Update");
        // The network call completes before the local transaction begins, so no transaction is
        // held open during the request.
        var result = await client.Device.Update(Snapshot.Action.Entity.Id, Snapshot.Action, ct);
        logger.LogInformation(
            "CreateDeviceUpdateServerAction.CommitUpdates Device.Update completed. DeviceSyncId: {DeviceSyncId}, StatusCode: {StatusCode}, ElapsedMs: {ElapsedMs}",
            Snapshot?.Action?.Entity?.Id,
            result.StatusCode,
            elapsed.ElapsedMilliseconds);

        var tx = await dc.BeginTransactionAsync(ct);
        try
        {
            // Entities tracked before the call are dropped so the result is applied to rows loaded
            // fresh inside the transaction.
            dc.ChangeTracker.Clear();

            await ProcessResultUpdateAsync(dc, result, ct);

            // An empty Data list yields null for deviceOnDto.
            var (device, deviceOnDto) = (await LoadEntityAsync(dc, ct), result.Content.Data.FirstOrDefault());
            ProcessResultEntity(device, deviceOnDto);

            await dc.SaveChangesAsync(ct);
            // The event below is posted only after this commit succeeds.
            await tx.CommitAsync(ct);

            logger.LogInformation(
                "CreateDeviceUpdateServerAction.CommitUpdates completed. DeviceSyncId: {DeviceSyncId}, ElapsedMs: {ElapsedMs}",
                Snapshot?.Action?.Entity?.Id,
                elapsed.ElapsedMilliseconds);

            DiagnosticMemoryLogger.LogDiagnosticMemory(logger, nameof(CommitUpdates), "completed");

            await EventBus.Post(new UpdatesCreatedEvent(new UpdateActionData(device.Id, UpdateActionType.Edit, UpdateActionObject.Device, UpdateActionKind.Local)));
        }
        finally
        {
            // On any exception before CommitAsync, the transaction is disposed uncommitted and no
            // event is posted.
            if (tx != null)
            {
                await tx.DisposeAsync();
            }
        }
    }

    /// <summary>
    /// Builds an update request from the same id and action that CommitUpdates passes to
    /// Device.Update.
    /// </summary>
    protected override HttpRequestMessage GetHttpRequestForLogging(ImmsClient client)
    {
        return client.Device.NewUpdateRequest(Snapshot.Action.Entity.Id, Snapshot.Action);
    }
}
