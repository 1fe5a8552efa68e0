using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Linq;
using System.Net.Http;
using System.Threading;

namespace LordaLin.Imms.Actions
{
    /// <summary>
    /// Online update operation for reseting device tasks to their state before being opened.
    /// </summary>
    /// <param name="fileManager">Abstraction of the local file system.</param>
    /// <param name="eventBus">Responsible for publishing update events to all interested subscribers.</param>
    /// <param name="hasUserSession">Source of the current user's identity session information.</param>
    /// <param name="networkStatusMonitor">Service monitoring the network connectivity info.</param>
    public sealed class ResetDeviceTaskServerAction(
        IFileManager fileManager,
        IEventBus eventBus,
        IHasUserSession hasUserSession,
        INetworkStatusMonitor networkStatusMonitor
    ) : DeviceTaskUpdateServerAction<DeviceTaskReset, ResetDeviceTaskSnapshot>(fileManager, eventBus, hasUserSession, networkStatusMonitor)
    {
        /// <summary>
        /// Handles the logic to commit local updates to the server.
        /// </summary>
        /// <param name="dc">Database context to commit to the datastore.</param>
        /// <param name="client">HTTP client for sending and receiving RESTful data.</param>
        /// <param name="ct">Cancellation token to use for the commit operation.</param>
        /// <returns>Result of the commit operation that is less the void when updates are successfully commited.</returns>
        protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
        {
            DeviceTask? deviceTask = await LoadDeviceTaskAsync(dc, ct);

            if (deviceTask is null)
            {
                return;
            }

            // A task that was never synchronized has no server id to reset, so the commit fails
            // instead of sending a request with id 0.
            if (deviceTask.SyncId is null)
            {
                var logger = Logging.GetLogger(GetType());
                logger.LogInformation("A task [ID: {Id}, UUID: {Uuid}] has no SyncId", deviceTask.Id, deviceTask.Uuid);
                throw new InvalidOperationException("task.SyncId");
            }

            // The queued DTO may have been built before the task had a sync id, so the id is
            // filled in from the current local row just before sending.
            Snapshot.Action.Entity.Id = (long)deviceTask.SyncId;

            if (Snapshot.Action.PreserveTaskData)
            {
                // The server status is checked before sending, because a preserve-data reset is
                // allowed only while the server still reports Correction or Submitted.
                await ThrowIfPreserveDataResetIsNotAllowedAsync(dc, client, (long)deviceTask.SyncId,
                    Snapshot.Action.Entity.Device?.Id ?? 0L, ct);
            }

            await ProcessSnapshotFilesBeforeSendingAsync(dc, ct);

            var result = await client.DeviceTask.Reset(Snapshot.Action.Entity.Id, Snapshot.Action, ct);

            // The server result is applied inside one transaction, so local state is either fully
            // updated from the response or left unchanged.
            await using IDbContextTransaction tx = await dc.BeginTransactionAsync(ct);

            // The tracker is cleared so entities loaded earlier in this commit do not conflict
            // with the ones rebuilt from the server result.
            dc.ChangeTracker.Clear();
            await UpdateLocallySavedChanges(dc, result, ct);
            await dc.SaveChangesAsync(ct);
            await tx.CommitAsync(ct);
        }

        private static async Task ThrowIfPreserveDataResetIsNotAllowedAsync(DataContext dc, ImmsClient client,
            long taskSyncId, long actionDeviceSyncId, CancellationToken ct)
        {
            long deviceSyncId = actionDeviceSyncId;

            // A device id of 0 means the snapshot had no synced device, so the local database is
            // searched for the task's device sync id.
            if (deviceSyncId == 0)
            {
                deviceSyncId = await dc.Set<DeviceTask>()
                    .Where(it => it.SyncId == taskSyncId && it.Device.SyncId.HasValue)
                    .Select(it => it.Device.SyncId!.Value)
                    .FirstOrDefaultAsync(ct);
            }

            // Without a device id the server query below cannot be scoped, so the queued change is
            // rolled back.
            if (deviceSyncId == 0)
            {
                throw new ServerUpdateRollbackRequiredException(
                    $"DeviceTask {taskSyncId} preserve-data reset has no synchronized parent Device.");
            }

            var result = await client.Task.Entities(
                null,
                true,
                new TaskGetAllList
                {
                    DeviceIds = new HashSet<long> { deviceSyncId },
                    Ids = new HashSet<long> { taskSyncId }
                },
                ct);

            // The results are filtered again by id, and anything but exactly one match, for
            // example no match or two, is treated as not allowed.
            var tasks = result?.Content?.Data?.Where(it => it.Id == taskSyncId).ToArray();

            if (tasks?.Length != 1 || !IsPreserveDataResetAllowed(tasks[0].Status))
            {
                throw new ServerUpdateRollbackRequiredException(
                    $"DeviceTask {taskSyncId} is no longer in a server status that allows preserve-data reset.");
            }
        }

        private static bool IsPreserveDataResetAllowed(LordaLin.Imms.Client.TaskStatus? status)
        {
            return status is LordaLin.Imms.Client.TaskStatus.Rejected
                or LordaLin.Imms.Client.TaskStatus.PendingApproval;
        }

        /// <summary>
        /// Handles the logic to build a request for logging.
        /// </summary>
        /// <param name="client">HTTP client for sending and receiving RESTful data.</param>
        /// <returns>HTTP request for logging and debugging operational purposes.</returns>
        protected override HttpRequestMessage GetHttpRequestForLogging(ImmsClient client) =>
            client.DeviceTask.NewResetRequest(Snapshot.Action.Entity.Id, Snapshot.Action);

        /// <summary>
        /// Handles the logic to rollback local updates after a failed commit.
        /// </summary>
        /// <param name="dc">Database context to commit to the datastore.</param>
        /// <param name="discarding">Flag determining if this is a discard rollback operation.</param>
        /// <param name="ct">Cancellation token to use for the rollback operation.</param>
        /// <returns>Task object for operation observation purposes.</returns>
        public override async Task Rollback(DataContext dc, bool discarding = false, CancellationToken ct = default)
        {
            await base.Rollback(dc, discarding, ct);

            // A null previous status means no status was captured to restore, so only the base
            // rollback applies.
            if (Snapshot.PreviousStatus is null)
            {
                return;
            }

            // SingleOrDefault expects at most one DeviceTask update record; a missing record
            // yields 0 and ends the rollback.
            long taskId = Snapshot.Updates?.Where(it =>
                    it.EntityType == typeof(DeviceTask)).Select(it => it.EntityId).SingleOrDefault()
                ?? 0;

            if (taskId == 0)
            {
                return;
            }

            DeviceTask? task = await dc.Set<DeviceTask>().FirstOrDefaultAsync(it => it.Id == taskId, ct);

            if (task is null)
            {
                return;
            }

            // The status and progress saved before the reset are restored, which undoes the local
            // reset after a failed commit.
            task.Status = (LordaLin.Imms.Client.TaskStatus)Snapshot.PreviousStatus;
            task.Progress = Snapshot.PreviousProgress;
            await dc.SaveChangesAsync(ct);
        }
    }
}
