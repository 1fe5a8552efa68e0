/*
 * Removes local data that the signed-in user may no longer read once contract data has been
 * loaded, and closes a list screen that the removal leaves empty. ProcessAsync is the only public
 * entry point. It fetches the user, clears job numbers and labor categories by permission, and
 * works out the loaded and visible contract IDs. For each permission kind it then finds the
 * visible contracts the user cannot read, and runs the seven per-kind cleanups in a fixed order.
 * Each cleanup either deletes every row of its kind when read permission over the visible
 * contracts fails, or deletes rows not tied to an authorized loaded contract; locations, assets
 * and devices get their references cleared in the same transaction as their delete. The cleanups
 * run between applying and resetting SQLite bulk-operation settings and restoring foreign keys,
 * failures are rethrown by priority, and a foreign key violation pass runs last only when all of
 * that succeeded.
 */
using System.Runtime.ExceptionServices;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities;

public sealed partial class PostContractLoaderSynchronizationProcessor(ViewModels.IViewModelNavigator navigator, Models.IHasUserSession hasUserSession, IDrawingManager drawingManager, IEventBus eventBus, IProgress<ViewModels.ProgressUpdate> progress)
{
    readonly global::Microsoft.Extensions.Logging.ILogger logger = Diagnostics.Logging.GetLogger<PostContractLoaderSynchronizationProcessor>();
    /// <summary>
    /// Each dependency is checked once at construction, so later members use these readonly fields
    /// without further null checks.
    /// </summary>
    readonly ViewModels.IViewModelNavigator navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
    readonly Models.IHasUserSession hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
    readonly IDrawingManager drawingManager = drawingManager ?? throw new ArgumentNullException(nameof(drawingManager));
    readonly IEventBus eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
    readonly IProgress<ViewModels.ProgressUpdate> progress = progress ?? throw new ArgumentNullException(nameof(progress));

    /// <summary>
    /// Keys of the map built by GetUnreadableContractIds; that method adds a set for each member,
    /// so ProcessAsync can index every member without a missing-key error.
    /// </summary>
    enum PermissionType
    {
        Drawing,
        Location,
        Activity,
        Asset,
        Device,
        WorkTicket,
        Case
    }

