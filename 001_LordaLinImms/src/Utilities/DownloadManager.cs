/*
 * Keeps a persistent, deduplicated queue of background downloads on top of
 * NetworkServerQueueService. Each new job is hashed with SHA-256 and checked against an in-memory
 * set of hashes kept per download type. A new job is saved as a Queued row, then cached, announced
 * and enqueued. RunJob picks a server endpoint by job type and passes the content to the file
 * manager, drawing manager, what's-new manager or data import. A success marks the row Completed;
 * a failure records the error and a recovery type and re-enqueues the job behind a cooldown, until
 * it reaches the attempt limit. A lock-guarded one-shot timer wakes the queue when the earliest
 * cooldown ends.
 */
using System.Buffers.Binary;
using Microsoft.EntityFrameworkCore;
using System.Net;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities.RemoteDrawings;
using Microsoft.Extensions.Logging;
using JobState = LordaLin.Imms.Services.JobState;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// The base queue runs at most MaxConcurrentJobs (3) jobs at once. timeProvider defaults to the
/// system clock, and remoteDrawingDownloadService may be null, in which case every drawing is
/// fetched from the server.
/// </summary>
public sealed class DownloadManager(
    IDrawingManager drawingManager,
    IFileManager fileManager,
    IDataActionExecutor dataActionExecutor,
    IWhatsNewFileManager whatsNewFileManager,
    INetworkStatusMonitor networkStatusMonitor,
    INetworkActionExecutor networkActionExecutor,
    IEventBus eventBus,
    IBackgroundMonitor backgroundMonitor,
    TimeProvider? timeProvider = null,
    IRemoteDrawingDownloadService? remoteDrawingDownloadService = null)
    : NetworkServerQueueService<DownloadJob>(
        networkStatusMonitor,
        networkActionExecutor,
        eventBus,
        backgroundMonitor,
        MaxConcurrentJobs), IDownloadManager
{
    private readonly IDrawingManager drawingManager = drawingManager ?? throw new ArgumentNullException(nameof(drawingManager));
    private readonly IFileManager fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
    private readonly IDataActionExecutor dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
    private readonly IWhatsNewFileManager whatsNewFileManager = whatsNewFileManager ?? throw new ArgumentNullException(nameof(whatsNewFileManager));
    /// <summary>
    /// When null, TryDownloadRemoteDrawing returns false and DownloadRemoteDrawingsFromBatch keeps
    /// every id for the server ZIP request.
    /// </summary>
    private readonly IRemoteDrawingDownloadService? remoteDrawingDownloadService = remoteDrawingDownloadService;
    /// <summary>
    /// Every timestamp this class writes or compares (Created, Updated, the purge cutoff, cooldown
    /// ends) is read from this clock through Now, so a substituted TimeProvider controls both purge
    /// and cooldown.
    /// </summary>
    private readonly TimeProvider timeProvider = timeProvider ?? TimeProvider.System;
    /// <summary>
    /// One-shot timer that calls ResumeRecoveryBlockedQueue at the earliest cooldown end. It is
    /// read and replaced only under recoveryResumeLock, together with recoveryResumeScheduledAt.
    /// </summary>
    private ITimer? recoveryResumeTimer;
    private readonly Lock recoveryResumeLock = new();
    /// <summary>
    /// Target time of the current timer. ScheduleRecoveryResumeIfNeeded keeps the existing timer
    /// when the target has not changed.
    /// </summary>
    private DateTime? recoveryResumeScheduledAt;

    private const int MaxConcurrentJobs = 3;
    /// <summary>
    /// OnJobFailed compares this limit with the job's Attempts, which UpdateJobAsync raises by one
    /// on every finish or failure.
    /// </summary>
    private const int MaxJobAttempts = 10;
    /// <summary>
    /// Number of days. It is a double because it is passed straight to DateTime.AddDays in DoStart.
    /// </summary>
    private const double KeepCompletedJobs = 7;
    /// <summary>
    /// Minutes after a failed job's Updated time before CanProcessJob lets it run again. The value
    /// depends on whether the failure was classed as recoverable or not recoverable.
    /// </summary>
    private const int RecoverableTimespanMinutes = 5;
    private const int NonRecoverableTimespanMinutes = 2;
    private const bool AcceptAllChangesOnSuccess = true;
    /// <summary>
    /// Hash sets keyed by download type, with structural byte-array equality. ConcurrentDictionary
    /// guards only the dictionary itself, so each set is locked while it is read or changed.
    /// </summary>
    private readonly ConcurrentDictionary<DownloadType, ISet<byte[]>> cache = [];

    /// <summary>
    /// True when queued jobs are waiting only because recovery cooldown has not expired.
    /// </summary>
    public bool IsRecoveryBackoffPending => TryGetNextRecoveryResumeAt(out _);

    /// <summary>
    /// Unlike AddRange, this always persists and publishes right away, even while the service is
    /// running. A duplicate of an already cached job returns silently.
    /// </summary>
    public async Task Add(DownloadJob job, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(job);

        EnsureNotDisposed();

        // Drops the job if the same hash is already cached for its type. The cache itself is only
        // updated later, in PublishNewJobs.
        var newJobs = GetNewJobs([job]);
        if (newJobs.Count == 0)
        {
            return;
        }

        var persistedJobs = await PersistNewJobs(newJobs, ct);
        PublishNewJobs(persistedJobs);
    }

    /// <summary>
    /// Deduplicates first so it can return early without work. AddRangeDirect checks the cache
    /// again when it runs, because while running the work is deferred through EnqueueAction and the
    /// cache may change in the meantime.
    /// </summary>
    public Task AddRange(IEnumerable<DownloadJob> jobs, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(jobs);

        EnsureNotDisposed();

        var candidateJobs = jobs.ToArray();
        if (candidateJobs.Length == 0)
        {
            return Task.CompletedTask;
        }

        var newJobs = GetNewJobs(candidateJobs);
        if (newJobs.Count == 0)
        {
            return Task.CompletedTask;
        }

        // When the service is not running, the jobs are persisted and published at once instead of
        // being handed to the base EnqueueAction.
        if (State != ServiceState.Running)
        {
            return AddRangeDirect(newJobs, ct);
        }

        return EnqueueAction(async () => { await AddRangeDirect(newJobs, ct); }, ct);
    }

    /// <summary>
    /// Purges old completed rows before the base start loads the queue. For example, when Now is
    /// day 10 at noon, Completed rows whose Updated is at or before day 3 at noon are deleted.
    /// </summary>
    protected override async Task DoStart(CancellationToken ct)
    {
        await dataActionExecutor.Run(async (dc, ct2) =>
        {
            var purgeDate = Now.AddDays(-KeepCompletedJobs);
            await dc.Set<DownloadJob>()
                .Where(it => it.Status == DownloadStatus.Completed && it.Updated <= purgeDate)
                .ExecuteDeleteWithBackoffAsync(ct2);
        }, ct);
        await base.DoStart(ct);
    }

    protected override async Task DoStop(CancellationToken ct)
    {
        // The timer is cancelled before the base stop so it cannot call RunQueue while stopping.
        CancelRecoveryResumeTimer();
        await base.DoStop(ct);
        RaiseQueueChanged();
        // Clearing the cache here lets LoadQueue rebuild it from the database on the next start.
        cache.Clear();
    }

    public override void Dispose()
    {
        CancelRecoveryResumeTimer();
        base.Dispose();
    }

    /// <summary>
    /// Loads Queued and Error rows, oldest first. Each loaded job is re-added to the cache, so a
    /// later Add of the same job is ignored.
    /// </summary>
    protected override async Task<DownloadJob[]> LoadQueue(CancellationToken ct)
    {
        var jobs = await dataActionExecutor.Run(
        async (dc, ct2) => await dc.Set<DownloadJob>()
            .Where(it => it.Status == DownloadStatus.Queued || it.Status == DownloadStatus.Error)
            .OrderBy(it => it.Created)
            .ToArrayAsync(ct2), ct);
        foreach (var job in jobs)
        {
            CacheJob(job);
        }
        return jobs;
    }

    [RequiresUnreferencedCode("Implementations may dynamically load types")]
    protected override async Task RunJob(DownloadJob job)
    {
        try
        {
            // Runs as a NonInteractive network action under StopToken. OnJobFinished is inside the
            // try, so a failure while recording completion is also handled by OnJobFailed.
            await NetworkActionExecutor.Run(async (dc, client, ct) => await DownloadJob(job, dc, client, ct), NetworkActionType.NonInteractive, StopToken);
            await OnJobFinished(job);
        }
        catch (Exception e)
        {
            await OnJobFailed(job, e);
        }
    }

    /// <summary>
    /// Jobs with no RecoveryType (new jobs) pass at once. Failed jobs wait from their Updated time:
    /// a Recoverable job updated at 10:00 may run from 10:05, a NotRecoverable one from 10:02. An
    /// unknown enum value throws.
    /// </summary>
    protected override bool CanProcessJob(DownloadJob job)
    {
        if (!base.CanProcessJob(job))
        {
            return false;
        }

        var recoveryTimePassed = job.RecoveryType switch
        {
            RecoveryType.Recoverable => JobRecoveryTimespanPassed(job, RecoverableTimespanMinutes),
            RecoveryType.NotRecoverable => JobRecoveryTimespanPassed(job, NonRecoverableTimespanMinutes),
            null => true,
            _ => throw new ArgumentOutOfRangeException(nameof(job.RecoveryType))
        };

        return recoveryTimePassed;
    }

    /// <summary>
    /// A 500 response is classed as not recoverable here. Every other status code is classed by the
    /// base rule.
    /// </summary>
    protected override bool IsRecoverable(HttpStatusCode code)
    {
        if (code == HttpStatusCode.InternalServerError)
        {
            return false;
        }

        return base.IsRecoverable(code);
    }

    protected override void OnNetworkStatusChanged(object? sender, NetworkStatusEventArgs e)
    {
        base.OnNetworkStatusChanged(sender, e);
        // While the server is still reachable, no extra work is needed beyond the base handling.
        if (e.IsServerConnectionReady())
        {
            return;
        }

        // Without a server connection, TryGetNextRecoveryResumeAt returns false. The timer is
        // dropped and a queue change is raised, since IsRecoveryBackoffPending now reports false.
        CancelRecoveryResumeTimer();
        RaiseQueueChanged();
    }

    protected override Task QueueFinishedRunning()
    {
        // Jobs left in the queue after a run may be waiting only for their cooldown, so a wake-up
        // is scheduled for the earliest one.
        ScheduleRecoveryResumeIfNeeded();
        return Task.CompletedTask;
    }

    protected override void OnNetworkQueueEnteredBackground()
    {
        // No wake-up timer runs while the queue is in the background.
        // OnNetworkQueueEnteredForeground schedules a new one.
        CancelRecoveryResumeTimer();
    }

    protected override void OnNetworkQueueEnteredForeground()
    {
        ScheduleRecoveryResumeIfNeeded();
    }

    /// <summary>
    /// Local wall-clock time, the same form used for the Created and Updated values this class
    /// stores.
    /// </summary>
    private DateTime Now => timeProvider.GetLocalNow().LocalDateTime;

    private bool JobRecoveryTimespanPassed(DownloadJob job, int timespanMinutes)
    {
        return GetRecoveryResumeAt(job, timespanMinutes) <= Now;
    }

    private static DateTime GetRecoveryResumeAt(DownloadJob job, int timespanMinutes)
    {
        return job.Updated.AddMinutes(timespanMinutes);
    }

    /// <summary>
    /// Finds the earliest cooldown end among queued jobs that have a RecoveryType. The result may
    /// already be in the past. Example: a Recoverable job updated at 10:00 ends at 10:05, a
    /// NotRecoverable one updated at 10:01 ends at 10:03, so resumeAt is 10:03. Returns false when
    /// stopped, when the server is not ready, or when no queued job has failed.
    /// </summary>
    private bool TryGetNextRecoveryResumeAt(out DateTime resumeAt)
    {
        resumeAt = default;

        if (!IsRunning || !NetworkStatusMonitor.IsServerConnectionReady())
        {
            return false;
        }

        var hasResumeAt = false;
        foreach (var job in QueuedJobs)
        {
            DateTime? jobResumeAt = job.RecoveryType switch
            {
                RecoveryType.Recoverable => GetRecoveryResumeAt(job, RecoverableTimespanMinutes),
                RecoveryType.NotRecoverable => GetRecoveryResumeAt(job, NonRecoverableTimespanMinutes),
                _ => null,
            };

            if (jobResumeAt is null)
            {
                continue;
            }

            // hasResumeAt keeps the default value of resumeAt from winning the comparison before
            // any real time is found.
            if (!hasResumeAt || jobResumeAt.Value < resumeAt)
            {
                resumeAt = jobResumeAt.Value;
                hasResumeAt = true;
            }
        }

        return hasResumeAt;
    }

    private void ScheduleRecoveryResumeIfNeeded()
    {
        if (!TryGetNextRecoveryResumeAt(out var resumeAt))
        {
            CancelRecoveryResumeTimer();
            return;
        }

        var now = Now;
        // A cooldown that has already ended gives a zero delay, so the timer fires right away.
        var delay = resumeAt <= now ? TimeSpan.Zero : resumeAt - now;

        using (recoveryResumeLock.EnterScope())
        {
            // The state is checked again inside the lock, because a stop or a move to the
            // background may have happened since TryGetNextRecoveryResumeAt ran.
            if (!IsRunning || IsNetworkQueueInBackground)
            {
                return;
            }

            // Each finished run calls this method. Keeping a timer with the same target avoids
            // restarting it every time.
            if (recoveryResumeTimer is not null && recoveryResumeScheduledAt == resumeAt)
            {
                return;
            }

            recoveryResumeTimer?.Dispose();
            recoveryResumeScheduledAt = resumeAt;
            // A static callback that receives this instance as its state, so the lambda captures
            // nothing. An infinite period makes the timer fire once.
            recoveryResumeTimer = timeProvider.CreateTimer(static state =>
            {
                var downloadManager = (DownloadManager)state!;
                downloadManager.ResumeRecoveryBlockedQueue();
            }, this, delay, Timeout.InfiniteTimeSpan);
        }
    }

    /// <summary>
    /// Clears the timer state under the lock before RunQueue, so the next QueueFinishedRunning can
    /// schedule a fresh timer. RunQueue is called outside the lock.
    /// </summary>
    private void ResumeRecoveryBlockedQueue()
    {
        using (recoveryResumeLock.EnterScope())
        {
            recoveryResumeTimer?.Dispose();
            recoveryResumeTimer = null;
            recoveryResumeScheduledAt = null;
        }

        if (IsRunning && !IsNetworkQueueInBackground)
        {
            RunQueue();
        }
    }

    private void CancelRecoveryResumeTimer()
    {
        using (recoveryResumeLock.EnterScope())
        {
            recoveryResumeTimer?.Dispose();
            recoveryResumeTimer = null;
            recoveryResumeScheduledAt = null;
        }
    }

    private async Task DownloadJob(DownloadJob job, DataContext dc, ImmsClient client, CancellationToken ct)
    {
        // Picks the server endpoint and storage target from job.Type. Any exception thrown here
        // reaches OnJobFailed through RunJob.
        Logger.LogInformation("Job[#{Id}]: {Type}[#{EntityId}] --> Downloading ({FileSize}-bytes) ...", job.Id,
            job.Type, job.EntityId, job.FileSize);
        switch (job.Type)
        {
            case DownloadType.WorkFormRevision:
            {
                using var httpResult = await client.WorkFormRevision.FileContent(job.EntityId, ct);
                await fileManager.Save(FileManagerType.File, httpResult.Content, job.Digest, ct);
                return;
            }
            case DownloadType.WorkFormRevisionZip:
            {
                // ZIP job types request every id in ZipIdDigests and leave unpacking to
                // ZippedHttpStreamProcessor.
                using var httpResult = await client.WorkFormRevision.ZippedData(job.ZipIdDigests.Keys.ToHashSet(), ct);
                await ZippedHttpStreamProcessor.ProcessZipFileAsync(job, httpResult, fileManager, ct);
                return;
            }
            case DownloadType.WorkFormDataDeviceTask:
            {
                using var httpResult = await client.DeviceTask.ZippedWorkFormData(job.ZipIdDigests.Keys.ToHashSet(), ct);
                await ZippedHttpStreamProcessor.ProcessZipFileAsync(job, httpResult, fileManager, ct);
                return;
            }
            case DownloadType.WorkFormDataPmTask:
            {
                using var httpResult = await client.PMTask.ZippedWorkFormData(job.ZipIdDigests.Keys.ToHashSet(), ct);
                await ZippedHttpStreamProcessor.ProcessZipFileAsync(job, httpResult, fileManager, ct);
                return;
            }
            case DownloadType.WorkFormDataSrFormTask:
            {
                using var httpResult = await client.SR.ZippedWorkFormData(job.ZipIdDigests.Keys.ToHashSet(), ct);
                await ZippedHttpStreamProcessor.ProcessZipFileAsync(job, httpResult, fileManager, ct);
                return;
            }
            case DownloadType.WorkFormDataWtFormTask:
            {
                using var httpResult = await client.WT.ZippedWorkFormData(job.ZipIdDigests.Keys.ToHashSet(), ct);
                await ZippedHttpStreamProcessor.ProcessZipFileAsync(job, httpResult, fileManager, ct);
                return;
            }
            case DownloadType.WorkFormDataBatchPdf:
            {
                // A batch with no config elements throws InvalidOperationException. It then goes
                // through the normal failure and retry path.
                if (job.WorkFormDataConfigElements is null || !job.WorkFormDataConfigElements.Any())
                {
                    throw new InvalidOperationException(nameof(job.WorkFormDataConfigElements));
                }

                using var httpResult = await client.WorkFormData.WorkFormDataBatchPdf(new()
                {
                    Elements = [.. job.WorkFormDataConfigElements.Select(it => new WorkFormDataConfig_MDTO
                    {
                        WorkFormDataId = it.WorkFormDataId,
                        WorkFormDataType = it.WorkFormDataType
                    })]
                }, ct);
                await ZippedHttpStreamProcessor.ProcessZipFileAsync(job, httpResult, fileManager, ct);
                return;
            }
            case DownloadType.WorkFormDataBatchNative:
            {
                if (job.WorkFormDataConfigElements is null || !job.WorkFormDataConfigElements.Any())
                {
                    throw new InvalidOperationException(nameof(job.WorkFormDataConfigElements));
                }

                using var result = await client.WorkFormData.WorkFormDataBatchNative(new()
                {
                    Elements = [.. job.WorkFormDataConfigElements.Select(it => new WorkFormDataConfig_MDTO
                    {
                        WorkFormDataId = it.WorkFormDataId,
                        WorkFormDataType = it.WorkFormDataType
                    })]
                }, ct);
                // Native batch results are imported into the database instead of saved as files. A
                // null or empty result completes the job without importing anything.
                if (result?.Content?.Data is not null && result.Content.Data.Any())
                {
                    await dataActionExecutor.Run(
                        async (dc, ct2) => await DataImport.NewDataModelImport(dc)
                            .AddRange(result.Content.Data, ct2)
                            .Build(ct2)
                            .RunImport(dc, ct2), ct);
                }
                return;
            }
            case DownloadType.DrawingBatch:
            {
                // Drawings that have a remote URL are fetched first, and only the ids still left
                // are requested from the server ZIP.
                var drawingResult = await DownloadRemoteDrawingsFromBatch(dc, job.ZipIdDigests, ct);
                if (drawingResult.ServerDrawingIds.Count > 0)
                {
                    try
                    {
                        using var httpResult = await client.Drawing.ZippedData(drawingResult.ServerDrawingIds, ct);
                        await ZippedHttpStreamProcessor.ProcessZipDrawingAsync(job, httpResult, drawingManager, ct);
                    }
                    catch (Exception e) when (drawingResult.Failure is not null &&
                                              e.GetExceptionCause() is not OperationCanceledException)
                    {
                        ExceptionHandler.OnIgnoredException(e);
                        Logger.LogWarning(e,
                            "Server drawing ZIP failed after a remote drawing failure; prioritizing the remote failure.");
                    }
                }
                // Rethrows the first remote failure with its original stack trace. A batch with no
                // remote failure completes normally.
                drawingResult.Failure?.Throw();
                return;
            }
            case DownloadType.WhatsNewFile:
            {
                await using var stream = await client.HttpClient.GetStreamAsync(job.WhatsNewMediaUrl, ct);
                await whatsNewFileManager.Save(job.WhatsNewAppVersion, job.WhatsNewMediaId, stream, ct);
                return;
            }
            case DownloadType.Drawing:
            {
                // A stored drawing whose digest already matches needs no download. Otherwise a
                // remote copy is tried first, with the server file content as the fallback.
                if (drawingManager.DigestMatch(job.EntityId, job.Digest))
                {
                    return;
                }

                if (await TryDownloadRemoteDrawing(dc, job.EntityId, job.Digest, ct))
                {
                    return;
                }

                using var httpResult = await client.Drawing.FileContent(job.EntityId, ct);
                await drawingManager.Save(job.EntityId, httpResult.Content, job.Digest, ct);
                return;
            }
            default:
                throw new ArgumentOutOfRangeException(nameof(job.Type));
        }
    }

    /// <summary>
    /// A false result means "use the server": there is no remote service, no Drawing row with this
    /// SyncId, a blank RemoteFileURL, or a NotRemote result. Any other failure throws
    /// RemoteDrawingException. For a single Drawing job this takes the normal retry path, since
    /// OnJobFailed cancels on this exception only for DrawingBatch jobs.
    /// </summary>
    private async Task<bool> TryDownloadRemoteDrawing(DataContext dc, long drawingSyncId, byte[]? digest, CancellationToken ct)
    {
        if (remoteDrawingDownloadService is null)
        {
            return false;
        }

        var drawing = await dc.Set<Drawing>()
            .AsNoTracking()
            .FirstOrDefaultAsync(it => it.SyncId == drawingSyncId, ct);
        if (drawing is null || string.IsNullOrWhiteSpace(drawing.RemoteFileURL))
        {
            return false;
        }

        // A download job runs in the background, so it never opens an interactive sign-in; a failed
        // download leaves any existing local file in place.
        var result = await remoteDrawingDownloadService.DownloadAsync(drawing, digest, allowInteractiveAuthorization: false, ct);
        if (result.ErrorCode == RemoteDrawingErrorCode.NotRemote)
        {
            return false;
        }

        if (!result.IsSuccess)
        {
            throw RemoteDrawingException.FromResult(result);
        }

        return true;
    }

    /// <summary>
    /// Returns the ids still needed from the server and the first remote failure. Example: ids
    /// {1,2,3}, where 1 downloads remotely, 2 fails remotely and 3 has no URL; the result is server
    /// ids {3} and the failure from 2.
    /// </summary>
    private async Task<RemoteDrawingBatchDownloadResult> DownloadRemoteDrawingsFromBatch(DataContext dc,
        IDictionary<long, byte[]?> idDigests, CancellationToken ct)
    {
        var serverDrawingIds = idDigests.Keys.ToHashSet();
        if (remoteDrawingDownloadService is null || serverDrawingIds.Count == 0)
        {
            return new RemoteDrawingBatchDownloadResult(serverDrawingIds, null);
        }

        var drawings = await dc.Set<Drawing>()
            .AsNoTracking()
            .Where(it => it.SyncId.HasValue && serverDrawingIds.Contains(it.SyncId.Value) &&
                         it.RemoteFileURL != null && it.RemoteFileURL != string.Empty)
            .ToArrayAsync(ct);

        // Only the first failure is captured, which keeps its stack trace. Later failures are
        // logged and the batch continues.
        ExceptionDispatchInfo? firstFailure = null;
        foreach (var drawing in drawings)
        {
            var drawingSyncId = drawing.SyncId!.Value;
            try
            {
                var result = await remoteDrawingDownloadService.DownloadAsync(drawing, idDigests[drawingSyncId],
                    allowInteractiveAuthorization: false, ct);
                if (result.ErrorCode == RemoteDrawingErrorCode.NotRemote)
                {
                    continue;
                }

                // A drawing that was tried remotely is removed from the server request whether or
                // not the download succeeded.
                serverDrawingIds.Remove(drawingSyncId);

                if (result.IsSuccess)
                {
                    continue;
                }

                var remoteFailure = RemoteDrawingException.FromResult(result);
                firstFailure ??= ExceptionDispatchInfo.Capture(remoteFailure);
                Logger.LogWarning("Remote drawing failed; continuing drawing batch. DrawingId: {DrawingId}, ErrorCode: {ErrorCode}",
                    drawingSyncId, remoteFailure.ErrorCode);
            }
            catch (RemoteDrawingException e)
            {
                serverDrawingIds.Remove(drawingSyncId);
                firstFailure ??= ExceptionDispatchInfo.Capture(e);
                Logger.LogWarning("Remote drawing failed; continuing drawing batch. DrawingId: {DrawingId}, ErrorCode: {ErrorCode}",
                    drawingSyncId, e.ErrorCode);
            }
        }

        return new RemoteDrawingBatchDownloadResult(serverDrawingIds, firstFailure);
    }

    private sealed record RemoteDrawingBatchDownloadResult(HashSet<long> ServerDrawingIds, ExceptionDispatchInfo? Failure);

    /// <summary>
    /// Marks the row Completed through UpdateJobAsync. Only ZIP-type hashes are removed from the
    /// cache, so the same id set can be queued again. Other types keep their hash, and Add and
    /// AddRange ignore an identical job until DoStop clears the cache.
    /// </summary>
    private async Task OnJobFinished(DownloadJob job)
    {
        var dbJob = await UpdateJobAsync(job.Id, null, StopToken);
        if (dbJob == null)
        {
            Logger.LogInformation("Job[#{Id}]: {Type}[#{EntityId}] --> OnFinishJob: Not Found", job.Id, job.Type,
                job.EntityId);
            return;
        }

        if (dbJob.Type is DownloadType.WorkFormRevisionZip or DownloadType.WorkFormDataDeviceTask
            or DownloadType.WorkFormDataPmTask or DownloadType.WorkFormDataSrFormTask
            or DownloadType.WorkFormDataWtFormTask)
        {
            RemoveCachedJob(dbJob);
        }

        RaiseJobStateChanged(dbJob, JobState.Completed);
        Logger.LogInformation("Job[#{Id}]: {Type}[#{EntityId}] --> Completed", dbJob.Id, dbJob.Type, dbJob.EntityId);
    }

    private async Task OnJobFailed(DownloadJob job, Exception e)
    {
        ExceptionHandler.OnIgnoredException(e);
        // Events and logs report the root cause returned by GetExceptionCause, not the wrapper
        // exception.
        e = e.GetExceptionCause();

        RaiseJobStateChanged(job, JobState.Failed, e);
        Logger.LogInformation("Job[#{Id}]: {Type}[#{EntityId}] --> Failed: {Message}", job.Id, job.Type, job.EntityId,
            e.Message);

        // A remote drawing failure in a batch deletes the job at once, whatever its attempt count.
        if (job.Type == DownloadType.DrawingBatch && e is RemoteDrawingException)
        {
            await RemoveJobAsync(job, StopToken);
            RaiseJobStateChanged(job, JobState.Canceled);
            Logger.LogWarning("Job[#{Id}]: {Type}[#{EntityId}] --> Canceled after remote drawing failed", job.Id,
                job.Type, job.EntityId);
            return;
        }

        // job.Attempts is read from the row that UpdateJobAsync returned and that was enqueued
        // after the previous failure, so the count grows across retries.
        if (job.Attempts >= MaxJobAttempts)
        {
            await RemoveJobAsync(job, StopToken);
            RaiseJobStateChanged(job, JobState.Canceled);
            Logger.LogWarning("Job[#{Id}]: {Type}[#{EntityId}] --> Canceled", job.Id, job.Type, job.EntityId);
        }
        else
        {
            // Saves the Error status, message and RecoveryType. The new Updated time starts the
            // cooldown that CanProcessJob enforces. A null result means the row was deleted, and
            // the job is not re-enqueued.
            job = await UpdateJobAsync(job.Id, e, StopToken);
            if (job == null)
            {
                return;
            }

            Enqueue(job);
        }
    }

    /// <summary>
    /// Checks the cache again at the time this runs, because jobs added since AddRange filtered may
    /// now be cached.
    /// </summary>
    private async Task AddRangeDirect(
        IReadOnlyCollection<QueuedDownloadJob> jobs,
        CancellationToken ct)
    {
        var persistedJobs = await PersistNewJobs(GetNewJobs(jobs), ct);
        PublishNewJobs(persistedJobs);
    }

    /// <summary>
    /// All rows get one shared timestamp and are saved with a single SaveChangesAsync. If the save
    /// throws, nothing is cached or enqueued.
    /// </summary>
    private async Task<IReadOnlyCollection<QueuedDownloadJob>> PersistNewJobs(
        IReadOnlyCollection<QueuedDownloadJob> newJobs,
        CancellationToken ct)
    {
        if (newJobs.Count == 0)
        {
            return [];
        }

        await dataActionExecutor.Run(async (dc, ct2) =>
        {
            var created = Now;
            foreach (var (job, _) in newJobs)
            {
                job.Status = DownloadStatus.Queued;
                job.Created = created;
                job.Updated = created;
                dc.Add(job);
            }

            await dc.SaveChangesAsync(AcceptAllChangesOnSuccess, ct2);
        }, ct);

        return newJobs;
    }

    /// <summary>
    /// Deduplicates within the batch through a local set and against the cache. The first job with
    /// a given hash is kept.
    /// </summary>
    private IReadOnlyCollection<QueuedDownloadJob> GetNewJobs(IEnumerable<DownloadJob> jobs)
    {
        var newJobs = new List<QueuedDownloadJob>();
        var queuedJobs = new HashSet<byte[]>(StructuralEqualityComparer<byte[]>.Default);
        foreach (var job in jobs)
        {
            ArgumentNullException.ThrowIfNull(job);

            var jobHash = GenerateJobHashCode(job);
            if (!JobAlreadyQueued(job.Type, jobHash) && queuedJobs.Add(jobHash))
            {
                newJobs.Add(new QueuedDownloadJob(job, jobHash));
            }
        }

        return newJobs;
    }

    /// <summary>
    /// Same filtering for jobs whose hash was already computed, so the hash is not generated again.
    /// </summary>
    private IReadOnlyCollection<QueuedDownloadJob> GetNewJobs(IEnumerable<QueuedDownloadJob> jobs)
    {
        var newJobs = new List<QueuedDownloadJob>();
        var queuedJobs = new HashSet<byte[]>(StructuralEqualityComparer<byte[]>.Default);
        foreach (var queuedJob in jobs)
        {
            var job = queuedJob.Job;
            ArgumentNullException.ThrowIfNull(job);

            if (!JobAlreadyQueued(job.Type, queuedJob.Hash) && queuedJobs.Add(queuedJob.Hash))
            {
                newJobs.Add(queuedJob);
            }
        }

        return newJobs;
    }

    /// <summary>
    /// Each job is cached first. Its event, log entry and enqueue are each attempted even if an
    /// earlier step or job threw. The collected exceptions are raised after every job has been
    /// processed.
    /// </summary>
    private void PublishNewJobs(IEnumerable<QueuedDownloadJob> jobs)
    {
        List<Exception> exceptions = [];
        foreach (var (job, hash) in jobs)
        {
            CacheJob(job, hash);

            TryPublish(() => RaiseJobStateChanged(job, JobState.New), exceptions);
            TryPublish(() => Logger.LogInformation("Job[#{Id}]: {Type}[#{EntityId}] --> Created", job.Id, job.Type, job.EntityId), exceptions);
            TryPublish(() => Enqueue(job), exceptions);
        }

        ThrowPublishExceptions(exceptions);
    }

    private static void TryPublish(Action action, ICollection<Exception> exceptions)
    {
        try
        {
            action();
        }
        catch (Exception exception)
        {
            exceptions.Add(exception);
        }
    }

    /// <summary>
    /// A single exception is rethrown with its original stack trace. Two or more are wrapped in an
    /// AggregateException.
    /// </summary>
    private static void ThrowPublishExceptions(IReadOnlyList<Exception> exceptions)
    {
        if (exceptions.Count == 0)
        {
            return;
        }

        if (exceptions.Count == 1)
        {
            ExceptionDispatchInfo.Capture(exceptions[0]).Throw();
        }

        throw new AggregateException(exceptions);
    }

    /// <summary>
    /// If no set exists yet for the type, no job of that type has been cached.
    /// </summary>
    private bool JobAlreadyQueued(DownloadType downloadType, byte[] jobHash)
    {
        if (!cache.TryGetValue(downloadType, out var jobHashes))
        {
            return false;
        }

        lock (jobHashes)
        {
            return jobHashes.Contains(jobHash);
        }
    }

    private void CacheJob(DownloadJob job)
    {
        CacheJob(job, GenerateJobHashCode(job));
    }

    private void CacheJob(DownloadJob job, byte[] hash)
    {
        var jobHashes = cache.GetOrAdd(job.Type, _ => new HashSet<byte[]>(StructuralEqualityComparer<byte[]>.Default));
        lock (jobHashes)
        {
            jobHashes.Add(hash);
        }
    }

    /// <summary>
    /// The hash is computed again from the job's current fields, so it matches only if those fields
    /// are unchanged since the job was cached.
    /// </summary>
    private void RemoveCachedJob(DownloadJob job)
    {
        if (cache.TryGetValue(job.Type, out var jobHashes))
        {
            var hash = GenerateJobHashCode(job);
            lock (jobHashes)
            {
                jobHashes.Remove(hash);
            }
        }
    }

    private record struct QueuedDownloadJob(DownloadJob Job, byte[] Hash);

    /// <summary>
    /// Deletes the row, then drops its hash so an identical job can be added again.
    /// </summary>
    private async Task RemoveJobAsync(DownloadJob job, CancellationToken ct)
    {
        await dataActionExecutor.Run(async (dc, ct2) =>
            {
                await dc.Set<DownloadJob>()
                    .Where(it => it.Id == job.Id)
                    .ExecuteDeleteWithBackoffAsync(ct2);
            }, ct);
        RemoveCachedJob(job);
    }

    /// <summary>
    /// Reloads the row by id and returns null if it is gone. Success sets Completed and clears the
    /// error fields. Attempts is raised on both paths, and the saved entity is returned.
    /// </summary>
    private Task<DownloadJob?> UpdateJobAsync(long jobId, Exception? e, CancellationToken ct)
    {
        return dataActionExecutor.Run(async (dc, ct2) =>
        {
            var job = await dc.Set<DownloadJob>().FirstOrDefaultAsync(it => it.Id == jobId, ct2);
            if (job is null)
            {
                return null;
            }

            job.Updated = Now;
            if (e is not null)
            {
                job.Status = DownloadStatus.Error;
                job.ErrorMessage = e.Message;
                job.RecoveryType = IsRecoverable(e) ? RecoveryType.Recoverable : RecoveryType.NotRecoverable;
            }
            else
            {
                job.Status = DownloadStatus.Completed;
                job.ErrorMessage = null;
                job.RecoveryType = null;
            }

            job.Attempts++;
            dc.Update(job);
            await dc.SaveChangesAsync(AcceptAllChangesOnSuccess, ct2);
            return job;
        }, ct);
    }

    /// <summary>
    /// SHA-256 over the little-endian fields: type (4 bytes), EntityId (8), FileId (8,
    /// long.MaxValue when null), the digest bytes, then the config elements. Elements are sorted by
    /// type and then id, so their order does not change the hash. A null digest and an empty digest
    /// hash the same. ZipIdDigests and the what's-new fields are not part of the hash.
    /// </summary>
    private static byte[] GenerateJobHashCode(DownloadJob job)
    {
        using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);

        // One 8-byte buffer is reused for every field. 32-bit values use only its first four
        // bytes.
        Span<byte> buffer = stackalloc byte[8];

        BinaryPrimitives.WriteInt32LittleEndian(buffer, (int)job.Type);
        hash.AppendData(buffer[..sizeof(Int32)]);

        BinaryPrimitives.WriteInt64LittleEndian(buffer, job.EntityId);
        hash.AppendData(buffer);

        BinaryPrimitives.WriteInt64LittleEndian(buffer, job.FileId ?? Int64.MaxValue);
        hash.AppendData(buffer);

        hash.AppendData(job.Digest ?? []);

        if (job.WorkFormDataConfigElements is null)
        {
            return hash.GetCurrentHash();
        }

        foreach (var it in job.WorkFormDataConfigElements.OrderBy(it => it.WorkFormDataType)
                     .ThenBy(it => it.WorkFormDataId))
        {
            BinaryPrimitives.WriteInt32LittleEndian(buffer, (int)it.WorkFormDataType);
            hash.AppendData(buffer[..sizeof(Int32)]);

            BinaryPrimitives.WriteInt64LittleEndian(buffer, it.WorkFormDataId);
            hash.AppendData(buffer);
        }

        return hash.GetCurrentHash();
    }
}
