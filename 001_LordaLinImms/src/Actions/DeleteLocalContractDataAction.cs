/*
 * Unloads the locally stored data for a set of contract ids from the SQLite database: assets, work
 * tickets, cases, devices with their drawing sets, and then the contract rows. When KeepContract
 * is set, it re-imports a snapshot of those contracts and of all enabled users afterwards. Execute
 * runs the steps in a fixed order: resolve the session user and the extra contract ids, switch
 * SQLite to bulk settings, delete, restore the settings, remove foreign key violations, then
 * update session state and files. The drawingSyncIds field is filled during drawing deletion and
 * posted in the final ContractDeletionEvent. Each id set is compared with
 * AppConstants.SqliteInChunkSize to choose between a LINQ Contains query and a temp-table raw SQL
 * query.
 */
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.ExceptionServices;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

using Microsoft.Extensions.Logging;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Actions.Utility;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Every collaborator is read from the configuration when the object is built, so a missing
/// required one throws during construction rather than partway through a deletion.
/// </summary>
public class DeleteLocalContractDataAction(DeleteLocalContractDataActionConfiguration configuration) : IDataAction {
  private readonly ILogger logger = Logging.GetLogger<DeleteLocalContractDataAction>();
  private readonly DeleteLocalContractDataActionConfiguration configuration = configuration;

  /// <summary>
  /// The set of contract ids being unloaded. BuildAllowedContractIds may return this same instance,
  /// so nothing downstream may add to it.
  /// </summary>
  private readonly HashSet<long> contractIds = configuration.ContractIds ?? throw new ArgumentNullException(nameof(contractIds));
  /// <summary>
  /// A null ContractIdsBeingLoaded becomes an empty set, so ContractResolver always receives a
  /// collection.
  /// </summary>
  private readonly HashSet<long> contractIdsBeingLoaded = configuration.ContractIdsBeingLoaded ?? [];
  private readonly IFileManager fileManager = configuration.FileManager ?? throw new ArgumentNullException(nameof(fileManager));
  private readonly IDrawingManager drawingManager = configuration.DrawingManager ?? throw new ArgumentNullException(nameof(drawingManager));
  private readonly IServerUpdateQueueService serverUpdateQueueService = configuration.ServerUpdateQueueService ?? throw new ArgumentNullException(nameof(configuration.ServerUpdateQueueService));
  private readonly IHasUserSession hasUserSession = configuration.HasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
  private readonly IEventBus eventBus = configuration.EventBus ?? throw new ArgumentNullException(nameof(eventBus));
  /// <summary>
  /// Collects the sync ids of drawings removed from the drawing manager across all
  /// ProcessDrawingDeletion calls, so that HandlePostDeletionCleanup can report them in
  /// ContractDeletionEvent.
  /// </summary>
  private readonly HashSet<long> drawingSyncIds = [];

  /// <summary>
  /// Used to chunk contract ids for deletion and drawing set ids for deletion. The device constant
  /// below both sizes the keyset pages and sets how many devices share one transaction.
  /// </summary>
  private const int OptimizedDeletionBatchSize = 500;
  private const int DeviceDeletionBatchSize = 5000;
  private const string TypeName = nameof(DeleteLocalContractDataAction);