    /// <summary>
    /// Runs the whole cleanup against dc in a fixed order. Cancellation through ct can stop the
    /// per-kind steps, but the settings reset and foreign key restoration in the finally block use
    /// CancellationToken.None, so they still run after a cancel. On success it ends with the
    /// foreign key violation pass; on failure, the exception that reaches the caller follows the
    /// priority checks placed after the finally block.
    /// </summary>
    public async Task ProcessAsync(Data.DataContext dc, CancellationToken ct = default)
    {
        logger.LogInformation("Executing {TypeName} post synchronization processing ...", GetType().Name);

        var totalWatch = System.Diagnostics.Stopwatch.StartNew();
        var stepWatch = System.Diagnostics.Stopwatch.StartNew();

        var currentUser = await Data.Queries.UserQueries.GetUserAsync(dc, hasUserSession, ct);

        logger.LogInformation("{TypeName} - Fetched current user in {Elapsed}",
            GetType().Name, stepWatch.Elapsed);

        // With no current user the method returns before any deletion and before the bulk settings
        // are applied, so there is nothing to restore.
        if (currentUser is null)
        {
            return;
        }

        // Progress is reported only once a user has been found.
        progress?.Report(AppResources.CompletingDataCleanUp);

        stepWatch.Restart();

        // This runs before the try block, so a failure here propagates directly; the reset and
        // restoration steps are not needed because the bulk settings have not been applied yet.
        await ProcessJobNumbersAndLaborCategoriesAsync(dc, currentUser, ct);

        logger.LogInformation("{TypeName} - Processed Job Numbers and Labor Categories in {Elapsed}",
            GetType().Name, stepWatch.Elapsed);

        var loadedContractSyncIds = hasUserSession.GetDataLoaderTypeContractSyncIds();

        stepWatch.Restart();

        // A contract counts as loaded when its SyncId is among the session's data-loader sync IDs,
        // so a contract with no SyncId is never loaded. AsNoTracking keeps these read-only rows
        // out of the change tracker.
        var loadedContractIds = await dc.Set<Data.Entities.Contract>()
            .AsNoTracking()
            .Where(contract => contract.SyncId.HasValue && loadedContractSyncIds.Contains(contract.SyncId.Value))
            .Select(contract => contract.Id)
            .ToHashSetAsync(ct);

        // The loaded and visible sets are independent. A loaded contract that is not visible is
        // never checked per contract in GetUnreadableContractIds, so it never lands in an
        // unauthorized set and stays authorized in every step.
        var visibleContractIds = await dc.Set<Data.Entities.Contract>()
            .GetVisibleContracts()
            .Select(it => it.Id)
            .ToHashSetAsync(ct);

        logger.LogInformation("{TypeName} - Fetched loaded and visible contract IDs in {Elapsed}",
            GetType().Name, stepWatch.Elapsed);

        stepWatch.Restart();

        // Each lookup below succeeds because the map holds a set for every PermissionType, and
        // each set is empty when there are no visible contracts.
        var unreadableContractIds = GetUnreadableContractIds(currentUser, visibleContractIds);
        var unauthorizedDrawingContractIds = unreadableContractIds[PermissionType.Drawing];
        var unauthorizedLocationContractIds = unreadableContractIds[PermissionType.Location];
        var unauthorizedActivityContractIds = unreadableContractIds[PermissionType.Activity];
        var unauthorizedAssetContractIds = unreadableContractIds[PermissionType.Asset];
        var unauthorizedDeviceContractIds = unreadableContractIds[PermissionType.Device];
        var unauthorizedWorkTicketContractIds = unreadableContractIds[PermissionType.WorkTicket];
        var unauthorizedCaseContractIds = unreadableContractIds[PermissionType.Case];

        logger.LogInformation("{TypeName} - Determined unreadable contracts in {Elapsed}",
            GetType().Name, stepWatch.Elapsed);

        // Failures are captured instead of thrown so that the reset, the restoration and the
        // connection close each get a chance to run. ExceptionDispatchInfo keeps each original
        // stack trace for the rethrow later.
        ExceptionDispatchInfo? primaryFailure = null;
        ExceptionDispatchInfo? resetFailure = null;
        ExceptionDispatchInfo? restorationFailure = null;
        ExceptionDispatchInfo? closeFailure = null;
        try
        {
            // This call sits inside try so that, even if applying the bulk settings throws, the
            // finally block still attempts the reset and the foreign key restoration.
            await Actions.Utility.DatabaseUtils.OptimizeSqliteForBulkOperations(dc, ct);

            stepWatch.Restart();
            // All seven steps share the same visible and loaded sets, but each gets its own
            // unauthorized set, so a contract can be kept for one kind and cleared for another.
            // Example: visible {1,2}, drawings readable only on 1 and devices on both; drawings
            // use unauthorized {2}, devices an empty set.
            await ProcessDrawingsAndDrawingSetsAsync(
                dc,
                currentUser,
                visibleContractIds,
                loadedContractIds,
                unauthorizedDrawingContractIds,
                ct);

            logger.LogInformation("{TypeName} - Processed Drawings and Drawing Sets in {Elapsed}",
                GetType().Name, stepWatch.Elapsed);

            stepWatch.Restart();
            await ProcessLocationsAsync(
                dc,
                currentUser,
                visibleContractIds,
                loadedContractIds,
                unauthorizedLocationContractIds,
                ct);

            logger.LogInformation("{TypeName} - Processed Locations in {Elapsed}",
                GetType().Name, stepWatch.Elapsed);

            stepWatch.Restart();
            await ProcessActivitiesAsync(
                dc,
                currentUser,
                visibleContractIds,
                loadedContractIds,
                unauthorizedActivityContractIds,
                ct);

            logger.LogInformation("{TypeName} - Processed Activities in {Elapsed}",
                GetType().Name, stepWatch.Elapsed);

            stepWatch.Restart();
            await ProcessAssetsAsync(
                dc,
                currentUser,
                visibleContractIds,
                loadedContractIds,
                unauthorizedAssetContractIds,
                ct);

            logger.LogInformation("{TypeName} - Processed Assets in {Elapsed}",
                GetType().Name, stepWatch.Elapsed);

            stepWatch.Restart();
            await ProcessDevicesAsync(
                dc,
                currentUser,
                visibleContractIds,
                loadedContractIds,
                unauthorizedDeviceContractIds,
                ct);

            logger.LogInformation("{TypeName} - Processed Devices in {Elapsed}",
                GetType().Name, stepWatch.Elapsed);

            stepWatch.Restart();
            await ProcessWorkTicketsAsync(
                dc,
                currentUser,
                visibleContractIds,
                loadedContractIds,
                unauthorizedWorkTicketContractIds,
                ct);

            logger.LogInformation("{TypeName} - Processed Work Tickets in {Elapsed}",
                GetType().Name, stepWatch.Elapsed);

            stepWatch.Restart();
            await ProcessCasesAsync(
                dc,
                currentUser,
                visibleContractIds,
                loadedContractIds,
                unauthorizedCaseContractIds,
                ct);

            logger.LogInformation("{TypeName} - Processed Cases in {Elapsed}",
                GetType().Name, stepWatch.Elapsed);
        }
        catch (Exception ex)
        {
            primaryFailure = ExceptionDispatchInfo.Capture(ex);
        }
        finally
        {
            try
            {
                // The reset failure is recorded rather than thrown, so restoration is still
                // attempted after it.
                await Actions.Utility.DatabaseUtils.ResetSqliteSettingsFromBulkOperationSettings(dc, CancellationToken.None);
            }
            catch (Exception ex)
            {
                resetFailure = ExceptionDispatchInfo.Capture(ex);
            }

            try
            {
                // Restoration is attempted whatever happened before it, including after a
                // processing failure or a reset failure.
                await dc.RestoreForeignKeysWithVerificationAsync(CancellationToken.None);
            }
            catch (Exception ex)
            {
                restorationFailure = ExceptionDispatchInfo.Capture(ex);
                // Earlier failures are logged here because, once restoration fails, only the
                // restoration failure (or the aggregate with the close failure) is thrown, and the
                // processing and reset exceptions would otherwise be lost.
                if (primaryFailure is not null)
                {
                    logger.LogError(
                        primaryFailure.SourceException,
                        "{TypeName}: Processing failed before foreign key restoration failed.",
                        nameof(PostContractLoaderSynchronizationProcessor));
                }

                if (resetFailure is not null)
                {
                    logger.LogError(
                        resetFailure.SourceException,
                        "{TypeName}: Reset failed before foreign key restoration failed.",
                        nameof(PostContractLoaderSynchronizationProcessor));
                }

                logger.LogError(
                    ex,
                    "{TypeName}: Foreign key enforcement could not be verified; closing the connection.",
                    nameof(PostContractLoaderSynchronizationProcessor));
                // The connection is closed because foreign key enforcement on it could not be
                // confirmed. A failed close is recorded and later thrown together with the
                // restoration failure.
                try
                {
                    await dc.Database.GetDbConnection().CloseAsync();
                }
                catch (Exception closeException)
                {
                    closeFailure = ExceptionDispatchInfo.Capture(closeException);
                    logger.LogError(
                        closeException,
                        "{TypeName}: Failed to close the unsafe SQLite connection.",
                        nameof(PostContractLoaderSynchronizationProcessor));
                }
            }
        }

        // Priority order: restoration failure first, then the processing failure, then the reset
        // failure. Example: processing throws, the reset succeeds and restoration throws, while
        // the close succeeds; the restoration exception is rethrown and the processing one
        // survives only in the log.
        if (restorationFailure is not null)
        {
            if (closeFailure is not null)
            {
                throw new AggregateException(
                    "Foreign key restoration failed and the unsafe SQLite connection could not be closed.",
                    restorationFailure.SourceException,
                    closeFailure.SourceException);
            }

            restorationFailure.Throw();
        }

        // Reaching this point means restoration succeeded, so a reset failure is only logged and
        // the processing failure is rethrown with its original stack.
        if (primaryFailure is not null)
        {
            if (resetFailure is not null)
            {
                logger.LogError(
                    resetFailure.SourceException,
                    "{TypeName}: Reset failed; foreign keys are verified ON. Preserving processing failure.",
                    nameof(PostContractLoaderSynchronizationProcessor));
            }

            primaryFailure.Throw();
        }

        // Reached only when processing and restoration succeeded; a lone reset failure is rethrown
        // here, which also skips the violation pass below.
        resetFailure?.Throw();

        try
        {
            // The violation pass runs only after every earlier step succeeded and the foreign keys
            // were restored.
            await new Actions.RemoveForeignKeyViolationsAction().Execute(dc, ct);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex) when (ex is not OutOfMemoryException and not StackOverflowException)
        {
            logger.LogError(ex,
                "{TypeName}: Failed to remove foreign key violations after synchronization",
                nameof(PostContractLoaderSynchronizationProcessor));
            throw new InvalidOperationException(
                $"{nameof(PostContractLoaderSynchronizationProcessor)}: Database may contain foreign key violations after synchronization cleanup.",
                ex);
        }

        totalWatch.Stop();

        logger.LogInformation(
            "{TypeName} post synchronization processing completed. Elapsed: {Elapsed}",
            GetType().Name,
            totalWatch.Elapsed);
    }

