/*
 * Turns failed server update jobs into queued local refreshes of the affected Device, SR or WT
 * records, and later runs those refreshes against the server. ProcessAsync picks the first
 * registered error handler whose predicate matches the job's error message. Handlers map the job's
 * action to an entity sync id and merge it into a shared queue keyed by entity type and id.
 * Rollback paths (ProcessRolledBackAsync and persisted marker rows) queue the same kind of item,
 * adding a refresh kind, protected task sync ids and marker ids. RunQueuedUpdatesAsync drains the
 * queue under one semaphore, records an Edit update per refreshed entity, deletes markers of
 * successful rollback refreshes, re-queues failed rollback items and posts one
 * UpdatesCreatedEvent. StartAsync must run before ProcessAsync, because no handlers are registered
 * until then.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;

namespace LordaLin.Imms.Actions.Queue;

public sealed class ServerUpdateJobErrorProcessor : IDisposable
{
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly ILogger logger = Diagnostics.Logging.GetLogger<ServerUpdateJobErrorProcessor>();
    private readonly INetworkActionExecutor networkActionExecutor;
    /// <summary>
    /// One-slot lock shared by StartAsync, StopAsync, EnqueueIfNotExists and whole queue runs. A
    /// run holds it from start to end, so any enqueue issued during a run waits until the run
    /// finishes.
    /// </summary>
    private readonly SemaphoreSlim semaphore;
    private readonly IServiceFactory serviceFactory;
    private readonly IEventBus eventBus;

    private const string TypeName = nameof(ServerUpdateJobErrorProcessor);
    /// <summary>
    /// Filled on first use by the FeedbackModelProcessor property, so the service is only resolved
    /// when the processing-error handler actually sends feedback.
    /// </summary>
    private IFeedbackModelProcessor? feedbackModelProcessor;

    /// <summary>
    /// Pending refreshes, with at most one item per Type and EntityId pair as long as items enter
    /// through EnqueueIfNotExists. Runs dequeue from it and put retained items back at the end.
    /// </summary>
    private readonly ConcurrentQueue<Data> queue;
    /// <summary>
    /// Updates gathered during the current run. The list is cleared when each run starts and copied
    /// into the event posted at its end.
    /// </summary>
    private readonly List<UpdateActionData> updateActionDataList;
    /// <summary>
    /// Filled by SetupErrorHandlers in StartAsync and emptied by StopAsync and Dispose. The order
    /// of entries decides which handler ProcessAsync uses.
    /// </summary>
    private readonly List<ErrorHandler> errorHandlers;
    private bool handlersInitialized;

    public ServerUpdateJobErrorProcessor(
        IServiceFactory serviceFactory,
        INetworkActionExecutor networkActionExecutor,
        IDataActionExecutor dataActionExecutor
    )
    {
        this.networkActionExecutor = networkActionExecutor ??
                                     throw new ArgumentNullException(nameof(networkActionExecutor));
        this.dataActionExecutor = dataActionExecutor ??
                                  throw new ArgumentNullException(nameof(dataActionExecutor));
        this.serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
        // The event bus is resolved once here from the service factory instead of being passed in
        // as a constructor parameter.
        this.eventBus = serviceFactory.GetRequiredService<IEventBus>() ??
                        throw new ArgumentException(nameof(eventBus));

        queue = [];
        semaphore = new SemaphoreSlim(1, 1);
        updateActionDataList = [];
        errorHandlers = [];
    }

    private IFeedbackModelProcessor FeedbackModelProcessor =>
        feedbackModelProcessor ??= serviceFactory.GetRequiredService<IFeedbackModelProcessor>();

    /// <summary>
    /// Registers the handlers once; repeated calls do nothing until StopAsync resets the flag.
    /// Clearing before setup means entries never double up.
    /// </summary>
    public async Task StartAsync(CancellationToken ct = default)
    {
        await semaphore.WaitAsync(ct);
        try
        {
            if (!handlersInitialized)
            {
                errorHandlers.Clear();
                SetupErrorHandlers();
                handlersInitialized = true;
            }
        }
        finally
        {
            semaphore.Release();
        }
    }

    /// <summary>
    /// After this, ProcessAsync matches nothing and returns false until StartAsync runs again.
    /// Items already queued are left in place.
    /// </summary>
    public async Task StopAsync(CancellationToken ct = default)
    {
        await semaphore.WaitAsync(ct);
        try
        {
            errorHandlers.Clear();
            handlersInitialized = false;
        }
        finally
        {
            semaphore.Release();
        }
    }

    /// <summary>
    /// Only the first handler whose predicate matches is used. Where is lazy, so predicates are
    /// tested in registration order until one matches, and that handler's result is returned even
    /// when it is false. Example: "Forms are not completed" on a CreateCaseTransitServerAction job
    /// queues the SR and returns true. With no match, or before StartAsync, the result is false.
    /// </summary>
    public async Task<bool> ProcessAsync(ServerUpdateJob job, IServerUpdateAction action, CancellationToken ct = default)
    {
        foreach (var handler in errorHandlers.Where(handler => handler.HandleError(job.ErrorMessage)))
            return await handler.Handler(job, action, ct);

        return false;
    }

    /// <summary>
    /// Builds the refresh plan from the job and action with discarding set to false. The job id is
    /// passed along so the queued refresh carries it as an originating job.
    /// </summary>
    public Task<bool> ProcessRolledBackAsync(ServerUpdateJob job, IServerUpdateAction action,
        CancellationToken ct = default)
    {
        return ProcessRolledBackAsync(action,
            ResetDeviceTaskRollbackRefreshPlanner.Create(job, action, discarding: false),
            ct,
            job.Id);
    }

    /// <summary>
    /// Tries the device, PM task and case form reset paths in that order. Each returns false at
    /// once unless the action is its own reset type, so at most one of them queues a refresh. Only
    /// the device path keeps the plan's protected task sync ids. The lookups run with
    /// CancellationToken.None, so ct does not stop them.
    /// </summary>
    internal async Task<bool> ProcessRolledBackAsync(IServerUpdateAction action,
        RollbackRefreshPlan refreshPlan,
        CancellationToken ct = default,
        long originatingJobId = 0)
    {
        // A plan of kind None queues nothing and reports false.
        if (refreshPlan.Kind == ResetDeviceTaskRollbackRefreshKind.None)
            return false;

        var queued = await QueueResetDeviceTaskRefreshAsync(action,
            refreshPlan.ProtectedTaskSyncIds,
            refreshPlan.Kind,
            originatingJobId,
            CancellationToken.None);

        if (!queued)
            queued = await QueueResetPmTaskRefreshAsync(action, refreshPlan.Kind, originatingJobId,
                CancellationToken.None);

        if (!queued)
            queued = await QueueResetCaseFormTaskRefreshAsync(action, refreshPlan.Kind, originatingJobId,
                CancellationToken.None);

        return queued;
    }

    /// <summary>
    /// Rebuilds queue items from every persisted ServerUpdateRollbackRefresh row, read without
    /// change tracking. Rows with an unknown entity type, or with a kind that does not parse or is
    /// None, are logged and skipped and stay in the table. Valid rows keep their marker id so a
    /// successful refresh can delete them. Several rows for the same entity merge into one queue
    /// item that carries all their marker ids.
    /// </summary>
    internal async Task EnqueuePersistedRollbackRefreshesAsync(CancellationToken ct = default)
    {
        var markers = await dataActionExecutor.Run(async (dc, ct) =>
            await dc.Set<ServerUpdateRollbackRefresh>().AsNoTracking().ToArrayAsync(ct), ct);

        foreach (var marker in markers)
        {
            var entityType = GetPersistedRollbackRefreshEntityType(marker.EntityType);
            if (entityType == null)
            {
                logger.LogWarning(
                    "{Type}: skipped persisted rollback refresh marker {MarkerId} with invalid entity type {EntityType}.",
                    TypeName, marker.Id, marker.EntityType);
                continue;
            }

            if (!Enum.TryParse<ResetDeviceTaskRollbackRefreshKind>(marker.Kind, out var kind) ||
                kind == ResetDeviceTaskRollbackRefreshKind.None)
            {
                logger.LogWarning(
                    "{Type}: skipped persisted rollback refresh marker {MarkerId} with invalid kind {Kind}.",
                    TypeName, marker.Id, marker.Kind);
                continue;
            }

            // Blank or bad JSON gives an empty set instead of dropping the marker.
            var protectedTaskSyncIds = DeserializeProtectedTaskSyncIds(marker.ProtectedTaskSyncIds, marker.Id);
            await EnqueueRollbackRefreshAsync(new RollbackRefreshQueueData(
                marker.Id, entityType, marker.EntitySyncId, protectedTaskSyncIds, kind), ct);
        }
    }

    /// <summary>
    /// Ignores refreshes that name no entity (null type or sync id 0) or carry kind None. A
    /// MarkerId of 0 stands for no marker, so no id is recorded for deletion.
    /// </summary>
    internal Task EnqueueRollbackRefreshAsync(RollbackRefreshQueueData refresh, CancellationToken ct = default)
    {
        if (refresh.Kind == ResetDeviceTaskRollbackRefreshKind.None ||
            refresh.EntityType == null ||
            refresh.EntitySyncId == 0)
            return Task.CompletedTask;

        var queueData = new Data
        {
            Type = refresh.EntityType,
            EntityId = refresh.EntitySyncId,
            ProtectedTaskSyncIds = refresh.ProtectedTaskSyncIds,
            ContributingMarkerIds = refresh.MarkerId == 0 ? [] : [refresh.MarkerId],
            RollbackRefreshKind = refresh.Kind
        };

        return EnqueueIfNotExists(queueData, ct);
    }

    /// <summary>
    /// Reads the queue without the semaphore. ConcurrentQueue enumeration works on a moment-in-time
    /// snapshot, so the answer can be stale as soon as it returns.
    /// </summary>
    internal bool HasQueuedRollbackRefreshUpdates =>
        queue.Any(model => model.IsRollbackRefresh);

    /// <summary>
    /// Processes only rollback items. Other items are dequeued, held aside and appended back in
    /// their original relative order when the run ends.
    /// </summary>
    internal Task RunQueuedRollbackRefreshUpdatesAsync(CancellationToken ct = default)
    {
        return RunQueuedUpdatesAsync(model => model.IsRollbackRefresh, ct);
    }

    public Task RunQueuedUpdatesAsync(CancellationToken ct = default)
    {
        return RunQueuedUpdatesAsync(_ => true, ct);
    }

    /// <summary>
    /// Holds the semaphore for its whole length, so enqueues from handlers wait until it ends. Each
    /// dequeued item is dispatched by the simple name of its Type. Items the filter rejects and
    /// failed rollback items are collected in retainedModels and re-enqueued in finally, which also
    /// runs on errors. Failed non-rollback items are dropped, but updates they already added stay
    /// in the list.
    /// </summary>
    private async Task RunQueuedUpdatesAsync(Func<Data, bool> shouldProcess, CancellationToken ct)
    {
        // The wait sits before try, so a cancelled wait throws without releasing a slot it never
        // took.
        await semaphore.WaitAsync(ct);
        var totalWatch = Stopwatch.StartNew();

        logger.LogInformation("{Type}: started running queued updates.", TypeName);
        updateActionDataList.Clear();
        var retainedModels = new List<Data>();
        Data? model = null;
        // Position in updateActionDataList where the current item's updates begin; used to undo
        // them if the item must be retried.
        var modelUpdateStartIndex = 0;

        try
        {
            // An empty queue still passes through finally, which logs and releases the semaphore.
            if (queue.IsEmpty)
            {
                logger.LogInformation("{Type}: no error processing required. Queue is empty.", TypeName);
                return;
            }

            logger.LogDebug("{Type}: processing {Count} errors.", TypeName, queue.Count);

            // Retained items are only put back in finally, so the loop cannot pick them up again
            // and ends once the original contents are drained.
            while (!queue.IsEmpty && queue.TryDequeue(out model))
            {
                if (!shouldProcess(model))
                {
                    retainedModels.Add(model);
                    model = null;
                    continue;
                }

                modelUpdateStartIndex = updateActionDataList.Count;
                // Matching uses Type.Name only; any other name is logged and counts as not
                // processed.
                var processed = model.Type.Name switch
                {
                    nameof(Device) => await DoRefreshDeviceAsync(model, ct),
                    nameof(SR) => await DoRefreshCaseAsync(model, ct),
                    nameof(WT) => await DoRefreshWtAsync(model, ct),
                    _ => LogUnknownModelType(model)
                };

                // Example: with 3 updates already listed, a WT item's case refresh adds a 4th
                // entry and its failed work ticket import returns false. For a rollback item,
                // entries from index 3 onward are removed and the item is kept. A plain item keeps
                // the case entry and is dropped.
                if (!processed && model.IsRollbackRefresh)
                {
                    RemoveCurrentModelUpdates(modelUpdateStartIndex);
                    retainedModels.Add(model);
                }

                // Clearing model marks that no item is in progress, which the cancellation handler
                // relies on.
                model = null;
            }

            // No event is posted when nothing was refreshed, for example when every item failed or
            // was held back.
            if (updateActionDataList.Count == 0)
            {
                logger.LogInformation("{Type}: no entity refreshes occurred.", TypeName);
                return;
            }

            PostUpdatesCreatedEvent();
        }
        catch (Exception e) when (IsCancellationOrTimeout(e))
        {
            // model is non-null only if the interruption hit while an item was being processed. A
            // rollback item then drops its partial updates and is retried in a later run, while a
            // plain item is lost. Updates from items finished before the interruption are still
            // posted.
            if (model?.ShouldRetryAfterInterruption == true)
            {
                RemoveCurrentModelUpdates(modelUpdateStartIndex);
                retainedModels.Add(model);
            }

            if (updateActionDataList.Count > 0)
                PostUpdatesCreatedEvent();

            e.OnIgnoredException();
            logger.LogError(e, "{Type}: task was cancelled or timeout exceeded.", TypeName);
        }
        catch (Exception e)
        {
            // Any other failure posts no event and does not retain the in-progress item. Items
            // already set aside are still re-enqueued in finally.
            e.OnIgnoredException();
            logger.LogError(e, "{Type}: unknown error running error processor queue updates.", TypeName);
        }
        finally
        {
            // Retained items go to the back of the queue, behind anything else still in it.
            foreach (var retainedModel in retainedModels)
                queue.Enqueue(retainedModel);

            logger.LogInformation("{Type}: finished running queued updates. Elapsed: {Elapsed}", TypeName,
                totalWatch.Elapsed);
            semaphore.Release();
        }
    }

    public void Dispose()
    {
        errorHandlers.Clear();
    }

    /// <summary>
    /// The exception is first reduced to its cause and translated, so wrapped cancellations also
    /// count. TaskCanceledException matches because it derives from OperationCanceledException.
    /// </summary>
    private static bool IsCancellationOrTimeout(Exception e)
    {
        return e.GetExceptionCause().TranslateException() is OperationCanceledException or TimeoutException;
    }

    /// <summary>
    /// Caches are invalidated before the event goes out. ToArray copies the list, so clearing it at
    /// the start of the next run does not change the posted event.
    /// </summary>
    private void PostUpdatesCreatedEvent()
    {
        SessionMemoryCache.InvalidateCaches();

        if (logger.IsEnabled(LogLevel.Debug))
            logger.LogDebug("{Type}: sending {Count} update events.", TypeName, updateActionDataList.Count);

        // Fire and forget, user should not wait for events to complete.
        eventBus.Post(new UpdatesCreatedEvent(updateActionDataList.ToArray())).RunAndForget();
    }

    /// <summary>
    /// Drops every update from modelUpdateStartIndex to the end. When the item added none, the
    /// index equals Count and nothing is removed.
    /// </summary>
    private void RemoveCurrentModelUpdates(int modelUpdateStartIndex)
    {
        if (modelUpdateStartIndex < updateActionDataList.Count)
        {
            updateActionDataList.RemoveRange(modelUpdateStartIndex,
                updateActionDataList.Count - modelUpdateStartIndex);
        }
    }

    /// <summary>
    /// Returning false lets the caller treat an unknown type like a failed refresh, so a rollback
    /// item of that type is retained.
    /// </summary>
    private bool LogUnknownModelType(Data model)
    {
        logger.LogWarning("{Type}: unknown model type {ModelType}.", TypeName, model.Type.Name);
        return false;
    }

    /// <summary>
    /// Handlers are kept in this order and ProcessAsync uses the first match, so a message that
    /// fits more than one predicate goes to the earliest. The processing-error handler is
    /// registered only when the session host does not match the development host pattern; on such
    /// hosts that message falls through to the later handlers. The host is read only here, so a
    /// session change takes effect only after StopAsync and StartAsync.
    /// </summary>
    private void SetupErrorHandlers()
    {
        errorHandlers.Add(new ErrorHandler
        {
            HandleError = errorMessage => errorMessage.StartsWith("Could not perform action"),
            Handler = DoProcessCouldNotPerformActionAsync
        });

        errorHandlers.Add(new ErrorHandler
        {
            HandleError = errorMessage => errorMessage.StartsWith("Forms are not completed"),
            Handler = DoProcessFormsAreNotCompletedActionAsync
        });

        if (!IsDevelopmentServerUri())
            errorHandlers.Add(new ErrorHandler
            {
                HandleError = errorMessage => errorMessage.StartsWith("Processing error has occurred"),
                Handler = DoProcessProcessingErrorHasOccurredAsync
            });

        errorHandlers.Add(new ErrorHandler
        {
            HandleError = ResetDeviceTaskRollbackRefreshPlanner.IsTaskStatusConflict,
            Handler = DoProcessTaskIsNotInTheStatusActionAsync
        });

        errorHandlers.Add(new ErrorHandler
        {
            HandleError = errorMessage => errorMessage.EndsWith(
                "The asset is either already installed to a SE, or not in status or condition suitable for installation."),
            Handler = DoProcessAssetAlreadyInstalledToAnSeOrNotInStatusConditionSuitable
        });

        // Native crash and memory-allocation messages, matched by prefix or substring, are treated
        // as handled without queueing any refresh.
        errorHandlers.Add(new ErrorHandler
        {
            HandleError = errorMessage => errorMessage.StartsWith(
                                              "Objective-C exception thrown.  Name: NSInternalInconsistencyException")
                                          || errorMessage.StartsWith(
                                              "Objective-C exception thrown.  Name: NSMallocException")
                                          || errorMessage.StartsWith(
                                              "Objective-C exception thrown.  Name: NSInvalidArgumentException Reason: *** NSAllocateMemoryPages")
                                          || errorMessage.StartsWith(
                                              "Objective-C exception thrown.  Name: NSInvalidArgumentException Reason: *** -[NSCFString release]")
                                          || errorMessage.Contains("EXC_BAD_ACCESS")
                                          || errorMessage.Contains("memory not aligned")
                                          || errorMessage.Contains("Memory pressure")
                                          || errorMessage.Contains("failed to allocate memory")
                                          || errorMessage.StartsWith(
                                              "Objective-C exception thrown.  Name: NSGenericException Reason: Unable to allocate memory"),
            Handler = DoProcessIgnorableErrorAsync
        });
    }

    /// <summary>
    /// Reports the job as handled while queueing nothing.
    /// </summary>
    private static Task<bool> DoProcessIgnorableErrorAsync(ServerUpdateJob job, IServerUpdateAction action,
        CancellationToken ct)
    {
        return Task.FromResult(true);
    }

    private async Task<bool> DoProcessAssetAlreadyInstalledToAnSeOrNotInStatusConditionSuitable(ServerUpdateJob job,
        IServerUpdateAction action, CancellationToken ct)
    {
        return await DoProcessCreateDeviceTransitServerActionAsync(job, action, ct);
    }

    /// <summary>
    /// At most one of the three can match, because each requires both job.Type and the action to be
    /// its own create action type; the rest return false.
    /// </summary>
    private async Task<bool> DoProcessCouldNotPerformActionAsync(ServerUpdateJob job, IServerUpdateAction action,
        CancellationToken ct)
    {
        if (await DoProcessCreateDeviceTransitServerActionAsync(job, action, ct))
            return true;
        if (await DoProcessCreateCaseTransitServerActionAsync(job, action, ct))
            return true;
        return await DoProcessCreateWorkTicketTransitServerActionAsync(job, action, ct);
    }

    /// <summary>
    /// Same pattern as above, limited to case and work ticket creation.
    /// </summary>
    private async Task<bool> DoProcessFormsAreNotCompletedActionAsync(ServerUpdateJob job, IServerUpdateAction action,
        CancellationToken ct)
    {
        if (await DoProcessCreateCaseTransitServerActionAsync(job, action, ct))
            return true;
        return await DoProcessCreateWorkTicketTransitServerActionAsync(job, action, ct);
    }

    /// <summary>
    /// The host check repeats the one in SetupErrorHandlers, so on a development host the job
    /// counts as handled and no feedback is sent. Elsewhere, feedback goes out before the type
    /// check, so it is sent even when the action is not a device task update and the result is
    /// false.
    /// </summary>
    private async Task<bool> DoProcessProcessingErrorHasOccurredAsync(ServerUpdateJob job, IServerUpdateAction action,
        CancellationToken ct)
    {
        if (IsDevelopmentServerUri())
            return true;

        await FeedbackModelProcessor.Process(new FeedbackModel
        {
            Labels = [AppConstants.FeedbackProcessingErrorOccurredLabel],
            Comments =
                $"Application processing error occurred, Job ID: {job.Id}, Action: {action.GetType().GetFullName()}",
            UserInitiatedFeedback = false
        }, null, ct);

        return await DoProcessCreateDeviceTaskUpdateServerActionAsync(job, action, ct);
    }

    /// <summary>
    /// The device reset step passes an empty protected set and kind None, so its item is a plain
    /// refresh rather than a rollback one. Unlike the other steps, it checks only the action's
    /// type, not job.Type.
    /// </summary>
    private async Task<bool> DoProcessTaskIsNotInTheStatusActionAsync(ServerUpdateJob job, IServerUpdateAction action,
        CancellationToken ct)
    {
        if (await QueueResetDeviceTaskRefreshAsync(action, [], ResetDeviceTaskRollbackRefreshKind.None, job.Id, ct))
            return true;

        if (await DoProcessResetPmTaskServerActionAsync(job, action, ct))
            return true;

        if (await DoProcessResetCaseFormTaskServerActionAsync(job, action, ct))
            return true;

        return await DoProcessResetWorkTicketFormTaskServerActionAsync(job, action, ct);
    }

    /// <summary>
    /// Both the job's recorded type name and the action's runtime type must be
    /// CreateDeviceTransitServerAction. The snapshot entity id is queued as the device sync id,
    /// which DoRefreshDeviceAsync later maps to a local id.
    /// </summary>
    private async Task<bool> DoProcessCreateDeviceTransitServerActionAsync(ServerUpdateJob job,
        IServerUpdateAction action, CancellationToken _)
    {
        if (job.Type == typeof(CreateDeviceTransitServerAction).GetFullName() &&
            action is CreateDeviceTransitServerAction actionModel)
        {
            var deviceSyncId = actionModel.Snapshot.Action.Entity.Id;

            await EnqueueIfNotExists(new Data
            {
                Type = typeof(Device),
                EntityId = deviceSyncId,
                OriginatingJobIds = [job.Id]
            });
            return true;
        }

        return false;
    }

    private async Task<bool> DoProcessCreateCaseTransitServerActionAsync(ServerUpdateJob job,
        IServerUpdateAction action, CancellationToken _)
    {
        if (job.Type == typeof(CreateCaseTransitServerAction).GetFullName() &&
            action is CreateCaseTransitServerAction actionModel)
        {
            var caseSyncId = actionModel.Snapshot.Action.Entity.Id;

            await EnqueueIfNotExists(new Data
            {
                Type = typeof(SR),
                EntityId = caseSyncId,
                OriginatingJobIds = [job.Id]
            });
            return true;
        }

        return false;
    }

    private async Task<bool> DoProcessCreateWorkTicketTransitServerActionAsync(ServerUpdateJob job,
        IServerUpdateAction action, CancellationToken _)
    {
        if (job.Type == typeof(CreateWorkTicketTransitServerAction).GetFullName() &&
            action is CreateWorkTicketTransitServerAction actionModel)
        {
            var workTicketSyncId = actionModel.Snapshot.Action.Entity.Id;

            await EnqueueIfNotExists(new Data
            {
                Type = typeof(WT),
                EntityId = workTicketSyncId,
                OriginatingJobIds = [job.Id]
            });
            return true;
        }

        return false;
    }

    /// <summary>
    /// The device task sync id is resolved to its device's sync id through the local database. 0
    /// means no device task with a synced device was found, and then nothing is queued.
    /// </summary>
    private async Task<bool> DoProcessCreateDeviceTaskUpdateServerActionAsync(ServerUpdateJob job,
        IServerUpdateAction action, CancellationToken ct)
    {
        if (job.Type == typeof(CreateDeviceTaskUpdateServerAction).GetFullName() &&
            action is CreateDeviceTaskUpdateServerAction actionModel)
        {
            var deviceTaskSyncId = actionModel.Snapshot.Action.Entity.Id;
            var deviceSyncId = await GetDeviceSyncIdFromDeviceTaskSyncIdAsync(deviceTaskSyncId, ct);
            if (deviceSyncId == 0)
                return false;

            await EnqueueIfNotExists(new Data
            {
                Type = typeof(Device),
                EntityId = deviceSyncId,
                OriginatingJobIds = [job.Id]
            });
            return true;
        }

        return false;
    }

    /// <summary>
    /// Finds the device sync id in three steps and stops at the first non-zero result: the device
    /// on the snapshot entity, then a lookup by the task's sync id, then the single DeviceTask
    /// entry in Snapshot.Updates, whose EntityId is matched against the local Id column instead of
    /// SyncId. It returns false only when all three give 0.
    /// </summary>
    private async Task<bool> QueueResetDeviceTaskRefreshAsync(IServerUpdateAction action,
        IEnumerable<long> protectedTaskSyncIds,
        ResetDeviceTaskRollbackRefreshKind rollbackRefreshKind,
        long originatingJobId,
        CancellationToken ct)
    {
        if (action is not ResetDeviceTaskServerAction actionModel)
            return false;

        var deviceId = actionModel.Snapshot.Action.Entity.Device?.Id ?? 0;
        var deviceTaskId = actionModel.Snapshot.Action.Entity.Id;

        if (deviceId == 0)
        {
            deviceId = await GetDeviceSyncIdFromDeviceTaskSyncIdAsync(deviceTaskId, ct);
        }

        if (deviceId == 0)
        {
            // SingleOrDefault throws if Updates lists more than one DeviceTask. No entry, or a
            // null Updates, gives 0.
            var resultDeviceTaskId = actionModel.Snapshot.Updates?
                .Where(it => it.EntityType == typeof(DeviceTask))
                .Select(it => it.EntityId)
                .SingleOrDefault() ?? 0;
            deviceId = await GetDeviceSyncIdFromDeviceTaskIdAsync(resultDeviceTaskId, ct);
        }

        if (deviceId == 0)
            return false;

        // ToHashSet copies the ids into a new set, so merges in EnqueueIfNotExists never touch the
        // caller's collection.
        await EnqueueIfNotExists(new Data
        {
            Type = typeof(Device),
            EntityId = deviceId,
            ProtectedTaskSyncIds = protectedTaskSyncIds.ToHashSet(),
            OriginatingJobIds = originatingJobId == 0 ? [] : [originatingJobId],
            RollbackRefreshKind = rollbackRefreshKind
        });
        return true;
    }

    /// <summary>
    /// Queues the SR that owns the PM task, found through the task's sync id only.
    /// </summary>
    private async Task<bool> DoProcessResetPmTaskServerActionAsync(ServerUpdateJob job, IServerUpdateAction action,
        CancellationToken ct)
    {
        if (job.Type == typeof(ResetPmTaskServerAction).GetFullName() &&
            action is ResetPmTaskServerAction actionModel)
        {
            var pmTaskSyncId = actionModel.Snapshot.Action.Entity.Id;
            var caseId = await GetCaseSyncIdFromPmTaskSyncIdAsync(pmTaskSyncId, ct);

            if (caseId == 0)
                return false;

            await EnqueueIfNotExists(new Data
            {
                Type = typeof(SR),
                EntityId = caseId,
                OriginatingJobIds = [job.Id]
            });
            return true;
        }

        return false;
    }

    /// <summary>
    /// Uses the same three-step search as QueueResetDeviceTaskRefreshAsync: the SR on the snapshot
    /// entity, then a lookup by the PM task's sync id, then a PMTask entry in Snapshot.Updates
    /// looked up by local Id. No protected task ids are carried.
    /// </summary>
    private async Task<bool> QueueResetPmTaskRefreshAsync(IServerUpdateAction action,
        ResetDeviceTaskRollbackRefreshKind rollbackRefreshKind,
        long originatingJobId,
        CancellationToken ct)
    {
        if (action is not ResetPmTaskServerAction actionModel)
            return false;

        var caseId = actionModel.Snapshot.Action.Entity.Sr?.Id ?? 0;
        var pmTaskSyncId = actionModel.Snapshot.Action.Entity.Id;

        if (caseId == 0)
            caseId = await GetCaseSyncIdFromPmTaskSyncIdAsync(pmTaskSyncId, ct);

        if (caseId == 0)
        {
            var pmTaskId = actionModel.Snapshot.Updates?
                .Where(it => it.EntityType == typeof(PMTask))
                .Select(it => it.EntityId)
                .SingleOrDefault() ?? 0;
            caseId = await GetCaseSyncIdFromPmTaskIdAsync(pmTaskId, ct);
        }

        if (caseId == 0)
            return false;

        await EnqueueIfNotExists(new Data
        {
            Type = typeof(SR),
            EntityId = caseId,
            OriginatingJobIds = originatingJobId == 0 ? [] : [originatingJobId],
            RollbackRefreshKind = rollbackRefreshKind
        });
        return true;
    }

    /// <summary>
    /// Works like the PM version, but through the case form task's sync id.
    /// </summary>
    private async Task<bool> DoProcessResetCaseFormTaskServerActionAsync(ServerUpdateJob job, IServerUpdateAction action,
        CancellationToken ct)
    {
        if (job.Type == typeof(ResetCaseFormTaskServerAction).GetFullName() &&
            action is ResetCaseFormTaskServerAction actionModel)
        {
            var caseFormTaskSyncId = actionModel.Snapshot.Action.Entity.Id;
            var caseId = await GetCaseSyncIdFromCaseFormTaskSyncIdAsync(caseFormTaskSyncId, ct);

            if (caseId == 0)
                return false;

            await EnqueueIfNotExists(new Data
            {
                Type = typeof(SR),
                EntityId = caseId,
                OriginatingJobIds = [job.Id]
            });
            return true;
        }

        return false;
    }

    /// <summary>
    /// Uses the same three-step SR search as QueueResetPmTaskRefreshAsync, with an SRFormTask entry
    /// in Snapshot.Updates as the last fallback.
    /// </summary>
    private async Task<bool> QueueResetCaseFormTaskRefreshAsync(IServerUpdateAction action,
        ResetDeviceTaskRollbackRefreshKind rollbackRefreshKind,
        long originatingJobId,
        CancellationToken ct)
    {
        if (action is not ResetCaseFormTaskServerAction actionModel)
            return false;

        var caseId = actionModel.Snapshot.Action.Entity.Sr?.Id ?? 0;
        var caseFormTaskSyncId = actionModel.Snapshot.Action.Entity.Id;

        if (caseId == 0)
            caseId = await GetCaseSyncIdFromCaseFormTaskSyncIdAsync(caseFormTaskSyncId, ct);

        if (caseId == 0)
        {
            var caseFormTaskId = actionModel.Snapshot.Updates?
                .Where(it => it.EntityType == typeof(SRFormTask))
                .Select(it => it.EntityId)
                .SingleOrDefault() ?? 0;
            caseId = await GetCaseSyncIdFromCaseFormTaskIdAsync(caseFormTaskId, ct);
        }

        if (caseId == 0)
            return false;

        await EnqueueIfNotExists(new Data
        {
            Type = typeof(SR),
            EntityId = caseId,
            OriginatingJobIds = originatingJobId == 0 ? [] : [originatingJobId],
            RollbackRefreshKind = rollbackRefreshKind
        });
        return true;
    }

    /// <summary>
    /// Resolves the WT sync id through the form task's sync id. Nothing is queued if the form task
    /// is missing locally or its WT has no sync id.
    /// </summary>
    private async Task<bool> DoProcessResetWorkTicketFormTaskServerActionAsync(ServerUpdateJob job,
        IServerUpdateAction action, CancellationToken ct)
    {
        if (job.Type == typeof(ResetWorkTicketFormTaskServerAction).GetFullName() &&
            action is ResetWorkTicketFormTaskServerAction actionModel)
        {
            var workTicketFormTaskSyncId = actionModel.Snapshot.Action.Entity.Id;
            var workTicketSyncId = await GetWorkTicketSyncIdFromWorkTicketFormTaskSyncIdAsync(
                workTicketFormTaskSyncId, ct);
            if (workTicketSyncId == 0)
                return false;

            await EnqueueIfNotExists(new Data
            {
                Type = typeof(WT),
                EntityId = workTicketSyncId,
                OriginatingJobIds = [job.Id]
            });
            return true;
        }

        return false;
    }

    /// <summary>
    /// The network call returns whether the device refresh succeeded. On false, nothing is recorded
    /// and the markers stay, so a rollback item can be retried. On success, the sync id is mapped
    /// to the local id for the Edit update (0 if no local row matches), and then the item's marker
    /// rows are deleted.
    /// </summary>
    private async Task<bool> DoRefreshDeviceAsync(Data model, CancellationToken ct)
    {
        if (!await networkActionExecutor.Run(
                (dc, client, ct) => QueuedDeviceTaskProtection.RefreshProtectedDeviceAsync(
                    dc,
                    client,
                    model.EntityId,
                    model.ProtectedTaskSyncIds,
                    model.OriginatingJobIds,
                    ct),
                NetworkActionType.NonInteractive,
                ct))
            return false;

        var deviceId =
            await GetDataEntityIdFromSyncIdAsync<Device>(model.EntityId, ct);

        updateActionDataList.Add(new UpdateActionData(deviceId, UpdateActionType.Edit, UpdateActionObject.Device,
            UpdateActionKind.Local, null));
        await DeleteRollbackRefreshMarkersAsync(model, ct);
        return true;
    }

    /// <summary>
    /// The network action reports success through its ImportedData flag rather than a return value.
    /// The originating job ids are passed as ExcludedServerUpdateJobIds.
    /// </summary>
    private async Task<bool> DoRefreshCaseAsync(Data model, CancellationToken ct)
    {
        var action = new CaseErrorProcessorRefreshNetworkAction { CaseId = model.EntityId, ExcludedServerUpdateJobIds = model.OriginatingJobIds };
        await networkActionExecutor.Run(action.Execute, NetworkActionType.NonInteractive, ct);

        if (!action.ImportedData)
            return false;

        var caseId =
            await GetDataEntityIdFromSyncIdAsync<SR>(model.EntityId, ct);

        updateActionDataList.Add(new UpdateActionData(caseId, UpdateActionType.Edit, UpdateActionObject.Case,
            UpdateActionKind.Local, null));
        await DeleteRollbackRefreshMarkersAsync(model, ct);
        return true;
    }

    /// <summary>
    /// Starts from the local WT row. If the row is missing or its SR has no sync id, the tuple
    /// holds nulls and nothing is fetched. Markers are not deleted on this path; markers loaded by
    /// EnqueuePersistedRollbackRefreshesAsync never map to WT.
    /// </summary>
    private async Task<bool> DoRefreshWtAsync(Data model, CancellationToken ct)
    {
        var workTicketId =
            await GetDataEntityIdFromSyncIdAsync<WT>(model.EntityId, ct);

        var (caseId, caseSyncId) =
            await GetCaseIdsFromWorkTicketIdAsync(workTicketId, ct);

        if (caseId == null || caseSyncId == null)
            return false;

        // Case refresh must occur first, otherwise workticket creation will fail in SQLite FK constraints due to SR not existing.
        var caseAction = new CaseErrorProcessorRefreshNetworkAction { CaseId = caseSyncId.Value, ExcludedServerUpdateJobIds = model.OriginatingJobIds };
        await networkActionExecutor.Run(caseAction.Execute, NetworkActionType.NonInteractive, ct);
        if (!caseAction.ImportedData)
            return false;

        // The case update is recorded before the work ticket fetch, so a later failure leaves it
        // in the list unless the caller removes it for a rollback item.
        updateActionDataList.Add(new UpdateActionData(caseId.Value, UpdateActionType.Edit, UpdateActionObject.Case,
            UpdateActionKind.Local, null));

        var workTicketAction = new WorkTicketErrorProcessorRefreshNetworkAction { WtId = model.EntityId, ExcludedServerUpdateJobIds = model.OriginatingJobIds };
        await networkActionExecutor.Run(workTicketAction.Execute, NetworkActionType.NonInteractive, ct);
        if (!workTicketAction.ImportedData)
            return false;

        updateActionDataList.Add(new UpdateActionData(workTicketId, UpdateActionType.Edit,
            UpdateActionObject.WorkTicket, UpdateActionKind.Local, null));

        return true;
    }

    /// <summary>
    /// Maps a sync id to the local Id of the same entity type. FirstOrDefaultAsync yields 0 when no
    /// row matches.
    /// </summary>
    private Task<long> GetDataEntityIdFromSyncIdAsync<T>(long syncId, CancellationToken ct)
        where T : DataEntity
    {
        return dataActionExecutor.Run(
            async (dc, ct2) => await dc.Set<T>()
                .Where(it => it.SyncId == syncId)
                .Select(it => it.Id)
                .FirstOrDefaultAsync(ct2), ct);
    }

    /// <summary>
    /// Returns (null, null) when no WT row has this local id, including id 0. caseSyncId is also
    /// null when the SR has no sync id.
    /// </summary>
    private async Task<(long? caseId, long? caseSyncId)> GetCaseIdsFromWorkTicketIdAsync(long workTicketId,
        CancellationToken ct)
    {
        var ids =
            await dataActionExecutor.Run(
                async (dc, ct2) => await dc.Set<WT>().Where(it => it.Id == workTicketId)
                    .Select(it => new { it.SrId, it.Sr.SyncId })
                    .FirstOrDefaultAsync(ct2), ct);
        return (ids?.SrId, ids?.SyncId);
    }

    /// <summary>
    /// This lookup and the ones below skip rows whose parent has no sync id, so the null-forgiving
    /// Value never reads null. Each returns 0 when nothing matches, and callers treat 0 as not
    /// found.
    /// </summary>
    private Task<long> GetDeviceSyncIdFromDeviceTaskSyncIdAsync(long deviceTaskSyncId, CancellationToken ct)
    {
        return dataActionExecutor.Run(
            (dc, ct2) => dc.Set<DeviceTask>()
                .Where(it => it.SyncId == deviceTaskSyncId && it.Device.SyncId != null)
                .Select(it => it.Device.SyncId!.Value)
                .FirstOrDefaultAsync(ct2),
            ct);
    }

    /// <summary>
    /// Same as above, but matches the device task by its local Id, for ids taken from
    /// Snapshot.Updates.
    /// </summary>
    private Task<long> GetDeviceSyncIdFromDeviceTaskIdAsync(long deviceTaskId, CancellationToken ct)
    {
        return dataActionExecutor.Run(
            (dc, ct2) => dc.Set<DeviceTask>()
                .Where(it => it.Id == deviceTaskId && it.Device.SyncId != null)
                .Select(it => it.Device.SyncId!.Value)
                .FirstOrDefaultAsync(ct2),
            ct);
    }

    private Task<long> GetCaseSyncIdFromPmTaskSyncIdAsync(long pmTaskSyncId, CancellationToken ct)
    {
        return dataActionExecutor.Run(
            (dc, ct2) => dc.Set<PMTask>()
                .Where(it => it.SyncId == pmTaskSyncId && it.Sr.SyncId != null)
                .Select(it => it.Sr.SyncId!.Value)
                .FirstOrDefaultAsync(ct2),
            ct);
    }

    private Task<long> GetCaseSyncIdFromPmTaskIdAsync(long pmTaskId, CancellationToken ct)
    {
        return dataActionExecutor.Run(
            (dc, ct2) => dc.Set<PMTask>()
                .Where(it => it.Id == pmTaskId && it.Sr.SyncId != null)
                .Select(it => it.Sr.SyncId!.Value)
                .FirstOrDefaultAsync(ct2),
            ct);
    }

    private Task<long> GetCaseSyncIdFromCaseFormTaskSyncIdAsync(long caseFormTaskSyncId, CancellationToken ct)
    {
        return dataActionExecutor.Run(
            (dc, ct2) => dc.Set<SRFormTask>()
                .Where(it => it.SyncId == caseFormTaskSyncId && it.Sr.SyncId != null)
                .Select(it => it.Sr.SyncId!.Value)
                .FirstOrDefaultAsync(ct2),
            ct);
    }

    private Task<long> GetCaseSyncIdFromCaseFormTaskIdAsync(long caseFormTaskId, CancellationToken ct)
    {
        return dataActionExecutor.Run(
            (dc, ct2) => dc.Set<SRFormTask>()
                .Where(it => it.Id == caseFormTaskId && it.Sr.SyncId != null)
                .Select(it => it.Sr.SyncId!.Value)
                .FirstOrDefaultAsync(ct2),
            ct);
    }

    private Task<long> GetWorkTicketSyncIdFromWorkTicketFormTaskSyncIdAsync(long workTicketFormTaskSyncId,
        CancellationToken ct)
    {
        return dataActionExecutor.Run(
            (dc, ct2) =>
                dc.Set<WTFormTask>()
                    .Where(it => it.SyncId == workTicketFormTaskSyncId && it.Wt.SyncId != null)
                    .Select(it => it.Wt.SyncId!.Value)
                    .FirstOrDefaultAsync(ct2), ct);
    }

    /// <summary>
    /// Deduplicates on Type and EntityId, not on record equality. When an item already exists, the
    /// new item's sets are merged into it in place, and its kind is set only if it had none.
    /// Example: with Device 42 queued holding protected {1} and kind None, adding Device 42 with
    /// protected {2} and a rollback kind changes the queued item to protected {1, 2} with that
    /// kind; the new instance is discarded.
    /// </summary>
    private async Task EnqueueIfNotExists(Data newModel, CancellationToken ct = default)
    {
        await semaphore.WaitAsync(ct);
        try
        {
            // A linear scan done under the semaphore, so two callers cannot both miss the same
            // entity and enqueue it twice.
            var existing = queue.FirstOrDefault(model =>
                model.EntityId == newModel.EntityId && model.Type == newModel.Type);
            if (existing == null)
            {
                queue.Enqueue(newModel);
                return;
            }

            existing.ProtectedTaskSyncIds.UnionWith(newModel.ProtectedTaskSyncIds);
            existing.ContributingMarkerIds.UnionWith(newModel.ContributingMarkerIds);
            existing.OriginatingJobIds.UnionWith(newModel.OriginatingJobIds);
            // An existing rollback kind is never overwritten, so the first non-None kind wins.
            if (existing.RollbackRefreshKind == ResetDeviceTaskRollbackRefreshKind.None)
                existing.RollbackRefreshKind = newModel.RollbackRefreshKind;
        }
        finally
        {
            semaphore.Release();
        }
    }

    /// <summary>
    /// Expects a JSON array of numbers; for example "[3,5]" gives {3, 5}. Blank text, JSON null or
    /// malformed JSON all give an empty set, and malformed JSON also logs a warning.
    /// </summary>
    private HashSet<long> DeserializeProtectedTaskSyncIds(string? value, long markerId)
    {
        if (string.IsNullOrWhiteSpace(value))
            return [];

        try
        {
            return System.Text.Json.JsonSerializer.Deserialize<HashSet<long>>(value) ?? [];
        }
        catch (System.Text.Json.JsonException e)
        {
            logger.LogWarning(e,
                "{Type}: failed to deserialize protected task SyncIds for persisted rollback refresh marker {MarkerId}.",
                TypeName, markerId);
            return [];
        }
    }

    /// <summary>
    /// Accepts only Device and SR, matched against the type names; anything else, including WT,
    /// gives null.
    /// </summary>
    private static Type? GetPersistedRollbackRefreshEntityType(string entityType)
    {
        return entityType switch
        {
            nameof(Device) => typeof(Device),
            nameof(SR) => typeof(SR),
            _ => null
        };
    }

    /// <summary>
    /// Marker ids are copied into a list before the query. An item without markers makes no
    /// database call, and when none of the ids still exist, nothing is saved.
    /// </summary>
    private Task DeleteRollbackRefreshMarkersAsync(Data model, CancellationToken ct)
    {
        if (model.ContributingMarkerIds.Count == 0)
            return Task.CompletedTask;

        var markerIds = model.ContributingMarkerIds.ToList();
        return dataActionExecutor.Run(async (dc, ct2) =>
        {
            var markers = await dc.Set<ServerUpdateRollbackRefresh>()
                .Where(it => markerIds.Contains(it.Id))
                .ToArrayAsync(ct2);
            if (markers.Length == 0)
                return;

            foreach (var marker in markers)
                dc.Remove(marker);

            await dc.SaveChangesAsync(ct2);
        }, ct);
    }

    /// <summary>
    /// Resolves the current user session on every call and tests its URI host against the
    /// RegexCheetahHost pattern.
    /// </summary>
    private bool IsDevelopmentServerUri()
    {
        var host = serviceFactory.GetRequiredService<IHasUserSession>().UserSession.Uri.Host;
        return RegexCheetahHost.CheetahHost().IsMatch(host);
    }

    /// <summary>
    /// Queue item for one entity refresh. Type and EntityId are fixed and form the dedup key, while
    /// the sets stay mutable so EnqueueIfNotExists can merge later requests into the queued
    /// instance.
    /// </summary>
    private sealed record Data
    {
        public Type Type { get; init; } = null!;
        public long EntityId { get; init; }
        public HashSet<long> ProtectedTaskSyncIds { get; init; } = [];
        public HashSet<long> ContributingMarkerIds { get; init; } = [];
        public HashSet<long> OriginatingJobIds { get; init; } = [];
        /// <summary>
        /// Settable so a merge can turn a plain refresh into a rollback one. Any kind other than
        /// None marks the item as a rollback refresh, which is retained when it fails.
        /// </summary>
        public ResetDeviceTaskRollbackRefreshKind RollbackRefreshKind { get; set; }
        public bool IsRollbackRefresh => RollbackRefreshKind != ResetDeviceTaskRollbackRefreshKind.None;
        public bool ShouldRetryAfterInterruption => IsRollbackRefresh;
    }

    /// <summary>
    /// Pairs a message predicate with the handler run when it matches. The handler's bool becomes
    /// ProcessAsync's result.
    /// </summary>
    private sealed record ErrorHandler
    {
        public Func<string, bool> HandleError { get; init; } = null!;

        public Func<ServerUpdateJob, IServerUpdateAction, CancellationToken, Task<bool>> Handler { get; init; } = null!;
    }
}
