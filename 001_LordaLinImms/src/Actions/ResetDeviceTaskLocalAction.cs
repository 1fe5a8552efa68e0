using System.Diagnostics;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using static LordaLin.Imms.Actions.Queue.EntityUpdateType;

namespace LordaLin.Imms.Actions
{
    /// <summary>
    /// Local update operation for device task resets.
    /// </summary>
    /// <param name="hasUserSession">Source of the current user's identity session information.</param>
    /// <param name="fileManager">Abstraction of the local file system.</param>
    /// <param name="userLocationService">Service responsible for managing the current user's location information</param>
    public sealed class ResetDeviceTaskLocalAction(
        IHasUserSession hasUserSession,
        IFileManager fileManager,
        IUserLocationService userLocationService
    ) : DeviceTaskUpdateLocalAction<DeviceTaskReset, ResetDeviceTaskSnapshot>(hasUserSession, fileManager, userLocationService)
    {
        private const string TypeName = nameof(ResetDeviceTaskLocalAction);

        /// <summary>
        /// Logger for the device task local reset operation.
        /// </summary>
        private readonly ILogger logger = Logging.GetLogger<ResetDeviceTaskLocalAction>();

        /// <summary>
        /// Handles the logic to locally update new entities and the route to online update.
        /// </summary>
        /// <param name="dc">Database context to use for the local update operation.</param>
        /// <param name="ct">Cancellation token to use for the local update operation.</param>
        /// <returns>Snapshot of the executed local update for offline queuing.</returns>
        public override async Task<ResetDeviceTaskSnapshot> Execute(DataContext dc, CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(dc);

            var totalWatchStartTimestamp = Stopwatch.GetTimestamp();

            logger.LogInformation("Executing {TypeName} ...", TypeName);

            // Loads the local database entities.
            User user = await LoadUserAsync(dc, ct) ?? throw new InvalidOperationException(nameof(user));
            // The task must exist locally; a missing task is treated as a broken precondition
            // rather than a no-op, so nothing is queued.
            DeviceTask task = await LoadDeviceTaskAsync(dc, ct) ?? throw new InvalidOperationException(nameof(task));

            // An already open task has nothing to reset, so the action refuses it instead of
            // queuing a redundant server call.
            if (task.Status is LordaLin.Imms.Client.TaskStatus.Open)
            {
                throw new InvalidOperationException("task.IsOpen");
            }

            ThrowIfCannotResetDeviceTask(user, task);

            // Status and progress are captured before UpdateLocalEntity overwrites them, so a
            // failed server commit can restore the task through the snapshot.
            var previousStatus = task.Status;
            var previousProgress = task.Progress;

            WorkFormData? workFormData = await LoadWorkFormDataAsync(dc, task, ct);

            // Prepares the local database changes.
            DateTime date = DateTime.Now;
            DataMapper mapper = new();
            // This mutates the tracked task and records the changes; it must run before
            // SaveUpdateRecordsAsync so those records are persisted in the same save.
            DeviceTask_DTO remoteEntity = UpdateLocalEntity(task, workFormData, user, mapper, date);

            // Enqueues a new mutation online update.
            DeviceTaskReset deviceTaskResetAction = new()
            {
                ActionId = Guid.NewGuid().ToString(),
                SkipDependencies = true,
                PreserveTaskData = Status is LordaLin.Imms.Client.TaskStatus.Rejected or LordaLin.Imms.Client.TaskStatus.PendingApproval,
                Entity = remoteEntity
            };

            // Commits the local update.
            await SaveUpdateRecordsAsync(dc, ct);

            // Runs after the local commit so any automatic device transitions see the reset task;
            // its records are merged with UpdateRecords into the snapshot's Updates.
            var deviceAutomaticTransitionUpdates = await CreateDeviceAutomaticTransitionRecordsIfNeeded(dc, task, true, ct);

            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

            // Returns the local update operation snapshot for offline queuing.
            return new ResetDeviceTaskSnapshot
            {
                Action = deviceTaskResetAction,
                PreviousStatus = previousStatus,
                PreviousProgress = previousProgress,
                Updates = deviceAutomaticTransitionUpdates.Union(UpdateRecords.Values)
                    .ToImmutableHashSet()
            };
        }

        /// <summary>
        /// Handles the logic to locally update the remote entity.
        /// </summary>
        /// <param name="task">Locally defined task to reset.</param>
        /// <param name="workFormData">Locally defined form data whose work begins after the reset.</param>
        /// <param name="user">Locally defined user ressetting the device task.</param>
        /// <param name="mapper">Local mapper for the remote entity.</param>
        /// <param name="date">Date of the device task reset.</param>
        /// <returns>Remote entity representing the local database update.</returns>
        private DeviceTask_DTO UpdateLocalEntity(DeviceTask task, WorkFormData? workFormData, User user,
            IMapper mapper, DateTime date)
        {
            // The task is registered as updated before any field changes, so the change record
            // covers every assignment below.
            TrackChanges(Update, task);

            // A completed task keeps its progress but is capped at 99, so 100 becomes 99 and 60
            // stays 60; any other status clears progress to null.
            task.Progress = task.Status == LordaLin.Imms.Client.TaskStatus.Completed
                ? task.Progress == 100 ? 99 : task.Progress
                : null;

            // The target status comes from the base action, and the form data is cleared below
            // only when that status is Open.
            task.Status = Status;
            task.Updated = date;
            task.UpdatedBy = user;

            // The mapper is reset before mapping so state from an earlier map call is not carried
            // into this DTO.
            mapper.Reset();
            DeviceTask_DTO remoteEntity = mapper.Map<DeviceTask_DTO>(task);

            // Device and SR are sent as reference-only DTOs holding just their sync ids; a missing
            // relation or unsynced id maps to 0.
            remoteEntity.Device = new Device_DTO
            {
                Id = task.Device?.SyncId ?? default,
                ReferenceOnly = true
            };

            remoteEntity.Sr = new SR_DTO
            {
                Id = task.Sr?.SyncId ?? default,
                ReferenceOnly = true
            };

            // Completion fields are cleared after mapping, so the DTO still carries the values the
            // task had before these assignments.
            task.LastCompletionUpdate = null;
            task.Completed = null;
            task.CompletedBy = null;

            // Form data is removed only on a full reset to Open; a preserve-data reset (Correction
            // or Submitted) keeps the form and comment.
            if (task.HasForm && task.Status == LordaLin.Imms.Client.TaskStatus.Open && workFormData is not null)
            {
                if (workFormData is WorkFormNativeData nativeData)
                {
                    // Native field values are removed one by one, including values not changed by
                    // the user, so no orphaned field rows remain after the form is removed.
                    nativeData.GetFormFieldValues().ForAll(it => TrackChanges(Remove, (DataEntity)it));
                    TrackChanges(Remove, nativeData);
                }
                else if (workFormData is WorkFormPDFData pdfData)
                {
                    TrackChanges(Remove, pdfData);
                }

                task.FormData = null;
                task.Comment = null;
            }

            return remoteEntity;
        }

        private static async Task<WorkFormData?> LoadWorkFormDataAsync(DbContext dc, LordaLin.Imms.Data.Entities.Task task,
            CancellationToken ct)
        {
            // A task without form data or without a form UUID has nothing to load, so null is
            // returned and the form cleanup is skipped.
            if (task.FormData is null || task.FormData.Uuid is null)
            {
                return null;
            }

            return task.GetFormType() switch
            {
                WorkFormType.Pdf => await dc.Set<WorkFormPDFData>().Include(it => it.File)
                    .FirstOrDefaultAsync(it => it.Uuid == task.FormData.Uuid, ct),
                WorkFormType.Native => await dc.Set<WorkFormNativeData>()
                    .FirstOrDefaultAsync(it => it.Uuid == task.FormData.Uuid, ct),
                _ => null
            };
        }
    }
}