    /// <summary>
    /// Clears whole tables with no contract filter. It removes every JobNumber row when
    /// CanReadJobNumber fails for the user with a null second argument, and every LaborCategory row
    /// when CanReadLaborCategories fails.
    /// </summary>
    async Task ProcessJobNumbersAndLaborCategoriesAsync(Data.DataContext dc, Data.Entities.User currentUser, CancellationToken ct)
    {
        if (!Data.Extensions.Permissions.UserPermissionJobNumberExtensions.CanReadJobNumber(currentUser, null))
        {
            var deletedCount = await dc.Set<Data.Entities.JobNumber>().ExecuteDeleteWithBackoffAsync(ct);
            logger.LogInformation("Job Numbers deleted: {Count}", deletedCount);
        }

        if (!Data.Extensions.Permissions.UserPermissionLaborCategoryExtensions.CanReadLaborCategories(currentUser))
        {
            var deletedCount = await dc.Set<Data.Entities.LaborCategory>().ExecuteDeleteWithBackoffAsync(ct);
            logger.LogInformation("Labor Categories deleted: {Count}", deletedCount);
        }
    }

    /// <summary>
    /// Posts DisplayHomeScreenEvent(false) only when three things hold: a DrawingViewModel is shown
    /// in the center frame, no drawing passes NonRefOnly any more, and the user cannot read
    /// drawings over the visible contracts (a null set counts as unreadable). Callers invoke it
    /// after their deletes, so the query sees what is left.
    /// </summary>
    async Task DoCloseDrawingViewModelIfNeededAsync(Data.DataContext dc, Data.Entities.User currentUser, ISet<long>? visibleContractIds, CancellationToken ct)
    {
        // The in-memory view lookup runs first, so the database query is skipped when no drawing
        // screen is open.
        if (!IsDisplayingListViewModel<ViewModels.DrawingViewModel>())
        {
            return;
        }

        var hasDrawings = await dc.Set<Data.Entities.Drawing>().AsNoTracking().NonRefOnly().AnyAsync(ct);
        if (hasDrawings ||
            (visibleContractIds is not null && Data.Extensions.Permissions.UserPermissionDrawingExtensions.CanReadDrawing(currentUser, visibleContractIds)))
        {
            return;
        }

        await eventBus.Post(new Models.DisplayHomeScreenEvent(false));
    }

