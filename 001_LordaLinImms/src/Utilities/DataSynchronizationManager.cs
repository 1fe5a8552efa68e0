/*
 * Runs two user-started synchronization flows: draining the server update queue, including
 * re-releasing jobs that automatic retry will not handle, and pulling data from the server through
 * the data load manager. Both flows disable the screen lock while they work. Each restores the
 * lock and posts an analytics event in a finally block, so timing is reported even when the work
 * throws or is cancelled. Data synchronization first checks server compatibility, then starts
 * session keep-alive, tests authentication, and derives an incremental cutoff from the last sync
 * time before delegating the load.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities.DataLoader;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Utilities;

public class DataSynchronizationManager : IDataSynchronizationManager
{
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IViewModelNavigator navigator;
    private readonly IHasUserSession hasUserSession;
    private readonly INetworkActionExecutor networkActionExecutor;
    private readonly IServerUpdateQueueService serverUpdateQueueService;
    private readonly IDeviceDisplayManager deviceDisplayManager;
    private readonly ISessionKeepAliveService sessionKeepAliveService;
    private readonly ILocalSettingManager localSettingManager;
    private readonly ICaseSynchronizationExclusionManager caseSynchronizationExclusionManager;
    private readonly IServerCompatibilityChecker serverCompatibilityChecker;
    private readonly IEventBus eventBus;
    private readonly IDataLoadManager dataLoadManager;
    private readonly INetworkStatusMonitor networkStatusMonitor;
    private readonly ILogger logger = Logging.GetLogger<DataSynchronizationManager>();

    /// <summary>
    /// Every dependency is required; a null argument throws ArgumentNullException here, so later
    /// members use the fields without null checks.
    /// </summary>
    public DataSynchronizationManager(IDataActionExecutor dataActionExecutor,
    IViewModelNavigator navigator,
    IHasUserSession hasUserSession,
    INetworkActionExecutor networkActionExecutor,
    IServerUpdateQueueService serverUpdateQueueService,
    IDeviceDisplayManager deviceDisplayManager,
    ISessionKeepAliveService sessionKeepAliveService,
    ILocalSettingManager localSettingManager,
    ICaseSynchronizationExclusionManager caseSynchronizationExclusionManager,
    IServerCompatibilityChecker serverCompatibilityChecker,
    IEventBus eventBus,
    IDataLoadManager dataLoadManager,
    INetworkStatusMonitor networkStatusMonitor)
    {
        ArgumentNullException.ThrowIfNull(dataActionExecutor);
        ArgumentNullException.ThrowIfNull(navigator);
        ArgumentNullException.ThrowIfNull(hasUserSession);
        ArgumentNullException.ThrowIfNull(networkActionExecutor);
        ArgumentNullException.ThrowIfNull(serverUpdateQueueService);
        ArgumentNullException.ThrowIfNull(deviceDisplayManager);
        ArgumentNullException.ThrowIfNull(sessionKeepAliveService);
        ArgumentNullException.ThrowIfNull(localSettingManager);
        ArgumentNullException.ThrowIfNull(caseSynchronizationExclusionManager);
        ArgumentNullException.ThrowIfNull(serverCompatibilityChecker);
        ArgumentNullException.ThrowIfNull(eventBus);
        ArgumentNullException.ThrowIfNull(dataLoadManager);
        ArgumentNullException.ThrowIfNull(networkStatusMonitor);

        this.dataActionExecutor = dataActionExecutor;
        this.navigator = navigator;
        this.hasUserSession = hasUserSession;
        this.networkActionExecutor = networkActionExecutor;
        this.serverUpdateQueueService = serverUpdateQueueService;
        this.deviceDisplayManager = deviceDisplayManager;
        this.sessionKeepAliveService = sessionKeepAliveService;
        this.localSettingManager = localSettingManager;
        this.caseSynchronizationExclusionManager = caseSynchronizationExclusionManager;
        this.serverCompatibilityChecker = serverCompatibilityChecker;
        this.eventBus = eventBus;
        this.dataLoadManager = dataLoadManager;
        this.networkStatusMonitor = networkStatusMonitor;
    }

    /// <summary>
    /// The authentication test runs with the caller's action type, and ct2 is the token the
    /// executor passes to the lambda. If the network monitor still reports not authenticated
    /// afterwards, an AuthenticationCompletedEvent is posted without awaiting it.
    /// </summary>
    public async Task TestServerConnectionAsync(NetworkActionType actionType, CancellationToken ct = default)
    {
        await networkActionExecutor.Run((client, ct2) => client.Authentication.Test(ct2), actionType, ct);

        if (!networkStatusMonitor.Authenticated)
        {
            TaskExtensions.RunAndForget(eventBus.Post(new AuthenticationCompletedEvent(hasUserSession.UserSession)));
        }
    }

    /// <summary>
    /// The result's first value is true when the queue is not blocked at the end. The second is
    /// true when crash-loop-blocked jobs were released at least once.
    /// </summary>
    public async Task<PendingServerUpdatesSynchronizationResult> SynchronizePendingServerUpdatesAsync(ProgressContext? progressContext = null, CancellationToken ct = default)
    {
        var totalWatch = Stopwatch.StartNew();
        deviceDisplayManager.SetScreenLockDisabled(true);

        try
        {
            bool recoveredCrashLoopJob = false;
            // Baseline count of jobs that automatic retry rejects; the progress check after the
            // queue drains compares against it.
            int crashLoopBlockedBefore = CountCrashLoopBlockedQueuedJobs();

            // Crash-loop jobs are released up front only when the queue is blocked or has no
            // pending jobs. An unblocked queue with pending work is left to run normally first.
            if (serverUpdateQueueService.IsQueueBlocked
                || serverUpdateQueueService.PendingJobsCount == 0)
            {
                recoveredCrashLoopJob = await serverUpdateQueueService
                    .RetryCrashLoopBlockedJobsFromUserSyncAsync(ct);
            }

            // When nothing was released and the queue is still blocked, the first job that allows
            // a user-initiated retry is retried instead.
            if (!recoveredCrashLoopJob && serverUpdateQueueService.IsQueueBlocked)
            {
                var blockedJob = serverUpdateQueueService.QueuedJobs
                        .FirstOrDefault(ServerUpdateQueueService.CanRetryFromUserInitiatedSync);

                if (blockedJob != null)
                {
                    await serverUpdateQueueService.Retry(blockedJob);
                }
            }

            // After removing the blocked job(s), the queue may be empty while crash-loop-blocked
            // work remains (queue empty, not blocked). Do not return early in that case.
            if (!recoveredCrashLoopJob
                && CountCrashLoopBlockedQueuedJobs() == 0
                && serverUpdateQueueService.IsEmptyOrBlocked())
            {
                return new PendingServerUpdatesSynchronizationResult(!serverUpdateQueueService.IsQueueBlocked,
                    recoveredCrashLoopJob);
            }

            progressContext?.Report("Synchronizing: Pending Server Updates");

            // Waits until the queue has either drained or blocked again before the released jobs
            // are counted.
            await serverUpdateQueueService.WhenQueueIsEmptyOrBlocked(ct);

            // Re-release crash-loop-blocked jobs while each round makes progress,
            // without looping forever when retries keep failing.
            var blockedAfterSync = CountCrashLoopBlockedQueuedJobs();

            // The loop is skipped when a release already happened and the blocked count did not
            // fall, since releasing again would repeat the same failure. For example, 2 before and
            // 2 after skips the loop. Each round releases, waits, then recounts. It stops when the
            // release call returns false, or when the count is above zero and not below the
            // previous round's (3 then 1 continues, 1 then 1 stops). A count of 0 never stops the
            // loop by this test.
            if (!(recoveredCrashLoopJob && blockedAfterSync > 0 && blockedAfterSync >= crashLoopBlockedBefore))
            {
                crashLoopBlockedBefore = blockedAfterSync;
                while (await serverUpdateQueueService
                    .RetryCrashLoopBlockedJobsFromUserSyncAsync(ct))
                {
                    recoveredCrashLoopJob = true;

                    await serverUpdateQueueService.WhenQueueIsEmptyOrBlocked(ct);

                    blockedAfterSync = CountCrashLoopBlockedQueuedJobs();

                    if (blockedAfterSync > 0 && blockedAfterSync >= crashLoopBlockedBefore)
                    {
                        break;
                    }

                    crashLoopBlockedBefore = blockedAfterSync;
                }
            }

            return new PendingServerUpdatesSynchronizationResult(!serverUpdateQueueService.IsQueueBlocked,
                recoveredCrashLoopJob);
        }
        finally
        {
            // Runs on success, early return, exception or cancellation, so the screen lock is
            // always restored and the queue-blocked state is always reported.
            deviceDisplayManager.SetScreenLockDisabled(false);
            await eventBus
                .PostAnalyticsEvent(GetType(), "SynchronizePendingServerUpdates", nameof(SynchronizePendingServerUpdatesAsync),
                    new Dictionary<string, string> {
                        { "TimeTaken", totalWatch.Elapsed.ToString() },
                        { "ServerUpdateQueueBlocked", serverUpdateQueueService.IsQueueBlocked ? AppResources.YesInternal : AppResources.NoInternal }});
        }
    }

    /// <summary>
    /// Counts the queued jobs that CanRetryAutomatically rejects, which only a user-initiated sync
    /// releases.
    /// </summary>
    private int CountCrashLoopBlockedQueuedJobs()
    {
        return serverUpdateQueueService.QueuedJobs.Count(it => !ServerUpdateQueueService.CanRetryAutomatically(it));
    }

    /// <summary>
    /// Cancellation is checked before any network work. If the compatibility check says to stop,
    /// the method returns without syncing, starting keep-alive or posting analytics.
    /// </summary>
    public async Task SynchronizeDataAsync(DataLoadConfiguration configuration, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        if (!await DoCheckIfServerIsCompatibleAsync(ct))
        {
            return;
        }

        var totalWatch = Stopwatch.StartNew();
        // Keep-alive starts before the try block, so the finally block that stops it runs only
        // after Start has returned.
        await sessionKeepAliveService.Start(ct);
        deviceDisplayManager.SetScreenLockDisabled(true);

        try
        {
            long? updatedAfter = null;

            // The last sync or initial preload time is read through the data action executor. Null
            // leaves updatedAfter null, so no cutoff is applied.
            var lastCollectionTime = await dataActionExecutor.Run(localSettingManager.GetLastSyncOrInitialPreload, ct);

            if (lastCollectionTime != null)
            {
                // Converted to Unix milliseconds. For example, one second after the epoch in UTC
                // gives 1000. A local or unspecified DateTime is interpreted with the local
                // offset.
                updatedAfter = new DateTimeOffset(lastCollectionTime.Value).ToUnixTimeMilliseconds();
            }

            // An interactive authentication test runs before loading. If it throws, the load is
            // skipped and only the finally block runs.
            await networkActionExecutor.Run(async (client, token) =>
                    await client.Authentication.Test(token),
                NetworkActionType.Interactive,
                ct
            );

            // Only contract loading types receive the cutoff, and it is written onto the caller's
            // configuration object. Other loader types keep whatever UpdatedAfter they already
            // held.
            if (configuration.DataLoaderType.IsContractLoadingType())
            {
                configuration.UpdatedAfter = updatedAfter;
            }

            await dataLoadManager.SynchronizeDataAsync(configuration, ct);
        }
        finally
        {
            deviceDisplayManager.SetScreenLockDisabled(false);
            await sessionKeepAliveService.Stop();
            // Case exclusion ids are cleared after every attempt, successful or not, using the
            // event name as the key.
            await caseSynchronizationExclusionManager.ClearCaseExclusionIds(nameof(DataSynchronizedEvent));
            await eventBus
                .PostAnalyticsEvent(GetType(), "PerformDataSynchronization", nameof(SynchronizeDataAsync),
                    new Dictionary<string, string> {
                        { "TimeTaken", totalWatch.Elapsed.ToString() }});
        }
    }

    /// <summary>
    /// Returns true when the compatibility feature is off. Otherwise it records any reported server
    /// version on the session with the local time, and for a non-compatible status posts a
    /// ServerCompatibilityEvent without awaiting it. It returns false only when that status cannot
    /// be dismissed.
    /// </summary>
    private async Task<bool> DoCheckIfServerIsCompatibleAsync(CancellationToken ct)
    {
        if (!BranchBehaviors.IsServerCompatibilityEnabled)
        {
            return true;
        }

        var compatibilityResult = await serverCompatibilityChecker
            .CheckCompatibility(hasUserSession.UserSession.Uri, ct);

        if (!string.IsNullOrWhiteSpace(compatibilityResult.ServerVersion))
        {
            hasUserSession.UserSession.ServerVersionData = new ServerVersionData
            {
                Version = compatibilityResult.ServerVersion,
                LastUpdate = DateTime.Now
            };
        }

        if (compatibilityResult.Status != ServerCompatibilityStatus.Compatible)
        {
            TaskExtensions.RunAndForget(
                eventBus.Post(new ServerCompatibilityEvent(compatibilityResult, interactive: true)));

            if (!BranchBehaviors.IsServerCompatibilityDismissAble)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Navigates to a message screen showing the given text, passing null as the second argument.
    /// </summary>
    private Task DoDisplayResultErrorAsync(string messageText, CancellationToken ct)
    {
        return navigator.NavigateMessage(new MessageViewModel.Parameter
        {
            MessageText = messageText
        }, null, ct);
    }
}