  /// <summary>
  /// The user lookup, the extra contract ids, the contract names and the selected-system decision
  /// are all captured before any row is deleted, because each depends on links that the deletion
  /// removes.
  /// </summary>
  public async Task Execute(DataContext dc, CancellationToken ct = default) {
    ArgumentNullException.ThrowIfNull(dc);

    var totalStartTimestamp = Stopwatch.GetTimestamp();
    // The session user must exist locally with permissions. If no matching user is found, the
    // method returns without deleting or logging anything.
    var loggedInUser = await dc.Set<User>()
                               .GetUserPermissions()
                               .Where(it => it.SyncId.HasValue && it.SyncId.Value == hasUserSession.UserSession.UserId)
                               .FirstOrDefaultAsync(ct);

    if (loggedInUser == null) { return; }

    var contractStoreModels = ResolveContractStoreModels();
    // An empty store model list means no contract is recorded as loaded, so nothing is unloaded
    // unless ByPassContractStoreModels forces the deletion to run anyway.
    if (!configuration.ByPassContractStoreModels && contractStoreModels.Count == 0) {
      logger.LogInformation("{TypeName} completed. No contracts synchronized in load storage", TypeName);
      logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalStartTimestamp));
      return;
    }

    var keepContractText = configuration.KeepContract ? AppResources.YesInternal : AppResources.NoInternal;
    logger.LogInformation("Executing {TypeName}, Keep Contract: {KeepContract} ...", TypeName, keepContractText);

    // Names and sync ids are read before the Contract rows are deleted. Post-deletion cleanup
    // later filters the store models by these sync ids.
    var contractDataRecords = await GetContractDataRecordsAsync(dc, ct);
    // The ids returned here are merged with contractIds into the "allowed" set. A device, asset,
    // work ticket or case linked only to contracts in that union is deleted together with the
    // target contracts.
    var noAccessOrNotLoadedContractIds = await ContractResolver.ResolveNoAccessOrNotLoadedContractIdsAsync(
      dc,
      loggedInUser,
      hasUserSession,
      contractIds,
      contractIdsBeingLoaded,
      ct);
    // This must be decided now, while the selected device still has its DeviceContract links.
    // After the devices are deleted, the query could no longer match.
    var shouldClearSelectedSystem = await ShouldClearSelectedSystemAsync(dc, noAccessOrNotLoadedContractIds, ct);

    var contractData = string.Join(", ", contractDataRecords.Select(record => $"Name: {record.Name}: Sync Id: {record.SyncId}"));
    logger.LogInformation("{TypeName}: Deleting: {ContractData} contracts", TypeName, contractData);
    configuration.Progress?.Report("Deleting " + contractData + " contracts");

    // Holds the first failure from the deletion phase so the SQLite settings can be reset before
    // it is rethrown. ExceptionDispatchInfo keeps the original stack trace.
    ExceptionDispatchInfo primaryFailure = null;
    try {
      // Optimize SQLite settings for bulk operations
      await DatabaseUtils.OptimizeSqliteForBulkOperations(dc, ct);

      // The snapshot has to exist before DeleteContractsOptimized removes the rows it maps from.
      // When KeepContract is off, it is two empty lists.
      var (contractDtos, userMdtos) = await PrepareContractDataIfNeeded(dc, ct);

      // Use optimized deletion strategy
      await DoOptimizedDeleteDrawingAssetAndDeviceDataAsync(dc, noAccessOrNotLoadedContractIds, ct);
      // Contracts are removed only after the devices, assets and cases that reference them.
      await DeleteContractsOptimized(dc, ct);

      // A KeepContract run whose contract query found nothing skips the import entirely.
      if (configuration.KeepContract && contractDtos.Count > 0) {
        await RestoreContractData(dc, contractDtos, userMdtos, TypeName, ct);
      }
    }
    catch (OperationCanceledException exception) {
      // Cancellation is recorded without CrashHelper tracking or error logging, and is rethrown
      // after the reset below.
      primaryFailure = ExceptionDispatchInfo.Capture(exception);
    }
    catch (Exception exception) {
      CrashHelper.TrackError(exception);
      logger.LogError(
        exception,
        "{TypeName}: Contract unload failed before foreign key cleanup. Keep Contract: {KeepContract}. Contract Data: {ContractData}. Elapsed: {Elapsed}",
        TypeName,
        keepContractText,
        contractData,
        StopwatchUtils.GetElapsedTime(totalStartTimestamp));
      // Any other failure is tracked and logged here, then deferred the same way, so the reset
      // below always gets a chance to run.
      primaryFailure = ExceptionDispatchInfo.Capture(exception);
    }

    try {
      // CancellationToken.None makes the reset run even when the deletion stopped because the
      // caller's token was cancelled.
      await DatabaseUtils.ResetSqliteSettingsFromBulkOperationSettings(dc, CancellationToken.None);
    }
    catch (Exception) when (primaryFailure is null) {
      throw;
    }
    catch (Exception resetException) {
      bool foreignKeysEnabled;
      try {
        foreignKeysEnabled = await AreForeignKeysEnabledAsync(dc, CancellationToken.None);
      }
      catch (Exception verificationException) {
        logger.LogError(
          verificationException,
          "{TypeName}: Failed to verify SQLite foreign key state after bulk-operation reset failure. Closing connection and throwing verification failure.",
          TypeName);
        // The foreign key state cannot be confirmed, so the connection is closed and the
        // verification exception, not the reset or original one, is rethrown.
        await CloseDatabaseConnectionAsync(dc);
        throw;
      }

      if (!foreignKeysEnabled) {
        logger.LogError(
          resetException,
          "{TypeName}: Failed to reset SQLite bulk-operation settings before foreign keys were restored. Closing connection and throwing reset failure.",
          TypeName);
        await CloseDatabaseConnectionAsync(dc);
        throw;
      }

      // Foreign keys are on again, so the reset failure is only logged and the deferred failure is
      // rethrown below.
      logger.LogError(resetException, "{TypeName}: Failed to reset SQLite bulk-operation settings after foreign keys were restored. Rethrowing original failure.", TypeName);
    }

    if (primaryFailure is not null) {
      if (logger.IsEnabled(LogLevel.Information)) {
        logger.LogInformation(
          "{TypeName}: Propagating unload failure after SQLite reset. Keep Contract: {KeepContract}. Contract Data: {ContractData}. Elapsed: {Elapsed}",
          TypeName,
          keepContractText,
          contractData,
          StopwatchUtils.GetElapsedTime(totalStartTimestamp));
      }

      // Rethrows the deferred deletion failure with its original stack. Foreign key cleanup and
      // post-deletion cleanup do not run after a failed deletion.
      primaryFailure.Throw();
    }

    try {
      if (logger.IsEnabled(LogLevel.Information)) {
        logger.LogInformation(
          "{TypeName}: Starting foreign key cleanup after contract unload. Keep Contract: {KeepContract}. Contract Data: {ContractData}",
          TypeName,
          keepContractText,
          contractData);
      }

      // This runs only after the bulk settings have been reset and the deletion has succeeded.
      await new RemoveForeignKeyViolationsAction().Execute(dc, ct);

      if (logger.IsEnabled(LogLevel.Information)) {
        logger.LogInformation("{TypeName}: Finished foreign key cleanup after contract unload", TypeName);
      }
    }
    catch (OperationCanceledException) {
      // Cancellation passes through unwrapped so callers can still recognise it.
      throw;
    }
    catch (Exception exception) when (exception is not OutOfMemoryException and not StackOverflowException) {
      logger.LogError(exception, "{TypeName}: Failed to remove foreign key violations after contract unload", TypeName);
      throw new InvalidOperationException("DeleteLocalContractDataAction: Database may contain foreign key violations after contract unload.", exception);
    }

    if (logger.IsEnabled(LogLevel.Information)) {
      logger.LogInformation(
        "{TypeName}: Starting post-deletion cleanup after contract unload. Keep Contract: {KeepContract}. Contract Data: {ContractData}",
        TypeName,
        keepContractText,
        contractData);
    }

    // Session state, files and disk space are touched only after the database deletion and the
    // foreign key cleanup have both finished.
    await HandlePostDeletionCleanup(dc, contractDataRecords, shouldClearSelectedSystem, ct);

    if (logger.IsEnabled(LogLevel.Information)) {
      logger.LogInformation("{TypeName}: Finished post-deletion cleanup after contract unload", TypeName);
      logger.LogInformation("{TypeName} completed, deleting: {ContractData} contracts", TypeName, contractData);
      logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalStartTimestamp));
    }
  }

  private static async Task<bool> AreForeignKeysEnabledAsync(DataContext dc, CancellationToken ct) {
    await using var command = dc.Database.GetDbConnection().CreateCommand();
    command.CommandText = "PRAGMA foreign_keys;";
    if (command.Connection?.State != ConnectionState.Open) { await dc.Database.OpenConnectionAsync(ct); }

    var result = await command.ExecuteScalarAsync(ct);
    return Convert.ToInt64(result) == 1;
  }

  /// <summary>
  /// Closes through EF Core and then directly on the DbConnection, so the underlying SQLite
  /// connection ends up closed either way.
  /// </summary>
  private static async Task CloseDatabaseConnectionAsync(DataContext dc) {
    await dc.Database.CloseConnectionAsync();
    await dc.Database.GetDbConnection().CloseAsync();
  }

  /// <summary>
  /// A selected system id of 0 means no device is selected, so the result is false. Otherwise the
  /// result is true only if the selected device has at least one contract link and every link is to
  /// an allowed contract. For example, with contractIds {5} and extra ids {9}: links {5, 9} give
  /// true, links {5, 7} give false, and no links give false.
  /// </summary>
  private async Task<bool> ShouldClearSelectedSystemAsync(DataContext dc, HashSet<long> noAccessOrNotLoadedContractIds, CancellationToken ct) {
    var selectedSystemId = hasUserSession.GetSelectedSystemId();
    if (selectedSystemId == 0) { return false; }

    var allowedContractIds = BuildAllowedContractIds(noAccessOrNotLoadedContractIds);
    // Small id sets are sent as a LINQ Contains list. Larger ones go into a connection-level temp
    // table, which the await using scope drops when the method returns.
    if (allowedContractIds.Count <= AppConstants.SqliteInChunkSize) {
      return await dc.Set<Device>()
                     .Where(device => device.Id == selectedSystemId &&
                                      device.Contracts.Any() &&
                                      device.Contracts.All(deviceContract => contractIds.Contains(deviceContract.ContractId) ||
                                                                             noAccessOrNotLoadedContractIds.Contains(deviceContract.ContractId)))
                     .AnyAsync(ct);
    }

    await using var allowedScope = await dc.CreateTempTableScopeAsync("TempDelete_AllowedContractIds", allowedContractIds, ct);
    return await DeviceHasOnlyAllowedContractsAsync(dc, selectedSystemId, allowedScope, ct);
  }

  /// <summary>
  /// Contracts are mapped to Contract_DTO. Users are mapped to User_MDTO, with Permissions mapped
  /// separately; a user whose Permissions is null keeps a null array. Both lists are the input to
  /// RestoreContractData.
  /// </summary>
  private async Task<(List<Contract_DTO> contractDtos, List<User_MDTO> userMdtos)> PrepareContractDataIfNeeded(DataContext dc, CancellationToken ct) {
    if (!configuration.KeepContract) {
      return ([], []);
    }

    var mapper = new DataMapper();
    var contractDtos = new List<Contract_DTO>();
    var userMdtos = new List<User_MDTO>();
    var contracts = await GetContractsAsync(dc, ct);
    var users = await GetAllEnabledUsersAsync(dc, ct);

    contractDtos.AddRange(contracts.Select(originalContract => mapper.Map<Contract_DTO>(originalContract)));

    userMdtos.AddRange(users.Select(user => {
      var userMdto = mapper.Map<User_MDTO>(user);
      userMdto.Permissions = user.Permissions?.Map<Permission_MDTO>(mapper).ToArray();
      return userMdto;
    }));

    return (contractDtos, userMdtos);
  }

  /// <summary>
  /// Assets are deleted first, then work tickets, then cases. Device ids are computed after that,
  /// and drawing sets are deleted before the devices themselves.
  /// </summary>
  private async Task DoOptimizedDeleteDrawingAssetAndDeviceDataAsync(DataContext dc, HashSet<long> noAccessOrNotLoadedContractIds, CancellationToken ct) {
    var allowedContractIds = BuildAllowedContractIds(noAccessOrNotLoadedContractIds);
    long stepStartTimestamp;
    int assetsDeletedCount;
    int workTicketsDeletedCount;
    HashSet<long> caseIds;

    // Both branches use the same allowed set and count rows the same way; only the query form
    // differs with the size of the set.
    if (allowedContractIds.Count <= AppConstants.SqliteInChunkSize) {
      // An asset is deleted only when it has at least one contract link and all of its links are
      // to allowed contracts. An asset also linked to another contract stays.
      var assetsToDelete = dc.Set<Asset>()
        .Where(asset => asset.Contracts.Any() && asset.Contracts.All(link => allowedContractIds.Contains(link.ContractId)));
      assetsDeletedCount = await DeleteAssetsAndClearDeviceLinksAsync(dc, assetsToDelete, ct);

      // Work tickets with a null ContractId are never matched here.
      workTicketsDeletedCount = await dc.Set<WT>()
                                        .Where(wt => wt.ContractId.HasValue && (contractIds.Contains(wt.ContractId.Value) || noAccessOrNotLoadedContractIds.Contains(wt.ContractId.Value)))
                                        .ExecuteDeleteWithBackoffAsync(ct);
      // The timer starts after assets and work tickets, so the final "Finished deleting devices"
      // elapsed time covers cases, drawings and devices only.
      stepStartTimestamp = Stopwatch.GetTimestamp();
      // Only case ids are collected here. LocalCaseDataRemover deletes the cases further down, for
      // both branches.
      caseIds = await dc.Set<SR>()
                        .Where(sr => sr.ContractId.HasValue && (contractIds.Contains(sr.ContractId.Value) || noAccessOrNotLoadedContractIds.Contains(sr.ContractId.Value)))
                        .Select(sr => sr.Id)
                        .ToHashSetAsync(ct);
    }
    else {
      await using var allowedScope = await dc.CreateTempTableScopeAsync("TempDelete_AllowedContractIds", allowedContractIds, ct);

      assetsDeletedCount = await DeleteAssetsWithAllowedContractsAsync(dc, allowedScope, ct);
      // The generic DeleteViaJoinAsync matches WT.ContractId against the temp table ids.
      workTicketsDeletedCount = await allowedScope.DeleteViaJoinAsync<WT>(dc, "ContractId", ct);
      stepStartTimestamp = Stopwatch.GetTimestamp();
      // SR.Id is read for every SR whose ContractId is in the temp table.
      var caseIdList = await QueryIdsByTempTableAsync<SR>(dc, allowedScope, "Id", "ContractId", ct);
      caseIds = caseIdList.ToHashSet();
    }

    logger.LogInformation("Assets deleted: {AssetCount}", assetsDeletedCount);
    logger.LogInformation("WorkTickets deleted: {WorkTicketCount}", workTicketsDeletedCount);

    await LocalCaseDataRemover.Remove(dc, caseIds, ct);

    logger.LogInformation("Cases deleted: {CaseCount}", caseIds.Count);

    // Device ids are read after the case deletion, using the same allowed set as the assets.
    var deviceIdsToDelete = await GetDeviceIdsToDeleteInBatches(dc, noAccessOrNotLoadedContractIds, ct);

    logger.LogInformation("Devices going to be deleted: {DeviceCount}", deviceIdsToDelete.Count);
    // With no devices there are no drawing sets rooted at them, so the drawing and device steps
    // are skipped.
    if (deviceIdsToDelete.Count == 0) { return; }

    // Drawing sets are looked up by RootDeviceId, so they must be processed while the device rows
    // still exist.
    await ProcessDrawingDeletion(dc, deviceIdsToDelete, ct);
    await ProcessDeviceDeletionOptimized(dc, deviceIdsToDelete, ct);

    logger.LogInformation("Finished deleting devices and related data. Elapsed: {Elapsed}", StopwatchUtils.GetElapsedTime(stepStartTimestamp));
  }

  /// <summary>
  /// Keyset pagination on Id: each page takes Ids above the last one seen, in ascending order, up
  /// to DeviceDeletionBatchSize. For example, 7,200 matching devices give pages of 5,000 and 2,200,
  /// and the loop stops because 2,200 is under 5,000. Exactly 10,000 give two full pages plus one
  /// empty query.
  /// </summary>
  private async Task<List<long>> GetDeviceIdsToDeleteInBatches(DataContext dc, HashSet<long> noAccessOrNotLoadedContractIds, CancellationToken ct) {
    var allowedContractIds = BuildAllowedContractIds(noAccessOrNotLoadedContractIds);
    // A large allowed set cannot go into an IN list, so the raw SQL variant joins against a temp
    // table instead.
    if (allowedContractIds.Count > AppConstants.SqliteInChunkSize) {
      await using var allowedScope = await dc.CreateTempTableScopeAsync("TempDelete_AllowedContractIds", allowedContractIds, ct);
      return await GetDeviceIdsToDeleteInBatchesUsingTempTable(dc, allowedScope, DeviceDeletionBatchSize, ct);
    }

    var allDeviceIds = new List<long>();
    long lastSeenId = 0;
    List<long> batch;

    do {
      // Query using indexed Id column for stable pagination
      batch = await dc.Set<Device>()
                      .Where(device => device.Id > lastSeenId &&
                                       device.Contracts.Any() &&
                                       device.Contracts.All(deviceContract => contractIds.Contains(deviceContract.ContractId) ||
                                                                              noAccessOrNotLoadedContractIds.Contains(deviceContract.ContractId)))
                      .OrderBy(device => device.Id)
                      .Take(DeviceDeletionBatchSize)
                      .Select(device => device.Id)
                      .ToListAsync(ct);

      // Stops on an empty page before batch[^1] would index an empty list.
      if (batch.Count == 0) { break; }

      allDeviceIds.AddRange(batch);
      // Ids are ordered ascending, so the last element is the largest and becomes the lower bound
      // for the next page.
      lastSeenId = batch[^1];
    }
    while (batch.Count >= DeviceDeletionBatchSize);

    return allDeviceIds;
  }

  /// <summary>
  /// Finds the drawing sets rooted at the deleted devices and the sync ids of their drawings. It
  /// removes those drawings from the drawing manager, records the ids in drawingSyncIds, then
  /// deletes the DrawingSet rows. Drawings without a SyncId are not collected.
  /// </summary>
  private async Task ProcessDrawingDeletion(DataContext dc, List<long> deviceIdsToDelete, CancellationToken ct) {
    if (deviceIdsToDelete.Count == 0) { return; }

    List<long> drawingSetIdsToDelete;
    // The device id count picks the query form here, just as the drawing set count does further
    // down.
    if (deviceIdsToDelete.Count <= AppConstants.SqliteInChunkSize) {
      drawingSetIdsToDelete = await dc.Set<DrawingSet>()
                                      .Where(drawingSet => drawingSet.RootDeviceId.HasValue && deviceIdsToDelete.Contains(drawingSet.RootDeviceId.Value))
                                      .Select(drawingSet => drawingSet.Id)
                                      .ToListAsync(ct);
    }
    else {
      await using var deviceScope = await dc.CreateTempTableScopeAsync("TempDelete_DeviceIds", deviceIdsToDelete, ct);
      drawingSetIdsToDelete = await deviceScope.QueryColumnAsync<long>("DrawingSet", "Id", "RootDeviceId", ct);
    }

    logger.LogInformation("Drawing Sets going to be deleted: {DrawingSetCount}", drawingSetIdsToDelete.Count);

    // We only capture/remove drawings if there are drawing sets to delete
    if (drawingSetIdsToDelete.Count == 0) { return; }

    // Drawings are selected by their DrawingSetId, so this must run before the DrawingSet rows are
    // deleted.
    List<long> drawingSyncIdsToDelete;
    if (drawingSetIdsToDelete.Count <= AppConstants.SqliteInChunkSize) {
      // Single query: drawings for these drawing sets
      drawingSyncIdsToDelete = await dc.Set<Drawing>()
                                       .Where(drawing =>
                                         drawing.DrawingSetId.HasValue &&
                                         drawingSetIdsToDelete.Contains(drawing.DrawingSetId.Value) &&
                                         drawing.SyncId.HasValue)
                                       .Select(drawing => drawing.SyncId!.Value)
                                       .ToListAsync(ct);

      logger.LogInformation("Drawings going to be deleted: {DrawingCount}", drawingSyncIdsToDelete.Count);

      if (drawingSyncIdsToDelete.Count > 0) {
        var drawingManagerStartTimestamp = Stopwatch.GetTimestamp();
        // Drawing manager removal happens in memory and is not part of any database transaction.
        drawingManager.Remove(drawingSyncIdsToDelete);

        logger.LogInformation("Finished removing drawings from drawing manager. Elapsed: {Elapsed}", StopwatchUtils.GetElapsedTime(drawingManagerStartTimestamp));

        drawingSyncIds.UnionWith(drawingSyncIdsToDelete);
      }

      // Delete drawing sets by batching Id.In()
      foreach (var batch in drawingSetIdsToDelete.Chunk(OptimizedDeletionBatchSize)) {
        await dc.Set<DrawingSet>()
                .Where(it => batch.Contains(it.Id))
                .ExecuteDeleteWithBackoffAsync(ct);
      }

      // Returns so the temp-table path below does not run a second time for the same sets.
      return;
    }

    // Use JOIN-based deletion: bypasses the 999-parameter SQLite limit entirely since the temp table lives on the connection.
    await using var drawingSetScope = await dc.CreateTempTableScopeAsync("TempDelete_DrawingSetIds", drawingSetIdsToDelete, ct);
    // Reads Drawing.SyncId for every drawing whose DrawingSetId is in the temp table.
    drawingSyncIdsToDelete = await drawingSetScope.QueryColumnAsync<long>("Drawing", "SyncId", "DrawingSetId", ct);

    logger.LogInformation("Drawings going to be deleted: {DrawingCount}", drawingSyncIdsToDelete.Count);

    if (drawingSyncIdsToDelete.Count > 0) {
      var drawingManagerStartTimestamp = Stopwatch.GetTimestamp();
      drawingManager.Remove(drawingSyncIdsToDelete);

      logger.LogInformation("Finished removing drawings from drawing manager. Elapsed: {Elapsed}", StopwatchUtils.GetElapsedTime(drawingManagerStartTimestamp));

      drawingSyncIds.UnionWith(drawingSyncIdsToDelete);
    }

    // Delete DrawingSet rows via JOIN with temp table
    await drawingSetScope.DeleteViaJoinAsync("DrawingSet", "Id", ct);
  }

  /// <summary>
  /// Each batch of up to 5,000 device ids runs in its own transaction: cases by device, then
  /// reference detaching, then device data removal, then save and commit. A failure rolls back only
  /// the current batch, so batches already committed stay deleted.
  /// </summary>
  private async Task ProcessDeviceDeletionOptimized(DataContext dc, List<long> deviceIdsToDelete, CancellationToken ct) {
    // Ceiling division: 12,001 devices give (12,001 + 4,999) / 5,000 = 3 batches for the progress
    // text.
    var totalBatches = (deviceIdsToDelete.Count + DeviceDeletionBatchSize - 1) / DeviceDeletionBatchSize;
    var currentBatch = 0;

    await CollectionMemoryHelper.ProcessInBatchesAsync(deviceIdsToDelete, DeviceDeletionBatchSize, async batch => {
      currentBatch++;
      configuration.Progress?.Report($"Deleting device data batch {currentBatch}/{totalBatches}");

      await using var transaction = await dc.BeginTransactionAsync(ct);
      try {
        var deviceIdsHashSet = batch.ToHashSet();

        await DoDeleteSrEntitiesAndReferenceEntitiesAsync(dc, deviceIdsHashSet, ct);

        // Ids are split again into SqliteInChunkSize pieces so each Contains list stays within the
        // size the LINQ paths allow. The detach query is passed in as an unexecuted IQueryable.
        foreach (var chunk in batch.Chunk(AppConstants.SqliteInChunkSize)) {
          var chunkIds = chunk.ToHashSet();
          var deviceIdsToDetach = dc.Set<Device>()
                                    .Where(device => chunkIds.Contains(device.Id))
                                    .Select(device => device.Id);

          // The retry policy wraps each chunk's detach call inside the already open batch
          // transaction.
          await SqliteRetryPolicy.DefaultPropagatingCorruption.ExecuteAsync(() => ContractCleanupReferences.DetachDeviceReferencesAsync(dc, deviceIdsToDetach, ct), ct);
        }

        await LocalDeviceDataRemover.Remove(dc, deviceIdsHashSet, ct);

        // Pending tracked changes from the removers are written before the commit, so they land
        // inside the same transaction.
        await dc.SaveChangesWithCycleBreakerAsync(ct);
        await transaction.CommitAsync(ct);
      }
      catch (Exception exception) {
        // CancellationToken.None makes the rollback run even when ct has been cancelled. The first
        // id of the batch identifies it in the log.
        await transaction.RollbackAsync(CancellationToken.None);
        logger.LogError(exception, "Failed to delete device batch starting with device ID: {FirstDeviceId}", batch[0]);
        throw;
      }
    });
  }

  /// <summary>
  /// Contracts are deleted in chunks of 500, each chunk with its own transaction, so chunks
  /// committed before a failure stay deleted.
  /// </summary>
  private async Task DeleteContractsOptimized(DataContext dc, CancellationToken ct) {
    foreach (var contractIdBatch in contractIds.Chunk(OptimizedDeletionBatchSize)) {
      await using var transaction = await dc.BeginTransactionAsync(ct);
      try {
        await dc.BatchDeleteObjectsByIdsAsync<Contract>(contractIdBatch.ToHashSet(), false, ct);
        await dc.SaveChangesWithCycleBreakerAsync(ct);
        await transaction.CommitAsync(ct);
      }
      catch (Exception exception) {
        await transaction.RollbackAsync(ct);
        logger.LogError(exception, "Failed to delete contract batch");
        throw;
      }
    }
  }

  /// <summary>
  /// Re-imports the contract DTOs first and the user DTOs second through one import build, then
  /// logs the elapsed time under the given type name.
  /// </summary>
  private async Task RestoreContractData(DataContext dc, List<Contract_DTO> contractDtos, List<User_MDTO> userMdtos, string typeName, CancellationToken ct) {
    var stepStartTimestamp = Stopwatch.GetTimestamp();

    await DataImport.NewDataModelImport(dc)
                    .AddRange(contractDtos, ct)
                    .AddRange(userMdtos, ct)
                    .Build(ct)
                    .RunImport(dc, ct);

    logger.LogInformation(
      "{TypeName} finished importing contract and user permissions. Elapsed: {Elapsed}",
      typeName,
      StopwatchUtils.GetElapsedTime(stepStartTimestamp));
  }

  /// <summary>
  /// Removes the unloaded contracts from the session's store models, deletes orphaned files,
  /// recovers disk space, and resets the navigation state when the selected device was deleted.
  /// Finally it stamps the statistics time and posts ContractDeletionEvent.
  /// </summary>
  private async Task HandlePostDeletionCleanup(
    DataContext dc,
    List<(long SyncId, string Name)> contractDataRecords,
    bool shouldClearSelectedSystem,
    CancellationToken ct) {

    var contractStoreModels = ResolveContractStoreModels();
    // Only contracts that had a SyncId appear in contractDataRecords, so only their store models
    // are filtered out.
    var contractSyncIdsToRemove = contractDataRecords.Select(record => record.SyncId).ToHashSet();
    SetContractStoreModels(contractStoreModels.Where(it => !contractSyncIdsToRemove.Contains(it.ContractSyncId)).ToHashSet());

    configuration.Progress?.Report("Deleting contract files");

    // Delete any saved (orphaned) files
    await new DeleteOrphanFilesAction(fileManager, serverUpdateQueueService).Execute(dc, ct);

    configuration.Progress?.Report("Optimizing database storage...");

    // Perform database optimization operations
    var aggressiveSqliteSpaceRecoveryEnabled = BranchBehaviors.IsAggressiveSqliteSpaceRecoveryEnabled;
    // The aggressive flag comes from BranchBehaviors, and the progress reporter is passed through.
    await DatabaseUtils.RecoverUnusedDiskSpaceAsync(
        dc,
        aggressiveSqliteSpaceRecoveryEnabled,
        ct,
        configuration.Progress
    );

    // The selected device was deleted, so the display reverts to the default container and the
    // saved navigation, work and calendar selections are reset in the session.
    if (shouldClearSelectedSystem) {
      var deviceContainerDisplayEvent = new DeviceContainerDisplayEvent(
        DeviceContainer.Default,
        GetType(),
        false);

      // The event is posted without awaiting and is also stored on the session as the current
      // display event.
      eventBus.Post(deviceContainerDisplayEvent).RunAndForget();
      hasUserSession.UserSession.DeviceContainerDisplayEvent = deviceContainerDisplayEvent;
      NavigationViewModel.ClearNavigationPoint(hasUserSession, eventBus);
      hasUserSession.SetNavDrawerExpanded(false);
      WorkActivity.AllWork.Save(hasUserSession);
      SelectedCalendar.DayCalendar.Save(hasUserSession);
      hasUserSession.ClearSystemStoreData();
    }

    // Update timestamp for database statistics
    hasUserSession.UserSession.LastDatabaseStatisticsUpdate = DateTime.UtcNow;

    // Notify of contract deletion for cache cleanup
    eventBus.Post(new ContractDeletionEvent(contractIds, drawingSyncIds)).RunAndForget();
  }

  // SR has no DB cascade for device FKs; device and SR removal must share one transaction (no committed interval).
  private static async Task DoDeleteSrEntitiesAndReferenceEntitiesAsync(
    DataContext dc,
    HashSet<long> deviceIdsToDelete,
    CancellationToken ct) {

    // Collects the ids of cases attached to this device batch and hands them to
    // LocalCaseDataRemover. The temp-table branch is used when the batch exceeds
    // SqliteInChunkSize.
    HashSet<long> caseIds;
    if (deviceIdsToDelete.Count <= AppConstants.SqliteInChunkSize) {
      caseIds = await dc.Set<SR>()
                        .Where(it => it.DeviceId.HasValue && deviceIdsToDelete.Contains(it.DeviceId.Value))
                        .Select(it => it.Id)
                        .ToHashSetAsync(ct);
    }
    else {
      await using var deviceScope = await dc.CreateTempTableScopeAsync("TempDelete_DeviceIds", deviceIdsToDelete, ct);
      var caseIdList = await QueryIdsByTempTableAsync<SR>(dc, deviceScope, "Id", "DeviceId", ct);
      caseIds = caseIdList.ToHashSet();
    }

    await LocalCaseDataRemover.Remove(dc, caseIds, ct);
  }

  /// <summary>
  /// When there are no extra ids, this returns the contractIds field itself rather than a copy, so
  /// callers must treat the result as read-only. Otherwise it returns a new union; for example, {1,
  /// 2} plus {3} gives {1, 2, 3}.
  /// </summary>
  private HashSet<long> BuildAllowedContractIds(HashSet<long> noAccessOrNotLoadedContractIds) {
    if (noAccessOrNotLoadedContractIds.Count == 0) { return contractIds; }

    var allowedContractIds = new HashSet<long>(contractIds);
    allowedContractIds.UnionWith(noAccessOrNotLoadedContractIds);
    return allowedContractIds;
  }

  private static async Task<bool> DeviceHasOnlyAllowedContractsAsync(
    DataContext dc,
    long deviceId,
    TempTableScope allowedScope,
    CancellationToken ct) {

    // Table and column names come from the EF Core model, so the raw SQL follows the entity
    // mapping instead of hard-coded names.
    var (deviceEntityType, deviceStoreObjectId, deviceSchemaTable) = dc.GetEntityInfo<Device>();
    var deviceIdColumn = deviceEntityType.GetColumnName(deviceStoreObjectId, nameof(Device.Id));
    var (deviceContractEntityType, deviceContractStoreObjectId, deviceContractSchemaTable) = dc.GetEntityInfo<DeviceContract>();
    var deviceContractDeviceIdColumn = deviceContractEntityType.GetColumnName(deviceContractStoreObjectId, nameof(DeviceContract.DeviceId));
    var deviceContractContractIdColumn = deviceContractEntityType.GetColumnName(deviceContractStoreObjectId, nameof(DeviceContract.ContractId));

    // Each name is escaped and then wrapped in double quotes when the SQL is built.
    var safeDeviceTable = deviceSchemaTable.EscapeIdentifier();
    var safeDeviceIdColumn = deviceIdColumn.EscapeIdentifier();
    var safeDeviceContractTable = deviceContractSchemaTable.EscapeIdentifier();
    var safeDeviceContractDeviceIdColumn = deviceContractDeviceIdColumn.EscapeIdentifier();
    var safeDeviceContractContractIdColumn = deviceContractContractIdColumn.EscapeIdentifier();
    var safeAllowedTable = allowedScope.TableName.EscapeIdentifier();

    // NOT EXISTS requires at least one DC row AND no DC rows referencing a non-allowed contract.
    // Plain NOT EXISTS would produce false positives for devices with no DC links at all.
    var deviceWhereClause =
      $"\"{safeDeviceTable}\".\"{safeDeviceIdColumn}\" = @deviceId AND " +
      $"EXISTS (SELECT 1 FROM \"{safeDeviceContractTable}\" dc_link " +
      $"WHERE dc_link.\"{safeDeviceContractDeviceIdColumn}\" = \"{safeDeviceTable}\".\"{safeDeviceIdColumn}\") AND " +
      $"NOT EXISTS (SELECT 1 FROM \"{safeDeviceContractTable}\" dc " +
      $"WHERE dc.\"{safeDeviceContractDeviceIdColumn}\" = \"{safeDeviceTable}\".\"{safeDeviceIdColumn}\" " +
      $"AND dc.\"{safeDeviceContractContractIdColumn}\" NOT IN (SELECT Id FROM \"{safeAllowedTable}\"))";

    // The discriminator predicate is added only when the model produces one for Device, so mapped
    // hierarchies filter to the right rows.
    var discriminatorPredicate = dc.BuildDiscriminatorPredicate(deviceEntityType, deviceStoreObjectId, "\"" + safeDeviceTable + "\"");
    if (!string.IsNullOrWhiteSpace(discriminatorPredicate)) {
      deviceWhereClause += " AND " + discriminatorPredicate;
    }

    // LIMIT 1 stops the scan at the first match. ExecuteScalarAsync returns null when no row
    // matches, which becomes false below.
    var sql = $"SELECT 1 FROM \"{safeDeviceTable}\" WHERE {deviceWhereClause} LIMIT 1;";

    // The retry policy wraps the connection open, the command setup and the query together. The
    // device id is sent as a parameter, not spliced into the SQL.
    return await SqliteRetryPolicy.Default.ExecuteAsync(async () => {
      var connection = dc.Database.GetDbConnection();
      if (connection.State != ConnectionState.Open) { await dc.Database.OpenConnectionAsync(ct); }

      await using var command = connection.CreateCommand();
      command.CommandText = sql;
      var parameter = command.CreateParameter();
      parameter.ParameterName = "@deviceId";
      parameter.Value = deviceId;
      command.Parameters.Add(parameter);

      var result = await command.ExecuteScalarAsync(ct);
      return result is not null;
    }, ct);
  }

  // Deletes asset rows and clears device.AssetId before each batch (no committed interval).
  private static async Task<int> DeleteAssetsAndClearDeviceLinksAsync(
    DataContext dc,
    IQueryable<Asset> assetsToDelete,
    CancellationToken ct) {

    // The id query is kept unexecuted and handed to the detach step inside the transaction.
    var assetIdsToDelete = assetsToDelete.Select(asset => asset.Id);

    // The transaction is opened inside the lambda, so each run of the retry policy gets its own
    // transaction.
    return await SqliteRetryPolicy.DefaultPropagatingCorruption.ExecuteAsync(async () => {
      // The Device.AssetId detach is the root-cause FK mitigation, per (https://www.sqlite.org/lang_foreignkey.html).
      // It must share one transaction with ExecuteDeleteAsync and no submitter-owned transaction may be ambient.
      if (dc.Database.CurrentTransaction is not null) {
        throw new InvalidOperationException("Asset cleanup requires no ambient transaction.");
      }

      await using var transaction = await dc.Database.BeginTransactionAsync(ct);

      await ContractCleanupReferences.DetachAssetReferencesAsync(dc, assetIdsToDelete, ct);

      // The rows removed here are the same ones the id query selected for detaching, because both
      // come from assetsToDelete.
      var deletedCount = await assetsToDelete.ExecuteDeleteAsync(ct);

      await transaction.CommitAsync(ct);
      return deletedCount;
    }, ct);
  }

  // Deletes unique assets by checking the passed in contract ID against the assets contract links.
  // SQL discriminator applied via dc.BuildDiscriminatorPredicate so TPT/TPH scopes produce valid SQLite SQL.
  private static async Task<int> DeleteAssetsWithAllowedContractsAsync(
    DataContext dc,
    TempTableScope allowedScope,
    CancellationToken ct) {

    // Same rule as the LINQ asset path: at least one contract link and no link outside the allowed
    // temp table. It is written as raw SQL so the allowed ids come from the temp table.
    var (assetEntityType, assetStoreObjectId, assetSchemaTable) = dc.GetEntityInfo<Asset>();
    var assetIdColumn = assetEntityType.GetColumnName(assetStoreObjectId, nameof(Asset.Id));
    var (assetContractEntityType, assetContractStoreObjectId, assetContractSchemaTable) = dc.GetEntityInfo<AssetContract>();
    var assetContractIdColumn = assetContractEntityType.GetColumnName(assetContractStoreObjectId, nameof(AssetContract.AssetId));
    var assetContractContractIdColumn = assetContractEntityType.GetColumnName(assetContractStoreObjectId, nameof(AssetContract.ContractId));

    var safeAssetTable = assetSchemaTable.EscapeIdentifier();
    var safeAssetIdColumn = assetIdColumn.EscapeIdentifier();
    var safeAssetContractTable = assetContractSchemaTable.EscapeIdentifier();
    var safeAssetContractIdColumn = assetContractIdColumn.EscapeIdentifier();
    var safeAssetContractContractIdColumn = assetContractContractIdColumn.EscapeIdentifier();
    var safeAllowedTable = allowedScope.TableName.EscapeIdentifier();

    // Delete asset if:
    // 1. Asset has at least one contract link (EXISTS)
    // 2. Asset has NO links to non-allowed contracts (NOT EXISTS with NOT IN)
    var assetsWhereClause =
      $"EXISTS (SELECT 1 FROM \"{safeAssetContractTable}\" ac_link " +
      $"WHERE ac_link.\"{safeAssetContractIdColumn}\" = \"{safeAssetTable}\".\"{safeAssetIdColumn}\") " +
      $"AND NOT EXISTS (SELECT 1 FROM \"{safeAssetContractTable}\" ac " +
      $"WHERE ac.\"{safeAssetContractIdColumn}\" = \"{safeAssetTable}\".\"{safeAssetIdColumn}\" " +
      $"AND ac.\"{safeAssetContractContractIdColumn}\" NOT IN (SELECT Id FROM \"{safeAllowedTable}\"))";

    var discriminatorPredicate = dc.BuildDiscriminatorPredicate(assetEntityType, assetStoreObjectId, "\"" + safeAssetTable + "\"");
    if (!string.IsNullOrWhiteSpace(discriminatorPredicate)) {
      assetsWhereClause += " AND " + discriminatorPredicate;
    }

    // FromSqlRaw needs whole entity rows, so the query selects "*" and then projects only Id for
    // the detach step.
    var assetsSelectSql = "SELECT * FROM \"" + safeAssetTable + "\" WHERE " + assetsWhereClause;

    var assetIdsToDelete = dc.Set<Asset>()
                              .FromSqlRaw(assetsSelectSql)
                              .Select(asset => asset.Id);

    // The DELETE reuses the exact WHERE clause of the select, so the detached and deleted assets
    // are the same set.
    var deleteSql = $"DELETE FROM \"{safeAssetTable}\" WHERE {assetsWhereClause};";

    return await SqliteRetryPolicy.DefaultPropagatingCorruption.ExecuteAsync(async () => {
      // The Device.AssetId detach is the root-cause FK mitigation, per (https://www.sqlite.org/lang_foreignkey.html).
      // It must share one transaction with ExecuteDeleteAsync and no submitter-owned transaction may be ambient.
      if (dc.Database.CurrentTransaction is not null) {
        throw new InvalidOperationException("Asset cleanup requires no ambient transaction.");
      }

      await using var transaction = await dc.Database.BeginTransactionAsync(ct);

      await ContractCleanupReferences.DetachAssetReferencesAsync(dc, assetIdsToDelete, ct);

      // The returned count is the row count reported by the raw DELETE.
      var deletedCount = await dc.Database.ExecuteSqlRawAsync(deleteSql, ct);

      await transaction.CommitAsync(ct);
      return deletedCount;
    }, ct);
  }

  // Note: Using raw SQL queries here as EF Core LINQ cannot generate the complex joins needed for idempotent cleanup with temp tables.

  // Uses raw SQL to query for parent table ids joined with the temp table
  private static async Task<List<long>> QueryIdsByTempTableAsync<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] TEntity>(DataContext dc, TempTableScope scope, string selectPropertyName, string joinPropertyName, CancellationToken ct) where TEntity : class {
    // Converts the two property names into mapped column names of TEntity's table, then reads the
    // selected column for rows whose join column matches the temp table ids.
    var (entityType, storeObjectId, schemaTable) = dc.GetEntityInfo<TEntity>();
    var selectColumnName = entityType.GetColumnName(storeObjectId, selectPropertyName);
    var joinColumnName = entityType.GetColumnName(storeObjectId, joinPropertyName);

    return await scope.QueryColumnAsync<long>(schemaTable, selectColumnName, joinColumnName, ct);
  }

  /// <summary>
  /// Retrieves device Ids that are strictly owned by this contract (not shared with other contracts)
  /// using optimized SQL queries and proper batching to respect SQLite limits.
  /// </summary>
  private static async Task<List<long>> GetDeviceIdsToDeleteInBatchesUsingTempTable(
    DataContext dc,
    TempTableScope allowedScope,
    int queryBatchSize,
    CancellationToken ct) {

    // Raw SQL version of the keyset loop in GetDeviceIdsToDeleteInBatches, with the same stop rule
    // on a short or empty page.
    var allDeviceIds = new List<long>();
    long lastSeenId = 0;

    var (deviceEntityType, deviceStoreObjectId, deviceSchemaTable) = dc.GetEntityInfo<Device>();
    var deviceIdColumn = deviceEntityType.GetColumnName(deviceStoreObjectId, nameof(Device.Id));
    var (deviceContractEntityType, deviceContractStoreObjectId, deviceContractSchemaTable) = dc.GetEntityInfo<DeviceContract>();
    var deviceContractDeviceIdColumn = deviceContractEntityType.GetColumnName(deviceContractStoreObjectId, nameof(DeviceContract.DeviceId));
    var deviceContractContractIdColumn = deviceContractEntityType.GetColumnName(deviceContractStoreObjectId, nameof(DeviceContract.ContractId));

    var safeDeviceTable = deviceSchemaTable.EscapeIdentifier();
    var safeDeviceIdColumn = deviceIdColumn.EscapeIdentifier();
    var safeDeviceContractTable = deviceContractSchemaTable.EscapeIdentifier();
    var safeDeviceContractDeviceIdColumn = deviceContractDeviceIdColumn.EscapeIdentifier();
    var safeDeviceContractContractIdColumn = deviceContractContractIdColumn.EscapeIdentifier();
    var safeAllowedTable = allowedScope.TableName.EscapeIdentifier();

    // Base query: devices strictly owned by this contract (not shared with other contracts)
    var baseSql = $"""
      SELECT d."{safeDeviceIdColumn}" FROM "{safeDeviceTable}" d
      WHERE EXISTS (
          SELECT 1 FROM "{safeDeviceContractTable}" dc_link
          WHERE dc_link."{safeDeviceContractDeviceIdColumn}" = d."{safeDeviceIdColumn}"
      )
      AND NOT EXISTS (
          SELECT 1 FROM "{safeDeviceContractTable}" dc
          WHERE dc."{safeDeviceContractDeviceIdColumn}" = d."{safeDeviceIdColumn}"
          AND dc."{safeDeviceContractContractIdColumn}" NOT IN (SELECT Id FROM "{safeAllowedTable}")
      )
      AND d."{safeDeviceIdColumn}" > @lastSeenId
      """;

    var discriminatorPredicate = dc.BuildDiscriminatorPredicate(deviceEntityType, deviceStoreObjectId, "d");
    if (!string.IsNullOrWhiteSpace(discriminatorPredicate)) {
      baseSql += " AND " + discriminatorPredicate;
    }

    List<long> batch;
    do {
      // Add pagination using configured batch size
      var sql = $"{baseSql} ORDER BY d.\"{safeDeviceIdColumn}\" LIMIT {queryBatchSize}";

      // Query using configured batch size
      batch = await QueryDeviceIdsAsync(dc, sql, lastSeenId, ct);

      // An empty page ends the loop before batch[^1] is read.
      if (batch.Count == 0) { break; }

      allDeviceIds.AddRange(batch);
      lastSeenId = batch[^1];
    }
    while (batch.Count >= queryBatchSize);

    return allDeviceIds;
  }

  private static Task<List<long>> QueryDeviceIdsAsync(DataContext dc, string sql, long lastSeenId, CancellationToken ct) {
    return SqliteRetryPolicy.Default.ExecuteAsync(async () => {
      var connection = dc.Database.GetDbConnection();
      if (connection.State != ConnectionState.Open) { await dc.Database.OpenConnectionAsync(ct); }

      await using var command = connection.CreateCommand();
      command.CommandText = sql;
      var parameter = command.CreateParameter();
      parameter.ParameterName = "@lastSeenId";
      parameter.Value = lastSeenId;
      command.Parameters.Add(parameter);

      var results = new List<long>();
      await using var reader = await command.ExecuteReaderAsync(ct);
      while (await reader.ReadAsync(ct)) {
        results.Add(reader.GetInt64(0));
      }

      return results;
    }, ct);
  }

  /// <summary>
  /// Returns (SyncId, Name) for the target contracts. Contracts without a SyncId are dropped, so
  /// they are neither logged nor removed from the store models.
  /// </summary>
  private async Task<List<(long SyncId, string Name)>> GetContractDataRecordsAsync(DataContext dc, CancellationToken ct) {
    if (contractIds.Count <= AppConstants.SqliteInChunkSize) {
      return await dc.Set<Contract>()
                     .Where(it => contractIds.Contains(it.Id) && it.SyncId.HasValue)
                     .Select(it => ValueTuple.Create(it.SyncId!.Value, it.Name))
                     .ToListAsync(ct);
    }

    // For large id sets, contract rows are joined with a temp table of the ids. The discriminator
    // predicate is added as the WHERE clause when one exists.
    await using var contractScope = await dc.CreateTempTableScopeAsync("TempDelete_ContractIds", contractIds, ct);
    var (contractEntityType, contractStoreObjectId, contractSchemaTable) = dc.GetEntityInfo<Contract>();
    var contractIdColumn = contractEntityType.GetColumnName(contractStoreObjectId, nameof(Contract.Id));
    var safeContractTable = contractSchemaTable.EscapeIdentifier();
    var safeContractIdColumn = contractIdColumn.EscapeIdentifier();
    var safeScopeTable = contractScope.TableName.EscapeIdentifier();
    var recordsSql =
      $"SELECT c.* FROM \"{safeContractTable}\" c INNER JOIN \"{safeScopeTable}\" t ON c.\"{safeContractIdColumn}\" = t.Id";

    var discriminatorPredicate = dc.BuildDiscriminatorPredicate(contractEntityType, contractStoreObjectId, "c");
    if (!string.IsNullOrWhiteSpace(discriminatorPredicate)) {
      recordsSql += " WHERE " + discriminatorPredicate;
    }

    return await dc.Set<Contract>()
                   .FromSqlRaw(recordsSql)
                   .Where(it => it.SyncId.HasValue)
                   .Select(it => ValueTuple.Create(it.SyncId!.Value, it.Name))
                   .ToListAsync(ct);
  }

  /// <summary>
  /// Loads the target contracts untracked, with calendar, contractor, customer, manager and
  /// contracting agent included, as the source for the KeepContract snapshot.
  /// </summary>
  private Task<List<Contract>> GetContractsAsync(DataContext dc, CancellationToken ct) {
    if (contractIds.Count > AppConstants.SqliteInChunkSize) {
      return GetContractsByTempTableAsync(dc, ct);
    }

    var contractsQuery = dc.Set<Contract>().AsNoTracking();

    return contractsQuery.Include(it => it.Calendar)
                         .Include(it => it.Contractor)
                         .Include(it => it.Customer)
                         .Include(it => it.Manager)
                         .Include(it => it.ContractingAgent)
                         .Where(it => contractIds.Contains(it.Id))
                         .ToListAsync(ct);
  }

  /// <summary>
  /// The temp-table join replaces the Contains filter. The includes are the same as in the
  /// small-set path, so both produce the same shape of data.
  /// </summary>
  private async Task<List<Contract>> GetContractsByTempTableAsync(DataContext dc, CancellationToken ct) {
    await using var contractScope = await dc.CreateTempTableScopeAsync("TempDelete_ContractIds", contractIds, ct);
    var (contractEntityType, contractStoreObjectId, contractSchemaTable) = dc.GetEntityInfo<Contract>();
    var contractIdColumn = contractEntityType.GetColumnName(contractStoreObjectId, nameof(Contract.Id));
    var safeContractTable = contractSchemaTable.EscapeIdentifier();
    var safeContractIdColumn = contractIdColumn.EscapeIdentifier();
    var safeScopeTable = contractScope.TableName.EscapeIdentifier();
    var contractsSql =
      $"SELECT c.* FROM \"{safeContractTable}\" c INNER JOIN \"{safeScopeTable}\" t ON c.\"{safeContractIdColumn}\" = t.Id";

    var discriminatorPredicate = dc.BuildDiscriminatorPredicate(contractEntityType, contractStoreObjectId, "c");
    if (!string.IsNullOrWhiteSpace(discriminatorPredicate)) {
      contractsSql += " WHERE " + discriminatorPredicate;
    }

    return await dc.Set<Contract>()
                   .FromSqlRaw(contractsSql)
                   .AsNoTracking()
                   .Include(it => it.Calendar)
                   .Include(it => it.Contractor)
                   .Include(it => it.Customer)
                   .Include(it => it.Manager)
                   .Include(it => it.ContractingAgent)
                   .ToListAsync(ct);
  }

  /// <summary>
  /// Loads every enabled user, not only those tied to the target contracts, with permissions and
  /// their contract links, untracked.
  /// </summary>
  private static Task<List<User>> GetAllEnabledUsersAsync(DataContext dc, CancellationToken ct) {
    var includeUsersQuery = dc.Set<User>().Include(it => it.Permissions)
                              .ThenInclude(it => it.Contracts)
                              .ThenInclude(it => it.Contract);

    var enabledUsers = includeUsersQuery.Where(it => it.Status == UserStatus.Enabled);

    return enabledUsers.AsNoTracking().ToListAsync(ct);
  }

  /// <summary>
  /// Writes the filtered store models back to the session, which the early-exit check in Execute
  /// reads on a later run.
  /// </summary>
  private void SetContractStoreModels(ICollection<ContractStoreModel> contractStoreModels) {
    hasUserSession.SetDataLoaderTypeLoadModels(contractStoreModels);
  }

  /// <summary>
  /// Read both at the start of Execute and again during post-deletion cleanup, so the cleanup
  /// filters the current session value.
  /// </summary>
  private ICollection<ContractStoreModel> ResolveContractStoreModels() {
    return hasUserSession.GetDataLoaderTypeLoadModels();
  }
}