    /// <summary>
    /// Collects SyncIds of drawings that pass NonRefOnly and have both a SyncId and a DrawingSetId
    /// in drawingSetIds (any set when that argument is null), and passes them to the drawing
    /// manager. It reads the IDs from the drawing rows, so it must run before those rows are
    /// deleted.
    /// </summary>
    async Task DeleteDrawingFilesAsync(Data.DataContext dc, HashSet<long>? drawingSetIds, CancellationToken ct)
    {
        var orphanedDrawingSyncIdsAsyncEnumerable = dc.Set<Data.Entities.Drawing>()
            .NonRefOnly()
            .Where(drawing => drawing.SyncId.HasValue &&
                              drawing.DrawingSetId.HasValue &&
                              (drawingSetIds == null || drawingSetIds.Contains(drawing.DrawingSetId.Value)))
            .Select(drawing => drawing.SyncId!.Value)
            .AsAsyncEnumerable()
            .WithCancellation(ct);

        var drawingSyncIdsToDelete = new List<long>(500);
        var hasOrphanedDrawings = false;

        // Streaming with await foreach holds at most one batch of IDs in memory. Example: 1,203
        // matching drawings give two batches of 500 inside the loop and a final batch of 203 after
        // it.
        await foreach (var syncId in orphanedDrawingSyncIdsAsyncEnumerable)
        {
            hasOrphanedDrawings = true;
            drawingSyncIdsToDelete.Add(syncId);

            if (drawingSyncIdsToDelete.Count < 500)
            {
                continue;
            }

            RemoveDrawingBatch(drawingSyncIdsToDelete);
            drawingSyncIdsToDelete.Clear();
        }

        if (!hasOrphanedDrawings)
        {
            return;
        }

        if (drawingSyncIdsToDelete.Count > 0)
        {
            RemoveDrawingBatch(drawingSyncIdsToDelete);
        }

        // A failed batch is logged and swallowed, so the remaining batches are still sent and the
        // caller goes on to delete the drawing rows.
        void RemoveDrawingBatch(List<long> drawingSyncIds)
        {
            try
            {
                drawingManager.Remove(drawingSyncIds);
                // The IsEnabled check avoids building the joined ID string when Information
                // logging is off.
                if (logger.IsEnabled(global::Microsoft.Extensions.Logging.LogLevel.Information))
                {
                    logger.LogInformation("Removed drawing batch ({Count}): {DrawingSyncIds}", drawingSyncIds.Count, string.Join(", ", drawingSyncIds));
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error removing drawings: {Message}", ex.Message);
            }
        }
    }

    /// <summary>
    /// Follows the same rules as ProcessLocationsAsync for drawing sets and their drawings: the
    /// stored files of the drawings go first, then the drawings, then the sets.
    /// </summary>
    async Task ProcessDrawingsAndDrawingSetsAsync(Data.DataContext dc, Data.Entities.User currentUser, ISet<long>? visibleContractIds, HashSet<long> loadedContractIds, HashSet<long> unauthorizedContractIds, CancellationToken ct)
    {
        // On the full-removal path the file pass gets a null filter, so it covers drawings in any
        // set. The screen check then runs against the emptied tables.
        if (visibleContractIds is null || !Data.Extensions.Permissions.UserPermissionDrawingExtensions.CanReadDrawing(currentUser, visibleContractIds))
        {
            await DeleteDrawingFilesAsync(dc, null, ct);
            var deletedDrawingCount = await dc.Set<Data.Entities.Drawing>().ExecuteDeleteWithBackoffAsync(ct);
            var deletedDrawingSetCount = await dc.Set<Data.Entities.DrawingSet>().ExecuteDeleteWithBackoffAsync(ct);
            logger.LogInformation("Drawings deleted: {Count}, Drawing Sets deleted: {SetCount}", deletedDrawingCount, deletedDrawingSetCount);
            await DoCloseDrawingViewModelIfNeededAsync(dc, currentUser, visibleContractIds, ct);
            return;
        }

        // Reached only when drawing permission passed; with no visible contracts, nothing is
        // deleted.
        if (!visibleContractIds.Any())
        {
            return;
        }

        // Example: loaded {1,2,3} and unauthorized {2} give {1,3}.
        var authorizedLoadedContractIds = loadedContractIds
            .Where(id => !unauthorizedContractIds.Contains(id))
            .ToHashSet();

        // Without this return, an empty authorized set would make every drawing set fail the keep
        // test below, and all of them would be deleted.
        if (authorizedLoadedContractIds.Count == 0)
        {
            return;
        }

        // Left as an IQueryable, so EF Core composes it into the next query as a subquery instead
        // of loading the IDs into memory.
        var authorizedDrawingSetIds = dc.Set<Data.Entities.DrawingSetContract>()
            .Where(link => authorizedLoadedContractIds.Contains(link.ContractId))
            .Select(link => link.DrawingSetId);

        // A set survives when at least one DrawingSetContract link points at an authorized loaded
        // contract; a set with no links at all is deleted.
        var drawingSetIdsToDelete = await dc.Set<Data.Entities.DrawingSet>()
            .Where(drawingSet => !authorizedDrawingSetIds.Contains(drawingSet.Id))
            .Select(drawingSet => drawingSet.Id)
            .ToHashSetAsync(ct);

        if (drawingSetIdsToDelete.Count > 0)
        {
            await DeleteDrawingFilesAsync(dc, drawingSetIdsToDelete, ct);
            // Only drawings inside the deleted sets are removed here; drawings with no
            // DrawingSetId are left alone on this path.
            var removedDrawingCount = await dc.Set<Data.Entities.Drawing>()
                .Where(drawing => drawing.DrawingSetId.HasValue && drawingSetIdsToDelete.Contains(drawing.DrawingSetId.Value))
                .ExecuteDeleteWithBackoffAsync(ct);
            var removedDrawingSetCount = await dc.Set<Data.Entities.DrawingSet>()
                .Where(drawingSet => drawingSetIdsToDelete.Contains(drawingSet.Id))
                .ExecuteDeleteWithBackoffAsync(ct);
            logger.LogInformation("Drawings deleted: {Count}, Drawing Sets deleted: {SetCount}", removedDrawingCount, removedDrawingSetCount);
        }

        await DoCloseDrawingViewModelIfNeededAsync(dc, currentUser, visibleContractIds, ct);
    }

    /// <summary>
    /// Removes every location, after clearing references to it, when location read permission over
    /// the visible contracts fails. Otherwise it removes each location with no ContractLocation
    /// link to an authorized loaded contract, including locations that have no links at all. No
    /// screen is closed for locations.
    /// </summary>
    async Task ProcessLocationsAsync(Data.DataContext dc, Data.Entities.User currentUser, ISet<long>? visibleContractIds, HashSet<long> loadedContractIds, HashSet<long> unauthorizedContractIds, CancellationToken ct)
    {
        if (visibleContractIds is null || !Data.Extensions.Permissions.UserPermissionLocationExtensions.CanReadLocation(currentUser, visibleContractIds))
        {
            var deletedCount = await DeleteLocationsAndClearDeviceLinksAsync(
                dc,
                dc.Set<Data.Entities.Location>(),
                ct);
            logger.LogInformation("Locations deleted: {Count}", deletedCount);
            return;
        }

        if (!visibleContractIds.Any())
        {
            return;
        }

        var authorizedLoadedContractIds = loadedContractIds
            .Where(id => !unauthorizedContractIds.Contains(id))
            .ToHashSet();

        if (authorizedLoadedContractIds.Count == 0)
        {
            return;
        }

        // A subquery of the location IDs to keep; the delete helper composes the resulting query
        // both into its reference updates and into the final delete.
        var locationIdsToKeep = dc.Set<Data.Entities.ContractLocation>()
            .Where(link => authorizedLoadedContractIds.Contains(link.ContractId))
            .Select(link => link.LocationId);

        var locationsToDelete = dc.Set<Data.Entities.Location>()
            .Where(location => !locationIdsToKeep.Contains(location.Id));

        var removedCount = await DeleteLocationsAndClearDeviceLinksAsync(
            dc,
            locationsToDelete,
            ct);
        logger.LogInformation("Locations deleted: {Count}", removedCount);
    }

    /// <summary>
    /// Follows the same rules as ProcessLocationsAsync; activities without a contract are kept.
    /// </summary>
    async Task ProcessActivitiesAsync(Data.DataContext dc, Data.Entities.User currentUser, ISet<long>? visibleContractIds, HashSet<long> loadedContractIds, HashSet<long> unauthorizedContractIds, CancellationToken ct)
    {
        // Activities are filtered by their own ContractId rather than through a link table, and no
        // screen is closed for them.
        if (visibleContractIds is null || !Data.Extensions.Permissions.UserPermissionActivityExtensions.CanReadActivity(currentUser, visibleContractIds))
        {
            var deletedCount = await dc.Set<Data.Entities.Activity>().ExecuteDeleteWithBackoffAsync(ct);
            logger.LogInformation("Activities deleted: {Count}", deletedCount);
            return;
        }

        if (!visibleContractIds.Any())
        {
            return;
        }

        var authorizedLoadedContractIds = loadedContractIds
            .Where(id => !unauthorizedContractIds.Contains(id))
            .ToHashSet();

        if (authorizedLoadedContractIds.Count == 0)
        {
            return;
        }

        // Example: with authorized {1,3}, activities with ContractId 2 are deleted, while those
        // with 1 or 3 stay.
        var removedCount = await dc.Set<Data.Entities.Activity>()
            .Where(activity => activity.ContractId.HasValue && !authorizedLoadedContractIds.Contains(activity.ContractId.Value))
            .ExecuteDeleteWithBackoffAsync(ct);
        logger.LogInformation("Activities deleted: {Count}", removedCount);
    }

    /// <summary>
    /// Follows the same rules as ProcessDevicesAsync; an asset is removed only when it has contract
    /// links and none of them is an authorized loaded contract, so assets without a contract stay.
    /// </summary>
    async Task ProcessAssetsAsync(Data.DataContext dc, Data.Entities.User currentUser, ISet<long>? visibleContractIds, HashSet<long> loadedContractIds, HashSet<long> unauthorizedContractIds, CancellationToken ct)
    {
        // On this path every asset goes through the helper that detaches references before
        // deleting, and the asset list screen check runs afterwards.
        if (visibleContractIds is null || !Data.Extensions.Permissions.UserPermissionAssetExtensions.CanReadAsset(currentUser, visibleContractIds))
        {
            var deletedCount = await DeleteAssetsAndClearReferencesAsync(
                dc,
                dc.Set<Data.Entities.Asset>(),
                ct);
            logger.LogInformation("Assets deleted: {Count}", deletedCount);
            await DoCloseAssetListViewModelIfNeededAsync(dc, currentUser, visibleContractIds, ct);
            return;
        }

        if (!visibleContractIds.Any())
        {
            return;
        }

        var authorizedLoadedContractIds = loadedContractIds
            .Where(id => !unauthorizedContractIds.Contains(id))
            .ToHashSet();

        if (authorizedLoadedContractIds.Count == 0)
        {
            return;
        }

        // Example: with authorized {1,3}, an asset linked only to 2 is deleted, while an asset
        // linked to 2 and 3 stays.
        var assetsToDelete = dc.Set<Data.Entities.Asset>()
            .Where(asset => asset.Contracts!.Any() &&
                            !asset.Contracts!.Any(link => authorizedLoadedContractIds.Contains(link.ContractId)));

        var removedCount = await DeleteAssetsAndClearReferencesAsync(
            dc,
            assetsToDelete,
            ct);
        logger.LogInformation("Assets deleted: {Count}", removedCount);

        await DoCloseAssetListViewModelIfNeededAsync(dc, currentUser, visibleContractIds, ct);
    }

    /// <summary>
    /// Follows the same rules as ProcessDevicesAsync, with work ticket permission checked per
    /// visible contract.
    /// </summary>
    async Task ProcessWorkTicketsAsync(Data.DataContext dc, Data.Entities.User currentUser, ISet<long>? visibleContractIds, HashSet<long> loadedContractIds, HashSet<long> unauthorizedContractIds, CancellationToken ct)
    {
        // Unlike the other kinds, the empty check comes first, so an empty visible set returns
        // without deleting. Only a null set, or a set where no single contract grants work ticket
        // read permission, leads to deleting every WT row.
        if (visibleContractIds is not null && !visibleContractIds.Any())
        {
            return;
        }

        if (visibleContractIds is null ||
            !visibleContractIds.Any(visibleContractId => Data.Extensions.Permissions.UserPermissionWorkTicketExtensions.CanReadWorkTicket(currentUser, visibleContractId)))
        {
            var deletedCount = await dc.Set<Data.Entities.WT>().ExecuteDeleteWithBackoffAsync(ct);
            logger.LogInformation("Work Tickets deleted: {Count}", deletedCount);
            await DoCloseWorkTicketListViewModelIfNeededAsync(dc, currentUser, visibleContractIds, ct);
            return;
        }

        var authorizedLoadedContractIds = loadedContractIds
            .Where(id => !unauthorizedContractIds.Contains(id))
            .ToHashSet();

        if (authorizedLoadedContractIds.Count == 0)
        {
            return;
        }

        // WT rows whose ContractId falls outside the authorized set are deleted; rows without a
        // ContractId stay.
        var removedCount = await dc.Set<Data.Entities.WT>()
            .Where(wt => wt.ContractId.HasValue && !authorizedLoadedContractIds.Contains(wt.ContractId.Value))
            .ExecuteDeleteWithBackoffAsync(ct);
        logger.LogInformation("Work Tickets deleted: {Count}", removedCount);

        await DoCloseWorkTicketListViewModelIfNeededAsync(dc, currentUser, visibleContractIds, ct);
    }

    /// <summary>
    /// Follows the same rules as ProcessDevicesAsync for cases.
    /// </summary>
    async Task ProcessCasesAsync(Data.DataContext dc, Data.Entities.User currentUser, ISet<long>? visibleContractIds, HashSet<long> loadedContractIds, HashSet<long> unauthorizedContractIds, CancellationToken ct)
    {
        // Every SR row is deleted when case read permission over the visible contracts fails, or
        // when there is no visible set.
        if (visibleContractIds is null || !Data.Extensions.Permissions.UserPermissionCaseExtensions.CanReadCase(currentUser, visibleContractIds))
        {
            var deletedCount = await dc.Set<Data.Entities.SR>().ExecuteDeleteWithBackoffAsync(ct);
            logger.LogInformation("Cases deleted: {Count}", deletedCount);
            await DoCloseCaseListViewModelIfNeededAsync(dc, currentUser, visibleContractIds, ct);
            return;
        }

        if (!visibleContractIds.Any())
        {
            return;
        }

        var authorizedLoadedContractIds = loadedContractIds
            .Where(id => !unauthorizedContractIds.Contains(id))
            .ToHashSet();

        if (authorizedLoadedContractIds.Count == 0)
        {
            return;
        }

        // SR rows stay when their ContractId is null or in the authorized set.
        var removedCount = await dc.Set<Data.Entities.SR>()
            .Where(sr => sr.ContractId.HasValue && !authorizedLoadedContractIds.Contains(sr.ContractId.Value))
            .ExecuteDeleteWithBackoffAsync(ct);
        logger.LogInformation("Cases deleted: {Count}", removedCount);

        await DoCloseCaseListViewModelIfNeededAsync(dc, currentUser, visibleContractIds, ct);
    }

    /// <summary>
    /// Same test as the drawing screen check, applied to AssetListViewModel and asset rows.
    /// </summary>
    async Task DoCloseAssetListViewModelIfNeededAsync(Data.DataContext dc, Data.Entities.User currentUser, ISet<long>? visibleContractIds, CancellationToken ct)
    {
        if (!IsDisplayingListViewModel<ViewModels.AssetListViewModel>())
        {
            return;
        }

        var hasAssets = await dc.Set<Data.Entities.Asset>().AsNoTracking().NonRefOnly().AnyAsync(ct);
        if (hasAssets ||
            (visibleContractIds is not null && Data.Extensions.Permissions.UserPermissionAssetExtensions.CanReadAsset(currentUser, visibleContractIds)))
        {
            return;
        }

        await eventBus.Post(new Models.DisplayHomeScreenEvent(false));
    }

    /// <summary>
    /// Same shape as the other screen checks, except that work ticket permission counts when any
    /// single visible contract allows it.
    /// </summary>
    async Task DoCloseWorkTicketListViewModelIfNeededAsync(Data.DataContext dc, Data.Entities.User currentUser, ISet<long>? visibleContractIds, CancellationToken ct)
    {
        if (!IsDisplayingListViewModel<ViewModels.WorkTicketListViewModel>())
        {
            return;
        }

        var hasWorkTickets = await dc.Set<Data.Entities.WT>().AsNoTracking().NonRefOnly().AnyAsync(ct);
        if (hasWorkTickets ||
            (visibleContractIds is not null &&
             visibleContractIds.Any(visibleContractId => Data.Extensions.Permissions.UserPermissionWorkTicketExtensions.CanReadWorkTicket(currentUser, visibleContractId))))
        {
            return;
        }

        await eventBus.Post(new Models.DisplayHomeScreenEvent(false));
    }

    /// <summary>
    /// Uses IsDisplayingCaseListViewModel, so any of the case-family list screens triggers the
    /// check against SR rows.
    /// </summary>
    async Task DoCloseCaseListViewModelIfNeededAsync(Data.DataContext dc, Data.Entities.User currentUser, ISet<long>? visibleContractIds, CancellationToken ct)
    {
        if (!IsDisplayingCaseListViewModel())
        {
            return;
        }

        var hasCases = await dc.Set<Data.Entities.SR>().AsNoTracking().NonRefOnly().AnyAsync(ct);
        if (hasCases ||
            (visibleContractIds is not null && Data.Extensions.Permissions.UserPermissionCaseExtensions.CanReadCase(currentUser, visibleContractIds)))
        {
            return;
        }

        await eventBus.Post(new Models.DisplayHomeScreenEvent(false));
    }

    /// <summary>
    /// True when the center frame shows any of these five list view model types; each of them is
    /// closed by the same case check.
    /// </summary>
    bool IsDisplayingCaseListViewModel()
    {
        return IsDisplayingListViewModel<ViewModels.CaseListViewModel>() ||
            IsDisplayingListViewModel<ViewModels.IssuesListViewModel>() ||
            IsDisplayingListViewModel<ViewModels.LotoCaseListViewModel>() ||
            IsDisplayingListViewModel<ViewModels.PlansAndPermitsListViewModel>() ||
            IsDisplayingListViewModel<ViewModels.PreventiveMaintenanceListViewModel>();
    }

    /// <summary>
    /// Removes every device, after detaching references, when device read permission over the
    /// visible contracts fails. Otherwise it removes each device with no DeviceContract link to an
    /// authorized loaded contract, including devices that have no links.
    /// </summary>
    async Task ProcessDevicesAsync(Data.DataContext dc, Data.Entities.User currentUser, ISet<long>? visibleContractIds, HashSet<long> loadedContractIds, HashSet<long> unauthorizedContractIds, CancellationToken ct)
    {
        if (visibleContractIds is null || !Data.Extensions.Permissions.UserPermissionDeviceExtensions.CanReadDevice(currentUser, visibleContractIds))
        {
            var deletedCount = await DeleteDevicesAndClearReferencesAsync(
                dc,
                dc.Set<Data.Entities.Device>(),
                ct);
            logger.LogInformation("Devices deleted: {Count}", deletedCount);
            await DoCloseDeviceListViewModelIfNeededAsync(dc, currentUser, visibleContractIds, ct);
            return;
        }

        if (!visibleContractIds.Any())
        {
            return;
        }

        var authorizedLoadedContractIds = loadedContractIds
            .Where(id => !unauthorizedContractIds.Contains(id))
            .ToHashSet();

        if (authorizedLoadedContractIds.Count == 0)
        {
            return;
        }

        // This delete is timed separately and logged only above two seconds, together with the
        // authorized contract count.
        var stopwatch = System.Diagnostics.Stopwatch.StartNew();
        var authorizedDeviceIds = dc.Set<Data.Entities.DeviceContract>()
            .Where(deviceContract => authorizedLoadedContractIds.Contains(deviceContract.ContractId))
            .Select(deviceContract => deviceContract.DeviceId);

        var devicesToDeleteQuery = dc.Set<Data.Entities.Device>()
            .Where(device => !authorizedDeviceIds.Contains(device.Id));

        var removedCount = await DeleteDevicesAndClearReferencesAsync(
            dc,
            devicesToDeleteQuery,
            ct);

        stopwatch.Stop();
        if (stopwatch.Elapsed > TimeSpan.FromSeconds(2))
        {
            logger.LogInformation("Device cleanup query elapsed: {Elapsed} (AuthorizedContracts: {Count})", stopwatch.Elapsed, authorizedLoadedContractIds.Count);
        }

        logger.LogInformation("Devices deleted: {Count}", removedCount);

        await DoCloseDeviceListViewModelIfNeededAsync(dc, currentUser, visibleContractIds, ct);
    }

    /// <summary>
    /// Same test as the other screen checks, applied to DeviceListViewModel and device rows.
    /// </summary>
    async Task DoCloseDeviceListViewModelIfNeededAsync(Data.DataContext dc, Data.Entities.User currentUser, ISet<long>? visibleContractIds, CancellationToken ct)
    {
        if (!IsDisplayingListViewModel<ViewModels.DeviceListViewModel>())
        {
            return;
        }

        var hasDevices = await dc.Set<Data.Entities.Device>().AsNoTracking().NonRefOnly().AnyAsync(ct);
        if (hasDevices ||
            (visibleContractIds is not null && Data.Extensions.Permissions.UserPermissionDeviceExtensions.CanReadDevice(currentUser, visibleContractIds)))
        {
            return;
        }

        await eventBus.Post(new Models.DisplayHomeScreenEvent(false));
    }

    /// <summary>
    /// Asks the view presenter for view models tagged "CenterFrame"; OfType also matches subclasses
    /// of T.
    /// </summary>
    bool IsDisplayingListViewModel<T>()
    {
        return navigator.ViewPresenter.FindViewModelsByTag("CenterFrame").OfType<T>().Any();
    }

    /// <summary>
    /// Each attempt under the retry policy checks for an ambient transaction, opens its own,
    /// detaches references to the devices, deletes them and commits. Both statements evaluate the
    /// same device query, so detaching must come first while the rows still match. If commit is not
    /// reached, disposing the transaction rolls back.
    /// </summary>
    static async Task<int> DeleteDevicesAndClearReferencesAsync(
        Data.DataContext dc,
        IQueryable<Data.Entities.Device> devicesToDelete,
        CancellationToken ct)
    {
        var deviceIdsToDelete = devicesToDelete.Select(device => device.Id);

        return await SqliteRetryPolicy.DefaultPropagatingCorruption.ExecuteAsync(async () =>
        {
            // EF Core cannot begin a second transaction while one is active on the context, so
            // this check fails early with a specific message on each attempt.
            if (dc.Database.CurrentTransaction is not null)
            {
                throw new InvalidOperationException("Device cleanup requires no ambient transaction.");
            }

            await using var transaction = await dc.Database.BeginTransactionAsync(ct);
            await ContractCleanupReferences.DetachDeviceReferencesAsync(dc, deviceIdsToDelete, ct);
            var deletedCount = await devicesToDelete.ExecuteDeleteAsync(ct);
            await transaction.CommitAsync(ct);
            return deletedCount;
        }, ct);
    }

    /// <summary>
    /// Same retry, transaction and ordering rules as the device helper, with asset references
    /// detached before the assets are deleted.
    /// </summary>
    static async Task<int> DeleteAssetsAndClearReferencesAsync(
        Data.DataContext dc,
        IQueryable<Data.Entities.Asset> assetsToDelete,
        CancellationToken ct)
    {
        var assetIdsToDelete = assetsToDelete.Select(asset => asset.Id);

        return await SqliteRetryPolicy.DefaultPropagatingCorruption.ExecuteAsync(async () =>
        {
            if (dc.Database.CurrentTransaction is not null)
            {
                throw new InvalidOperationException("Asset cleanup requires no ambient transaction.");
            }

            await using var transaction = await dc.Database.BeginTransactionAsync(ct);
            await ContractCleanupReferences.DetachAssetReferencesAsync(dc, assetIdsToDelete, ct);
            var deletedCount = await assetsToDelete.ExecuteDeleteAsync(ct);
            await transaction.CommitAsync(ct);
            return deletedCount;
        }, ct);
    }

    /// <summary>
    /// Within one transaction, it sets LocationId to null on devices, assets, drawings, WT, SR and
    /// the three history tables, and ParentId to null on child locations, then deletes the
    /// locations. Each update re-evaluates the ID subquery, and none of them change Location.Id or
    /// ContractLocation, so every statement matches the same locations.
    /// </summary>
    static async Task<int> DeleteLocationsAndClearDeviceLinksAsync(
        Data.DataContext dc,
        IQueryable<Data.Entities.Location> locationsToDelete,
        CancellationToken ct)
    {
        var locationIdsToDelete = locationsToDelete.Select(location => location.Id);

        return await SqliteRetryPolicy.DefaultPropagatingCorruption.ExecuteAsync(async () =>
        {
            if (dc.Database.CurrentTransaction is not null)
            {
                throw new InvalidOperationException("Location cleanup requires no ambient transaction.");
            }

            await using var transaction = await dc.Database.BeginTransactionAsync(ct);

            await dc.Set<Data.Entities.Device>()
                .Where(device => device.LocationId != null && locationIdsToDelete.Contains(device.LocationId.Value))
                .ExecuteUpdateAsync(setters => setters.SetProperty(device => device.LocationId, (long?)null), ct);
            await dc.Set<Data.Entities.Asset>()
                .Where(asset => asset.LocationId != null && locationIdsToDelete.Contains(asset.LocationId.Value))
                .ExecuteUpdateAsync(setters => setters.SetProperty(asset => asset.LocationId, (long?)null), ct);
            // A kept child location becomes top-level instead of pointing at a removed parent.
            await dc.Set<Data.Entities.Location>()
                .Where(location => location.ParentId != null && locationIdsToDelete.Contains(location.ParentId.Value))
                .ExecuteUpdateAsync(setters => setters.SetProperty(location => location.ParentId, (long?)null), ct);
            await dc.Set<Data.Entities.Drawing>()
                .Where(it => it.LocationId != null && locationIdsToDelete.Contains(it.LocationId.Value))
                .ExecuteUpdateAsync(setters => setters.SetProperty(it => it.LocationId, (long?)null), ct);
            await dc.Set<Data.Entities.WT>()
                .Where(it => it.LocationId != null && locationIdsToDelete.Contains(it.LocationId.Value))
                .ExecuteUpdateAsync(setters => setters.SetProperty(it => it.LocationId, (long?)null), ct);
            await dc.Set<Data.Entities.SR>()
                .Where(it => it.LocationId != null && locationIdsToDelete.Contains(it.LocationId.Value))
                .ExecuteUpdateAsync(setters => setters.SetProperty(it => it.LocationId, (long?)null), ct);
            await dc.Set<Data.Entities.DeviceHistory>()
                .Where(it => it.LocationId != null && locationIdsToDelete.Contains(it.LocationId.Value))
                .ExecuteUpdateAsync(setters => setters.SetProperty(it => it.LocationId, (long?)null), ct);
            await dc.Set<Data.Entities.AssetHistory>()
                .Where(it => it.LocationId != null && locationIdsToDelete.Contains(it.LocationId.Value))
                .ExecuteUpdateAsync(setters => setters.SetProperty(it => it.LocationId, (long?)null), ct);
            await dc.Set<Data.Entities.SRHistory>()
                .Where(it => it.LocationId != null && locationIdsToDelete.Contains(it.LocationId.Value))
                .ExecuteUpdateAsync(setters => setters.SetProperty(it => it.LocationId, (long?)null), ct);

            var deletedCount = await locationsToDelete.ExecuteDeleteAsync(ct);
            await transaction.CommitAsync(ct);
            return deletedCount;
        }, ct);
    }

    /// <summary>
    /// Checks each visible contract against the seven read permissions and records the contracts
    /// that fail in the matching set. Example: visible {1,2}, and the user may read drawings on 1
    /// but not 2 and everything else on both; Drawing maps to {2} and every other key to an empty
    /// set.
    /// </summary>
    static Dictionary<PermissionType, HashSet<long>> GetUnreadableContractIds(Data.Entities.User? user, HashSet<long>? visibleContractIds)
    {
        // Seeding every enum value first guarantees each key exists, even on the early return for
        // a null or empty visible set.
        var result = Enum.GetValues<PermissionType>()
            .ToDictionary(permission => permission, _ => new HashSet<long>());

        if (visibleContractIds is null || visibleContractIds.Count == 0)
        {
            return result;
        }

        var unreadableDrawingIds = new HashSet<long>();
        var unreadableLocationIds = new HashSet<long>();
        var unreadableActivityIds = new HashSet<long>();
        var unreadableAssetIds = new HashSet<long>();
        var unreadableDeviceIds = new HashSet<long>();
        var unreadableCaseIds = new HashSet<long>();
        var unreadableWorkTicketIds = new HashSet<long>();

        foreach (var contractId in visibleContractIds)
        {
            if (!Data.Extensions.Permissions.UserPermissionDrawingExtensions.CanReadDrawing(user, contractId))
            {
                unreadableDrawingIds.Add(contractId);
            }

            if (!Data.Extensions.Permissions.UserPermissionLocationExtensions.CanReadLocation(user, contractId))
            {
                unreadableLocationIds.Add(contractId);
            }

            if (!Data.Extensions.Permissions.UserPermissionActivityExtensions.CanReadActivity(user, contractId))
            {
                unreadableActivityIds.Add(contractId);
            }

            if (!Data.Extensions.Permissions.UserPermissionAssetExtensions.CanReadAsset(user, contractId))
            {
                unreadableAssetIds.Add(contractId);
            }

            if (!Data.Extensions.Permissions.UserPermissionDeviceExtensions.CanReadDevice(user, contractId))
            {
                unreadableDeviceIds.Add(contractId);
            }

            if (!Data.Extensions.Permissions.UserPermissionCaseExtensions.CanReadCase(user, contractId))
            {
                unreadableCaseIds.Add(contractId);
            }

            if (!Data.Extensions.Permissions.UserPermissionWorkTicketExtensions.CanReadWorkTicket(user, contractId))
            {
                unreadableWorkTicketIds.Add(contractId);
            }
        }

        result[PermissionType.Drawing] = unreadableDrawingIds;
        result[PermissionType.Location] = unreadableLocationIds;
        result[PermissionType.Activity] = unreadableActivityIds;
        result[PermissionType.Asset] = unreadableAssetIds;
        result[PermissionType.Device] = unreadableDeviceIds;
        result[PermissionType.Case] = unreadableCaseIds;
        result[PermissionType.WorkTicket] = unreadableWorkTicketIds;

        return result;
    }
}
