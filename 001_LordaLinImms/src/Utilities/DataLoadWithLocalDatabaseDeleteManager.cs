/*
 * Rebuilds the local database for a session by moving the current file aside as a backup,
 * initializing a fresh one and running the data loader into it. Session-scoped services are
 * stopped first. The sync IDs of drawings held by the old database are recorded in
 * drawingSyncIdsToPurge, and after a successful load any IDs the new data still holds are removed
 * from that set before the remaining drawings are deleted. When the load fails, the backup is
 * moved back and services restart only if that restore succeeded. When the backup or the restore
 * itself fails, the user is told to log in again and the session is ended in the background.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities.DataLoader;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities;

public sealed partial class DataLoadWithLocalDatabaseDeleteManager(
    IDataContextManager dataContextManager,
    IHasUserSession hasUserSession,
    IDrawingManager drawingManager,
    IFileManager fileManager,
    IServerUpdateQueueService serverUpdateQueueService,
    IDataActionExecutor dataActionExecutor,
    IMessagePresenter messagePresenter,
    IServiceProvider serviceProvider)
{
    public sealed class Configuration
    {
        public required IDataLoader DataLoader { get; init; }
        public required IDataLoadManager DataLoadManager { get; init; }
        /// <summary>
        /// Runs after the backup is deleted and orphaned drawings and files are purged, and before
        /// services restart. It does not run when the load fails.
        /// </summary>
        public required Func<CancellationToken, Task> BeforeSessionServicesRestartAsync { get; init; }
    }
    
    private readonly ILogger logger = Diagnostics.Logging.GetLogger<DataLoadWithLocalDatabaseDeleteManager>();
    private readonly IDataContextManager dataContextManager = dataContextManager
                                ?? throw new ArgumentNullException(nameof(dataContextManager));
    private readonly IHasUserSession hasUserSession = hasUserSession
                                ?? throw new ArgumentNullException(nameof(hasUserSession));

    private readonly IDrawingManager drawingManager = drawingManager
                                                      ?? throw new ArgumentNullException(nameof(drawingManager));

    private readonly IFileManager fileManager = fileManager
                                                ?? throw new ArgumentNullException(nameof(fileManager));

    private readonly IServerUpdateQueueService serverUpdateQueueService = serverUpdateQueueService
        ?? throw new ArgumentNullException(nameof(serverUpdateQueueService));

    private readonly IDataActionExecutor dataActionExecutor = dataActionExecutor
        ?? throw new ArgumentNullException(nameof(dataActionExecutor));

    private readonly IMessagePresenter messagePresenter = messagePresenter
        ?? throw new ArgumentNullException(nameof(messagePresenter));

    private readonly IServiceProvider serviceProvider = serviceProvider
                        ?? throw new ArgumentNullException(nameof(serviceProvider));

    /// <summary>
    /// Holds the old database's drawing sync IDs until the purge. For example, old IDs {1,2,3} and
    /// new IDs {2,3,4} leave {1} to be removed.
    /// </summary>
    private HashSet<long> drawingSyncIdsToPurge = [];
    

    /// <summary>
    /// Moves the local database aside as a backup, loads into a new one and, once the load is done,
    /// drops the backup and the drawings and files that the new data no longer holds. A failed load
    /// puts the backup back and rethrows.
    /// </summary>
    public async Task PerformDataLoadAsync(Configuration configuration, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        var userSession = hasUserSession.UserSession;
        var localDatabasePath = Path.Combine(userSession.Path, AppConstants.DatabaseFile);
        var localDatabaseCopyPath = Path.Combine(userSession.Path, AppConstants.DatabaseBackupFile);

        // If the backup step below fails, services are not restarted here; the session-ending path
        // takes over instead.
        await StopServicesAsync(ct);
        // Must read from the old database before it is closed and moved.
        await DoGetDrawingSyncIdsToPurgeAsync(ct);
        // On failure the session has already been ended.
        if (!await DoCloseBackupAndDeleteLocalDatabaseAsync(localDatabasePath, localDatabaseCopyPath, ct))
        {
            // Returns without throwing, so callers do not run their own follow-up steps.
            return;
        }

        try
        {
            logger.LogInformation("Initializing new local database: {Path}", localDatabasePath);
            await DoInitializeLocalDatabaseAsync(localDatabasePath, ct);
            await configuration.DataLoader.LoadDataAsync(ct);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Data load into a new local database failed, the previous one is restored");
            // Uses CancellationToken.None so the restore still runs when the load failed because
            // of cancellation. The original exception is rethrown whether or not the restore
            // succeeded.
            if (await DoResetBackupAndInitializeAsync(localDatabasePath, localDatabaseCopyPath, CancellationToken.None))
            {
                await StartServicesAsync(CancellationToken.None);
            }
            throw;
        }

        // The backup is removed only after the loader finished without throwing.
        SqliteDatabaseFiles.Delete(localDatabaseCopyPath);
        await DoPurgeOrphanedFilesAsync(ct);
        await configuration.BeforeSessionServicesRestartAsync(ct);
        await StartServicesAsync(ct);
    }

    private async Task DoInitializeLocalDatabaseAsync(string localDatabasePath, CancellationToken ct)
    {
        await dataContextManager.Initialize(localDatabasePath, DbInitStrategy.PerformUpgrade, ct);
    }

    /// <summary>
    /// Returns true only when the backup was moved back and opened. Empty paths or a missing backup
    /// return false without a message and without ending the session, and the caller then leaves
    /// services stopped.
    /// </summary>
    private async Task<bool> DoResetBackupAndInitializeAsync(
        string localDatabasePath,
        string? localDatabaseCopyPath,
        CancellationToken ct)
    {
        try
        {
            await dataContextManager.Close(ct);
            // Brief delay to ensure file handles are released
            await Task.Delay(500, ct);

            logger.LogInformation($"Resetting local database...");
            
            if (string.IsNullOrWhiteSpace(localDatabasePath))
            {
                logger.LogError($"Local database path cannot be empty");
                return false;
            }

            if (string.IsNullOrWhiteSpace(localDatabaseCopyPath))
            {
                logger.LogError($"Local database copy path cannot be empty");
                return false;
            }

            if (!File.Exists(localDatabaseCopyPath))
            {
                logger.LogError($"Local database copy does not exist");
                return false;
            }
            
            // The new database files are deleted first so that the backup can be moved onto the
            // same path.
            SqliteDatabaseFiles.Delete(localDatabasePath);
            // Move copy back with retry logic
            if (!await SqliteDatabaseFiles.MoveWithRetryAsync(localDatabaseCopyPath, localDatabasePath, 5, 1000, ct))
            {
                throw new IOException(
                    "Failed to restore database from backup after multiple retry attempts");
            }

            logger.LogInformation("Initializing previous local database: {Path}", localDatabasePath);
            await DoInitializeLocalDatabaseAsync(localDatabasePath, ct);
            return true;
        }
        catch (Exception ex)
        {
            CrashHelper.TrackError(ex);
            logger.LogError(ex, "Local database file could not be reset");
            var messageViewModel = await messagePresenter.Present(
                AppResources.DataIssueDetectedPleaseLoginAgainToContinue, false, ct: ct);
            // A null view model returns false without waiting for the user or ending the session.
            if (messageViewModel == null)
            {
                return false;
            }
            await messageViewModel.Result;
            // The session end is started without being awaited, so this method returns false
            // before the session has ended.
            TaskExtensions.RunAndForget(
                App.Services.GetRequiredService<AppModel>().EndUserSessionAsync(CancellationToken.None), false);
            return false;
        }
    }

    private async Task<bool> DoCloseBackupAndDeleteLocalDatabaseAsync(string localDatabasePath, string? localDatabaseCopyPath, CancellationToken ct)
    {
        // Closing and the pause ignore the caller's token so the database is always closed. Only
        // the move below can be cancelled.
        await dataContextManager.Close(CancellationToken.None);

        // Brief delay to ensure file handles are released
        await Task.Delay(500, CancellationToken.None);
        try
        {
            if (string.IsNullOrWhiteSpace(localDatabaseCopyPath))
            {
                throw new InvalidOperationException("Local database copy file path cannot be empty");
            }

            // Move database to copy with retry logic
            if (!await SqliteDatabaseFiles.MoveWithRetryAsync(
                    localDatabasePath, localDatabaseCopyPath, 5, 1000, ct))
            {
                throw new IOException(
                    $"Failed to move database file from '{localDatabasePath}' to '{localDatabaseCopyPath}' after multiple retry attempts");
            }
        }
        catch (Exception ex)
        {
            CrashHelper.TrackError(ex);
            logger.LogError(ex, "Local database copy could not be removed while making a backup");
            var messageViewModel = await messagePresenter.Present(
                AppResources.DataIssueDetectedPleaseLoginAgainToContinue, false, ct: ct);
            if (messageViewModel == null)
            {
                return false;
            }
            await messageViewModel.Result;
            TaskExtensions.RunAndForget(
                App.Services.GetRequiredService<AppModel>().EndUserSessionAsync(CancellationToken.None), false);
            return false;
        }
        return true;
    }

    private async Task DoPurgeOrphanedFilesAsync(CancellationToken ct)
    {
        // Don't purge drawings that are still in the local database.
        var syncIds = await dataActionExecutor.Run(DoGetDrawingSyncIdsAsync, ct);
        // Drawings the new data still holds are removed from the set, leaving only drawings that
        // disappeared with the rebuild.
        drawingSyncIdsToPurge!.ExceptWith(syncIds);
        if (drawingSyncIdsToPurge.Any())
        {
            logger.LogInformation("{TypeName} purging {Count} drawing(s).", nameof(DataLoadWithLocalDatabaseDeleteManager), drawingSyncIdsToPurge.Count());
            drawingManager.Remove(drawingSyncIdsToPurge);
        }

        // Delete orphan files.
        await dataActionExecutor.Run(new DeleteOrphanFilesAction(fileManager, serverUpdateQueueService).Execute, ct);
    }

    private async Task DoGetDrawingSyncIdsToPurgeAsync(CancellationToken ct)
    {
        await dataActionExecutor.Run(async (dc, ct) =>
        {
            drawingSyncIdsToPurge = await DoGetDrawingSyncIdsAsync(dc, ct);
        }, ct);
    }

    private static Task<HashSet<long>> DoGetDrawingSyncIdsAsync(DataContext dc, CancellationToken ct)
        => dc.Set<Drawing>().Where(it => it.SyncId.HasValue)
            .Select(it => it.SyncId!.Value).ToHashSetAsync(ct);

    private async Task StopServicesAsync(CancellationToken ct)
    {
        // Logged only when every service stopped without an exception, because
        // RunForAllServicesAsync throws after trying all services.
        await RunForAllServicesAsync(service => service.Stop(ct));
        logger.LogInformation("{Type}: All session scoped services have been stopped", nameof(DataLoadWithLocalDatabaseDeleteManager));
    }

    private async Task StartServicesAsync(CancellationToken ct)
    {
        await RunForAllServicesAsync(service => service.Start(ct));
        logger.LogInformation("{Type}: All session scoped services have been started", nameof(DataLoadWithLocalDatabaseDeleteManager));
    }

    private async Task RunForAllServicesAsync(Func<ISessionScopedService, Task> operation)
    {
        var failures = new List<Exception>();

        // Every service is attempted even after an earlier one fails, so one failing service does
        // not leave the others in the old state.
        foreach (var service in serviceProvider.GetServices<ISessionScopedService>())
        {
            try
            {
                await operation(service);
            }
            catch (Exception ex)
            {
                failures.Add(ex);
            }
        }

        if (failures.Count > 0)
        {
            // A single failure, or failures that are all cancellations, rethrow the first
            // exception with its original stack trace. Any other mix, such as one IOException plus
            // one cancellation, becomes an AggregateException holding all of them.
            if (failures.Count == 1 || failures.All(failure => failure is OperationCanceledException))
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failures[0]).Throw();
            }

            throw new AggregateException(failures);
        }
    }
}
