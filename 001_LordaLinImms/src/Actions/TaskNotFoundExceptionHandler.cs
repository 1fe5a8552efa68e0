/*
 * Recovers from a failed server update whose task no longer exists on the server.
 * OnServerUpdateExceptionAsync accepts only entity-update snapshots whose exception cause is an
 * HTTP 404 carrying the body "The item does not exist". It then sends device-task and PM-task
 * actions to HandleTaskNotFound, typed with the matching update entity. That method finds the task
 * update in the snapshot and, if the user may update the device, files a device update that
 * records the attempt and any submitted form. Finally it marks the task's queued jobs for discard
 * rollback, deletes the local task and posts a local delete event; true means the exception was
 * handled here.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using DeviceTaskUpdate = LordaLin.Imms.Data.Entities.DeviceTaskUpdate;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;
using PMTaskUpdate = LordaLin.Imms.Data.Entities.PMTaskUpdate;
namespace LordaLin.Imms.Actions
{
    public sealed class TaskNotFoundExceptionHandler : IServerUpdateExceptionHandler
    {
        /// <summary>
        /// Compared with the response body ignoring case, so a 404 with any other body is not
        /// treated as a missing task.
        /// </summary>
        private const string ItemDoesNotExistContent = "The item does not exist";
        private readonly ILogger logger;
        private readonly IDeviceActionManager deviceActionManager;
        private readonly IHasUserSession hasUserSession;
        private readonly IEventBus eventBus;
        private IServerUpdateQueueService serverUpdateQueueService;
        public TaskNotFoundExceptionHandler(IDeviceActionManager deviceActionManager, IHasUserSession hasUserSession, IEventBus eventBus, IServerUpdateQueueService queueService)
        {
            serverUpdateQueueService = queueService;
            logger = Logging.GetLogger<TaskNotFoundExceptionHandler>();

            this.deviceActionManager = deviceActionManager ?? throw new ArgumentNullException(nameof(deviceActionManager));
            this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
            this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        }

        public async Task<bool> OnServerUpdateExceptionAsync(Exception e, IServerUpdateAction action, DataContext dc, CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(e);
            ArgumentNullException.ThrowIfNull(action);
            ArgumentNullException.ThrowIfNull(dc);
            // The snapshot's update list is the only source of the task update id, so actions with
            // any other snapshot kind are declined.
            if (action.Snapshot is not IEntityUpdateSnapshot snapshot)
            {
                return false;
            }
            // Both the status code and the body must match; a 404 for some other reason returns
            // false.
            if (e.GetExceptionCause() is not HttpStatusCodeException { StatusCode: HttpStatusCode.NotFound } httpStatusCodeException
                || !ItemDoesNotExistContent.Equals(httpStatusCodeException.Content, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            // Create, native-form and PDF-form actions each exist for device tasks and PM tasks;
            // the generic argument picks which update entity set is searched, and any other action
            // returns false.
            return action switch
            {
                CreateDeviceTaskUpdateServerAction or SubmitDeviceTaskNativeFormServerAction or SubmitDeviceTaskPdfFormServerAction => await this.HandleTaskNotFound<DeviceTaskUpdate>(action, snapshot, dc, ct),
                CreatePmTaskUpdateServerAction or SubmitPmTaskNativeFormServerAction or SubmitPmTaskPdfFormServerAction => await this.HandleTaskNotFound<PMTaskUpdate>(action, snapshot, dc, ct),
                _ => false,
            };
        }

        private async Task<bool> HandleTaskNotFound<T>(IServerUpdateAction action, IEntityUpdateSnapshot snapshot, DataContext dc, CancellationToken ct) where T : TaskUpdate
        {
            // No Add or Update entry for this update type in the snapshot means there is nothing
            // to look up.
            long? taskUpdateId = FindEntityId<T>(snapshot);
            if (taskUpdateId is null)
            {
                return false;
            }
            // CreatedBy and the task are loaded for the comment text and the device lookup below.
            T taskUpdate = await dc.Set<T>()
                .Include(it => it.Task)
                    .ThenInclude(it => it.TaskTemplate)
                .Include(it => it.Task)
                    .ThenInclude(it => it.Form)
                .Include(it => it.CreatedBy)
                .FirstOrDefaultAsync(it => it.Id == taskUpdateId.Value, ct);
            // Only tasks attached to a device are handled; returning here changes nothing locally.
            if (taskUpdate is null || taskUpdate.Task?.DeviceId is null)
            {
                return false;
            }
            logger.LogInformation("Creating a device update for a {Task} (SyncId: {TaskId}) that is no longer on the server", taskUpdate.Task.GetType().Name, taskUpdate.Task.SyncId);
            // Without a session user the handler stops before creating anything or deleting the
            // task.
            var user = await dc.GetUserAsync(hasUserSession, ct);
            if (user is null)
            {
                return false;
            }
            var device = await dc.Set<Device>()
                .Include(it => it.Contracts)
                    .ThenInclude(it => it.Contract)
                .FirstOrDefaultAsync(it => it.Id == taskUpdate.Task.DeviceId.Value, ct);
            // A missing device or a user without rights over the device's active contracts skips
            // only the device update; the task is still deleted below.
            if (device is not null && user.CanUpdateDevice(device.GetActiveContractIds()))
            {
                // With no creator and no effective time the comment reads "User attempted to
                // complete task X on <current local time> which does not currently exist".
                var updateModel = new DeviceUpdateModel()
                {
                    DeviceId = taskUpdate.Task.DeviceId.Value,
                    Comment = $"{taskUpdate.CreatedBy?.FullName ?? "User"} attempted to complete task {taskUpdate.Task.GetName()} " +
                        $"on {taskUpdate.EffectiveTime ?? DateTime.Now} which does not currently exist",
                    WorkFormData = action switch
                    {
                        SubmitDeviceTaskNativeFormServerAction it => it.Snapshot.Action.FormData,
                        SubmitDeviceTaskPdfFormServerAction it => it.Snapshot.Action.FormData,
                        SubmitPmTaskNativeFormServerAction it => it.Snapshot.Action.FormData,
                        SubmitPmTaskPdfFormServerAction it => it.Snapshot.Action.FormData,
                        _ => null,
                    }
                };
                // A PDF form takes the id of the file stored with the snapshot; every native-form
                // entry and its Value get a fresh random Uuid, and null value lists are skipped.
                switch (updateModel.WorkFormData)
                {
                    case WorkFormPDFData_DTO pdfFormData:
                        if (snapshot is IHasActionWithWorkFormDataFile it1)
                        {
                            // The null-forgiving operator assumes a PDF form always carries a File
                            // object.
                            pdfFormData.File!.Id = it1.WorkFormDataFile.Id;
                        }
                        break;
                    case WorkFormNativeData_DTO nativeData:
                        nativeData.DataChoiceValues?.ForAll(it => {
                            it.Uuid = Guid.NewGuid().ToString();
                            it.Value.Uuid = Guid.NewGuid().ToString();
                        });
                        nativeData.DataDatetimeValues?.ForAll(it => {
                            it.Uuid = Guid.NewGuid().ToString();
                            it.Value.Uuid = Guid.NewGuid().ToString();
                        });
                        nativeData.DataDoubleValues?.ForAll(it => {
                            it.Uuid = Guid.NewGuid().ToString();
                            it.Value.Uuid = Guid.NewGuid().ToString();
                        });
                        nativeData.DataFileValues?.ForAll(it => {
                            it.Uuid = Guid.NewGuid().ToString();
                            it.Value.Uuid = Guid.NewGuid().ToString();
                        });
                        nativeData.DataLongValues?.ForAll(it => {
                            it.Uuid = Guid.NewGuid().ToString();
                            it.Value.Uuid = Guid.NewGuid().ToString();
                        });
                        nativeData.DataStringValues?.ForAll(it => {
                            it.Uuid = Guid.NewGuid().ToString();
                            it.Value.Uuid = Guid.NewGuid().ToString();
                        });
                        break;
                }
                // The created update's result is discarded; only its creation matters here.
                _ = await deviceActionManager.CreateDeviceUpdate(updateModel, ct: ct);
            }
            // Runs whether or not a device update was created, and before the delete, so the count
            // logged refers to jobs still tied to the task id.
            int removedJobs = await serverUpdateQueueService.MarkQueuedJobsForDiscardRollback(taskUpdate.Task.GetType(), taskUpdate.Task.Id, ct);
            if (removedJobs > 0)
            {
                logger.LogInformation("Discarding {Count} related jobs ...", removedJobs);
            }
            logger.LogInformation("Deleting {Task} (Id: {Id}) ...", taskUpdate.Task.GetType().Name, taskUpdate.Task.Id);
            // Deletes by id in the database directly rather than through the loaded entity.
            await dc.Set<ImmsTask>().Where(it => it.Id == taskUpdate.Task.Id).ExecuteDeleteWithBackoffAsync(ct);
            // Any task that is not a DeviceTask is reported as a PM task.
            await eventBus.Post(new UpdatesCreatedEvent(new UpdateActionData(taskUpdate.Task.Id, UpdateActionType.Delete, taskUpdate.Task is DeviceTask ? UpdateActionObject.DeviceTask : UpdateActionObject.PmTask, UpdateActionKind.Local, null)));
            return true;
        }

        /// <summary>
        /// Takes the id of the first Add or Update entry whose entity type is T or derives from it;
        /// Delete entries and other types are ignored.
        /// </summary>
        private static long? FindEntityId<T>(IEntityUpdateSnapshot snapshot)
        {
            return snapshot.Updates.Where(it => it.UpdateType switch { EntityUpdateType.Add or EntityUpdateType.Update => true, _ => false } && typeof(T).IsAssignableFrom(it.EntityType)).Select(it => it.EntityId).FirstOrDefault();
        }
    }

}
