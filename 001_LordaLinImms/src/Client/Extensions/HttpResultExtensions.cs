/*
 * Extension methods that clear the local child rows of assets, devices, locations, SRs and WTs
 * before fresh copies of those records are written. Each remover takes the non-ReferenceOnly ids
 * from a server list or DTO collection and maps them to local primary keys by matching SyncId. It
 * then deletes the dependent rows table by table. Id sets larger than
 * AppConstants.SqliteInChunkSize are either split into chunks of that size for IN queries or, on a
 * DataContext, loaded into a temp table and joined. Some entry points wrap the work in a
 * transaction opened by BeginTransactionAsync and call SaveChangesAsync before committing.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Client.Extensions;

/// <summary>
/// Holds no state; every method works only on the context and ids passed in, so callers decide the
/// order in which removals run against the same context.
/// </summary>
public static class HttpResultExtensions
{
   /// <summary>
   /// Only entries the server sent in full carry relations worth clearing, so ReferenceOnly entries
   /// are dropped; the result is a List and keeps any duplicate ids.
   /// </summary>
   public static ICollection<long> GetNonReferenceIds<TEntity>(this HttpResult<MobileListResult<TEntity>> httpResult) where TEntity : IModelId
   {
      // A null result, null Content or null Data all give an empty list instead of throwing, so
      // callers can rely on a Count check alone.
      if (httpResult?.Content?.Data == null)
         return new List<long>();

      // Null elements in Data are skipped. For example, items with Id 5 (full), 7 (ReferenceOnly)
      // and a null yield [5].
      return httpResult.Content.Data
         .Where(it => it != null && !it.ReferenceOnly)
         .Select(it => it.Id)
         .ToList();
   }

   /// <summary>
   /// Clears the attribute and contract rows of each given asset inside one transaction, so a
   /// failure part-way leaves none of the deletes committed.
   /// </summary>
   public static async Task RemoveAssetRelationsAsync(this DbContext dc,
                                                      ICollection<Asset_MDTO> assets,
                                                      CancellationToken ct = default)
   {
      ArgumentNullException.ThrowIfNull(dc, nameof(dc));
      ArgumentNullException.ThrowIfNull(assets, nameof(assets));

      // The DTO Id holds the server-side SyncId, not the local key; the HashSet drops duplicates
      // before resolution.
      var assetSyncIds = assets.Where(it => !it.ReferenceOnly).Select(it => it.Id).ToHashSet();
      // Nothing to remove means no query and no transaction is started.
      if (assetSyncIds.Count == 0) return;

      // Sync ids with no matching local Asset row drop out here, so assets never stored locally
      // cost no deletes.
      var assetIds = await ResolveLocalAssetIdsForSyncIdsAsync(dc, assetSyncIds, ct);
      if (assetIds.Count == 0) return;

      // The transaction spans both branches and ends at the commit below; an exception before
      // CommitAsync disposes it without committing.
      await using var tx = await dc.BeginTransactionAsync(ct);

      // The temp-table path runs only on a DataContext and only when the id set is larger than one
      // chunk; the scope is disposed when this block ends.
      if (dc is DataContext dataContext && assetIds.Count > AppConstants.SqliteInChunkSize)
      {
         await using var assetScope = await dataContext.CreateTempTableScopeAsync("TempDelete_AssetRelationIds", assetIds, ct);
         await assetScope.DeleteViaJoinAsync<AssetAttributeChoice>(dataContext, "AssetId", ct);
         await assetScope.DeleteViaJoinAsync<AssetAttributeDouble>(dataContext, "AssetId", ct);
         await assetScope.DeleteViaJoinAsync<AssetAttributeFile>(dataContext, "AssetId", ct);
         await assetScope.DeleteViaJoinAsync<AssetAttributeLong>(dataContext, "AssetId", ct);
         await assetScope.DeleteViaJoinAsync<AssetAttributeString>(dataContext, "AssetId", ct);
         await assetScope.DeleteViaJoinAsync<AssetAttributeDatetime>(dataContext, "AssetId", ct);
         await assetScope.DeleteViaJoinAsync<AssetContract>(dataContext, "AssetId", ct);
      }
      else
      {
         // Each chunk holds at most SqliteInChunkSize ids, so one IN list stays within that size;
         // N+1 ids run as one chunk of N and one of 1.
         foreach (var chunk in assetIds.Chunk(AppConstants.SqliteInChunkSize))
         {
            // Cancellation is checked once per chunk, so an abort can land between chunks after
            // earlier chunks were already deleted; the uncommitted transaction is what keeps those
            // deletes from persisting.
            ct.ThrowIfCancellationRequested();
            // A HashSet per chunk lets the LINQ Contains be translated into an IN list over just
            // this chunk.
            var chunkAssetIds = chunk.ToHashSet();

            await dc.Set<AssetAttributeChoice>()
               .Where(it => it.AssetId != null && chunkAssetIds.Contains(it.AssetId.Value))
               .ExecuteDeleteWithBackoffAsync(ct);
            await dc.Set<AssetAttributeDouble>()
               .Where(it => it.AssetId != null && chunkAssetIds.Contains(it.AssetId.Value))
               .ExecuteDeleteWithBackoffAsync(ct);
            await dc.Set<AssetAttributeFile>()
               .Where(it => it.AssetId != null && chunkAssetIds.Contains(it.AssetId.Value))
               .ExecuteDeleteWithBackoffAsync(ct);
            await dc.Set<AssetAttributeLong>()
               .Where(it => it.AssetId != null && chunkAssetIds.Contains(it.AssetId.Value))
               .ExecuteDeleteWithBackoffAsync(ct);
            await dc.Set<AssetAttributeString>()
               .Where(it => it.AssetId != null && chunkAssetIds.Contains(it.AssetId.Value))
               .ExecuteDeleteWithBackoffAsync(ct);
            await dc.Set<AssetAttributeDatetime>()
               .Where(it => it.AssetId != null && chunkAssetIds.Contains(it.AssetId.Value))
               .ExecuteDeleteWithBackoffAsync(ct);
            // AssetContract.AssetId is compared without a null check, unlike the attribute tables
            // whose AssetId is nullable.
            await dc.Set<AssetContract>()
               .Where(it => chunkAssetIds.Contains(it.AssetId))
               .ExecuteDeleteWithBackoffAsync(ct);
         }
      }

      // ExecuteDelete-style calls do not go through the change tracker, so SaveChangesAsync here
      // only flushes changes already tracked on the context before the commit.
      await dc.SaveChangesAsync(ct);
      await tx.CommitAsync(ct);
   }

   /// <summary>
   /// Clears device attributes and contracts, and optionally state update records, for the given
   /// devices; unlike the asset remover it opens no transaction, so each chunk's deletes stand on
   /// their own.
   /// </summary>
   public static async Task RemoveDeviceRelationsAsync(this DbContext dc,
                                                       ICollection<Device_MDTO> devices,
                                                       bool removeStateUpdates,
                                                       CancellationToken ct = default)
   {
      ArgumentNullException.ThrowIfNull(dc, nameof(dc));
      ArgumentNullException.ThrowIfNull(devices, nameof(devices));

      // Same selection as for assets: only non-ReferenceOnly DTOs, by their Id taken as SyncId.
      var deviceSyncIds = devices.Where(it => !it.ReferenceOnly).Select(it => it.Id).ToHashSet();
      if (deviceSyncIds.Count == 0) return;

      var localDeviceIds = await ResolveLocalDeviceIdsForSyncIdsAsync(dc, deviceSyncIds, ct);
      if (localDeviceIds.Count == 0) return;

      // Both branches end in the chunked DeleteDeviceRelationsAsync; the DataContext check only
      // changes the static type of the argument passed.
      if (dc is DataContext dataContext && localDeviceIds.Count > AppConstants.SqliteInChunkSize)
      {
         await DeleteDeviceRelationsAsync(dataContext, localDeviceIds, removeStateUpdates, ct);
         return;
      }
      // Also reached when dc is not a DataContext, in which case the set may be larger than one
      // chunk; DeleteDeviceRelationsAsync chunks it anyway.
      await DeleteDeviceRelationsAsync(dc, localDeviceIds, removeStateUpdates, ct);
   }

   /// <summary>
   /// Removes only the six DeviceAttribute* tables, leaving DeviceContract rows in place, so it can
   /// be paired with RemoveDeviceContractRelationsAsync or used alone.
   /// </summary>
   public static async Task RemoveDeviceCustomFieldRelationsAsync(this DbContext dc,
                                                                  ICollection<Device_MDTO> devices,
                                                                  CancellationToken ct = default)
   {
      ArgumentNullException.ThrowIfNull(dc, nameof(dc));
      ArgumentNullException.ThrowIfNull(devices, nameof(devices));

      var deviceSyncIds = devices.Where(it => !it.ReferenceOnly).Select(it => it.Id).ToHashSet();
      if (deviceSyncIds.Count == 0) return;

      var localDeviceIds = await ResolveLocalDeviceIdsForSyncIdsAsync(dc, deviceSyncIds, ct);
      if (localDeviceIds.Count == 0) return;

      // On a DataContext with more ids than one chunk, the six deletes join a temp table of the
      // local ids and the method returns before the unchunked queries below.
      if (dc is DataContext dataContext && localDeviceIds.Count > AppConstants.SqliteInChunkSize)
      {
         await using var deviceScope = await dataContext.CreateTempTableScopeAsync("TempDelete_DeviceCustomFieldRelationIds", localDeviceIds, ct);
         await deviceScope.DeleteViaJoinAsync<DeviceAttributeChoice>(dataContext, "DeviceId", ct);
         await deviceScope.DeleteViaJoinAsync<DeviceAttributeDouble>(dataContext, "DeviceId", ct);
         await deviceScope.DeleteViaJoinAsync<DeviceAttributeFile>(dataContext, "DeviceId", ct);
         await deviceScope.DeleteViaJoinAsync<DeviceAttributeLong>(dataContext, "DeviceId", ct);
         await deviceScope.DeleteViaJoinAsync<DeviceAttributeString>(dataContext, "DeviceId", ct);
         await deviceScope.DeleteViaJoinAsync<DeviceAttributeDatetime>(dataContext, "DeviceId", ct);
         return;
      }

      // These queries are not chunked; on a DataContext the set has at most SqliteInChunkSize ids
      // here, but on another context the whole set goes into each IN list.
      await dc.Set<DeviceAttributeChoice>()
         .Where(it => it.DeviceId != null && localDeviceIds.Contains(it.DeviceId.Value))
         .ExecuteDeleteWithBackoffAsync(ct);
      await dc.Set<DeviceAttributeDouble>()
         .Where(it => it.DeviceId != null && localDeviceIds.Contains(it.DeviceId.Value))
         .ExecuteDeleteWithBackoffAsync(ct);
      await dc.Set<DeviceAttributeFile>()
         .Where(it => it.DeviceId != null && localDeviceIds.Contains(it.DeviceId.Value))
         .ExecuteDeleteWithBackoffAsync(ct);
      await dc.Set<DeviceAttributeLong>()
         .Where(it => it.DeviceId != null && localDeviceIds.Contains(it.DeviceId.Value))
         .ExecuteDeleteWithBackoffAsync(ct);
      await dc.Set<DeviceAttributeString>()
         .Where(it => it.DeviceId != null && localDeviceIds.Contains(it.DeviceId.Value))
         .ExecuteDeleteWithBackoffAsync(ct);
      await dc.Set<DeviceAttributeDatetime>()
         .Where(it => it.DeviceId != null && localDeviceIds.Contains(it.DeviceId.Value))
         .ExecuteDeleteWithBackoffAsync(ct);
   }

   /// <summary>
   /// Removes only DeviceContract rows for the given devices, without touching attributes or state
   /// updates.
   /// </summary>
   public static async Task RemoveDeviceContractRelationsAsync(this DbContext dc,
                                                               ICollection<Device_MDTO> devices,
                                                               CancellationToken ct = default)
   {
      ArgumentNullException.ThrowIfNull(dc, nameof(dc));
      ArgumentNullException.ThrowIfNull(devices, nameof(devices));

      var deviceSyncIds = devices.Where(it => !it.ReferenceOnly).Select(it => it.Id).ToHashSet();
      if (deviceSyncIds.Count == 0) return;

      var localDeviceIds = await ResolveLocalDeviceIdsForSyncIdsAsync(dc, deviceSyncIds, ct);
      if (localDeviceIds.Count == 0) return;

      // Same split as the custom-field remover: temp-table join for large sets on a DataContext,
      // otherwise one direct query.
      if (dc is DataContext dataContext && localDeviceIds.Count > AppConstants.SqliteInChunkSize)
      {
         await using var deviceScope = await dataContext.CreateTempTableScopeAsync("TempDelete_DeviceContractRelationIds", localDeviceIds, ct);
         await deviceScope.DeleteViaJoinAsync<DeviceContract>(dataContext, "DeviceId", ct);
         return;
      }

      // DeviceContract.DeviceId is non-nullable, so no null check is needed before Contains.
      await dc.Set<DeviceContract>()
         .Where(it => localDeviceIds.Contains(it.DeviceId))
         .ExecuteDeleteWithBackoffAsync(ct);
   }

   /// <summary>
   /// Maps device sync ids to local Device.Id values; a sync id with no local row contributes
   /// nothing, and the returned set has no duplicates.
   /// </summary>
   static async Task<HashSet<long>> ResolveLocalDeviceIdsForSyncIdsAsync(DbContext dc,
                                                                         HashSet<long> deviceSyncIds,
                                                                         CancellationToken ct)
   {
      // For large sets on a DataContext, the sync ids go into a temp table and QueryColumnAsync
      // reads Device.Id where Device.SyncId matches, all in one statement.
      if (dc is DataContext dataContext && deviceSyncIds.Count > AppConstants.SqliteInChunkSize)
      {
         await using var syncScope = await dataContext.CreateTempTableScopeAsync("TempSelect_DeviceSyncIds", deviceSyncIds, ct);
         // The arguments name the Device table, the column to return and the column matched
         // against the temp table.
         var localDeviceIdValues = await syncScope.QueryColumnAsync<long>("Device", "Id", "SyncId", ct);
         return localDeviceIdValues.ToHashSet();
      }

      // Fallback path: one SELECT per chunk of sync ids, with the results merged.
      var localDeviceIds = new HashSet<long>();
      foreach (var chunk in deviceSyncIds.Chunk(AppConstants.SqliteInChunkSize))
      {
         ct.ThrowIfCancellationRequested();

         var chunkSyncIds = chunk.ToHashSet();
         var ids = await dc.Set<Device>()
            .Where(it => it.SyncId != null && chunkSyncIds.Contains(it.SyncId.Value))
            .Select(it => it.Id)
            .ToListAsync(ct);

         // UnionWith merges the chunk results, so the final set holds each local id once even if
         // several rows share a SyncId.
         localDeviceIds.UnionWith(ids);
      }
      return localDeviceIds;
   }

   /// <summary>
   /// Same logic as the device resolver, applied to the Asset table and Asset.SyncId, with its own
   /// temp table name.
   /// </summary>
   static async Task<HashSet<long>> ResolveLocalAssetIdsForSyncIdsAsync(DbContext dc,
                                                                        HashSet<long> assetSyncIds,
                                                                        CancellationToken ct)
   {
      if (dc is DataContext dataContext && assetSyncIds.Count > AppConstants.SqliteInChunkSize)
      {
         await using var syncScope = await dataContext.CreateTempTableScopeAsync("TempSelect_AssetSyncIds", assetSyncIds, ct);
         var localAssetIdValues = await syncScope.QueryColumnAsync<long>("Asset", "Id", "SyncId", ct);
         return localAssetIdValues.ToHashSet();
      }

      var localAssetIds = new HashSet<long>();
      foreach (var chunk in assetSyncIds.Chunk(AppConstants.SqliteInChunkSize))
      {
         ct.ThrowIfCancellationRequested();

         var chunkSyncIds = chunk.ToHashSet();
         var ids = await dc.Set<Asset>()
            .Where(it => it.SyncId != null && chunkSyncIds.Contains(it.SyncId.Value))
            .Select(it => it.Id)
            .ToListAsync(ct);

         localAssetIds.UnionWith(ids);
      }
      return localAssetIds;
   }

   /// <summary>
   /// Chunks the local device ids and, per chunk, deletes six attribute tables and DeviceContract,
   /// plus refreshable state updates when asked; there is no temp-table path here.
   /// </summary>
   static async Task DeleteDeviceRelationsAsync(DbContext dc,
                                                ICollection<long> localDeviceIds,
                                                bool removeStateUpdates,
                                                CancellationToken ct)
   {
      // Each chunk is finished, state updates included, before the next starts, so a cancellation
      // or failure leaves earlier chunks fully cleared and later ones untouched.
      foreach (var chunk in localDeviceIds.Chunk(AppConstants.SqliteInChunkSize))
      {
         ct.ThrowIfCancellationRequested();

         var chunkDeviceIds = chunk.ToHashSet();
         await dc.Set<DeviceAttributeChoice>()
            .Where(it => it.DeviceId != null && chunkDeviceIds.Contains(it.DeviceId.Value))
            .ExecuteDeleteWithBackoffAsync(ct);
         await dc.Set<DeviceAttributeDouble>()
            .Where(it => it.DeviceId != null && chunkDeviceIds.Contains(it.DeviceId.Value))
            .ExecuteDeleteWithBackoffAsync(ct);
         await dc.Set<DeviceAttributeFile>()
            .Where(it => it.DeviceId != null && chunkDeviceIds.Contains(it.DeviceId.Value))
            .ExecuteDeleteWithBackoffAsync(ct);
         await dc.Set<DeviceAttributeLong>()
            .Where(it => it.DeviceId != null && chunkDeviceIds.Contains(it.DeviceId.Value))
            .ExecuteDeleteWithBackoffAsync(ct);
         await dc.Set<DeviceAttributeString>()
            .Where(it => it.DeviceId != null && chunkDeviceIds.Contains(it.DeviceId.Value))
            .ExecuteDeleteWithBackoffAsync(ct);
         await dc.Set<DeviceAttributeDatetime>()
            .Where(it => it.DeviceId != null && chunkDeviceIds.Contains(it.DeviceId.Value))
            .ExecuteDeleteWithBackoffAsync(ct);
         // DeviceContract.DeviceId is non-nullable and is matched directly.
         await dc.Set<DeviceContract>()
            .Where(it => chunkDeviceIds.Contains(it.DeviceId))
            .ExecuteDeleteWithBackoffAsync(ct);

         // State updates are removed per chunk with the same id subset, so their IN list stays
         // within the chunk size as well.
         if (removeStateUpdates)
            await DeleteRefreshableDeviceStateUpdatesAsync(dc, chunkDeviceIds, ct);
      }
   }

   /// <summary>
   /// Returns the count from ExecuteDeleteWithBackoffAsync, which the caller above discards.
   /// </summary>
   static Task<int> DeleteRefreshableDeviceStateUpdatesAsync(DbContext dc,
                                                             ICollection<long> localDeviceIds,
                                                             CancellationToken ct)
   {
      // A record is deleted only if it has an Update that either has a SyncId or a SyncStatus
      // other than Default; a record whose Update has no SyncId and Default status is kept.
      return dc.Set<DeviceStateUpdateRecord>()
         .Where(it => it.DeviceId != null && localDeviceIds.Contains(it.DeviceId.Value))
         .Where(it => it.UpdateId != null && (it.Update!.SyncId != null || it.Update.SyncStatus != DataSyncStatus.Default))
         .ExecuteDeleteWithBackoffAsync(ct);
   }

   /// <summary>
   /// Clears location attributes and ContractLocation rows, filtering through the Location
   /// navigation's SyncId, so no local-id resolution step is needed.
   /// </summary>
   public static async Task RemoveLocationRelationsAsync(this DbContext dc,
                                                         ICollection<Location_MDTO> locations,
                                                         CancellationToken ct = default)
   {
      ArgumentNullException.ThrowIfNull(dc, nameof(dc));
      ArgumentNullException.ThrowIfNull(locations, nameof(locations));

      // ToArray keeps duplicate sync ids; each chunk is turned into a HashSet below, so duplicates
      // only matter inside a chunk's count.
      var locationSyncIds = locations.Where(it => !it.ReferenceOnly).Select(it => it.Id).ToArray();
      if (locationSyncIds.Length == 0) return;

      foreach (var chunk in locationSyncIds.Chunk(AppConstants.SqliteInChunkSize))
      {
         ct.ThrowIfCancellationRequested();
         var chunkLocationSyncIds = chunk.ToHashSet();

         // The join through Location means rows whose Location has no SyncId never match and are
         // left alone.
         await dc.Set<LocationAttributeChoice>()
            .Where(it => it.Location.SyncId != null && chunkLocationSyncIds.Contains(it.Location.SyncId.Value))
            .ExecuteDeleteWithBackoffAsync(ct);
         await dc.Set<LocationAttributeDouble>()
            .Where(it => it.Location.SyncId != null && chunkLocationSyncIds.Contains(it.Location.SyncId.Value))
            .ExecuteDeleteWithBackoffAsync(ct);
         await dc.Set<LocationAttributeFile>()
            .Where(it => it.Location.SyncId != null && chunkLocationSyncIds.Contains(it.Location.SyncId.Value))
            .ExecuteDeleteWithBackoffAsync(ct);
         await dc.Set<LocationAttributeLong>()
            .Where(it => it.Location.SyncId != null && chunkLocationSyncIds.Contains(it.Location.SyncId.Value))
            .ExecuteDeleteWithBackoffAsync(ct);
         await dc.Set<LocationAttributeString>()
            .Where(it => it.Location.SyncId != null && chunkLocationSyncIds.Contains(it.Location.SyncId.Value))
            .ExecuteDeleteWithBackoffAsync(ct);
         await dc.Set<LocationAttributeDatetime>()
            .Where(it => it.Location.SyncId != null && chunkLocationSyncIds.Contains(it.Location.SyncId.Value))
            .ExecuteDeleteWithBackoffAsync(ct);
         // ContractLocation rows go in the same chunk pass as the attributes, with no transaction
         // around the loop.
         await dc.Set<ContractLocation>()
            .Where(it => it.Location.SyncId != null && chunkLocationSyncIds.Contains(it.Location.SyncId.Value))
            .ExecuteDeleteWithBackoffAsync(ct);
      }
   }

   /// <summary>
   /// Deletes every SRCategoryDeviceType row; the query has no filter.
   /// </summary>
   public static async Task RemoveSrCategoryDeviceTypesAsync(this DbContext dc,
                                                             CancellationToken ct = default)
   {
      ArgumentNullException.ThrowIfNull(dc, nameof(dc));

      await dc.Set<SRCategoryDeviceType>()
         .ExecuteDeleteWithBackoffAsync(ct);
   }

   /// <summary>
   /// The delete below has no Where clause, so every SRCategorySymptom row is targeted, whatever
   /// the dictionary holds.
   /// </summary>
   public static async Task RemoveSrCategorySymptomsAsync(this DbContext dc,
                                                          IDictionary<string, IList<IModelId>> entities,
                                                          CancellationToken ct = default)
   {
      ArgumentNullException.ThrowIfNull(dc, nameof(dc));

      await dc.Set<SRCategorySymptom>()
         .ExecuteDeleteWithBackoffAsync(ct);
   }

   /// <summary>
   /// Resolves SR sync ids to local ids, then clears all their SR relation rows in one transaction
   /// with a SaveChangesAsync before commit.
   /// </summary>
   public static async Task RemoveAllSrRelationsBySyncIdsAsync(this DbContext dc,
                                                               ICollection<long> caseSyncIds,
                                                               CancellationToken ct = default)
   {
      ArgumentNullException.ThrowIfNull(dc, nameof(dc));
      // A null or empty id collection returns at once, before any query or transaction.
      if (caseSyncIds == null || caseSyncIds.Count == 0) return;

      var casePersistenceIds = await ResolveLocalSrIdsForSyncIdsAsync(dc, caseSyncIds, ct);
      if (casePersistenceIds.Count == 0) return;

      // The transaction covers every chunk deleted by DeleteAllSrRelationsAsync, so cancelling
      // mid-way leaves none of them committed.
      await using var tx = await dc.BeginTransactionAsync(ct);
      await DeleteAllSrRelationsAsync(dc, casePersistenceIds, ct);
      await dc.SaveChangesAsync(ct);
      await tx.CommitAsync(ct);
   }

   /// <summary>
   /// Server-result entry point: takes the non-reference SR ids from the response and hands them to
   /// RemoveAllSrRelationsBySyncIdsAsync.
   /// </summary>
   public static async Task RemoveAllSrRelationsAsync(this HttpResult<MobileListResult<SR_MDTO>> httpResult,
                                                      DbContext dc,
                                                      CancellationToken ct = default)
   {
      ArgumentNullException.ThrowIfNull(httpResult, nameof(httpResult));
      ArgumentNullException.ThrowIfNull(dc, nameof(dc));

      // GetNonReferenceIds returns an empty list for a missing payload, which the called method
      // then treats as nothing to do.
      var caseSyncIds = httpResult.GetNonReferenceIds();

      await dc.RemoveAllSrRelationsBySyncIdsAsync(caseSyncIds, ct);
   }

   /// <summary>
   /// Clears essential SR relations plus the synced task rows of the work tickets returned under
   /// those SRs, with no transaction around either step.
   /// </summary>
   public static async Task RemoveEssentialSrRelationsAsync(this HttpResult<MobileListResult<SR_MDTO>> httpResult,
                                                            DbContext dc,
                                                            CancellationToken ct = default)
   {
      ArgumentNullException.ThrowIfNull(httpResult, nameof(httpResult));
      ArgumentNullException.ThrowIfNull(dc, nameof(dc));

      var caseSyncIds = httpResult.GetNonReferenceIds();

      // An empty id list skips SR id resolution and the work-ticket step as well.
      if (caseSyncIds.Count == 0) return;

      var casePersistenceIds = await ResolveLocalSrIdsForSyncIdsAsync(dc, caseSyncIds, ct);
      if (casePersistenceIds.Count == 0)
         return;

      // The work ticket ids come from every returned SR's WorkTickets, including ReferenceOnly
      // tickets; SRs with no or empty WorkTickets are skipped, and a null Data yields an empty
      // set.
      var returnedWorkTicketSyncIds = httpResult.Content?.Data?
         .Where(it => it?.WorkTickets?.Count > 0)
         .SelectMany(it => it.WorkTickets)
         .Where(it => it != null)
         .Select(it => it.Id)
         .ToHashSet()
         ?? [];

      // Task rows are deleted before the SR relations; the empty check inside makes this a no-op
      // when no work tickets came back.
      await DeleteReturnedWorkTicketTaskRelationsAsync(dc, returnedWorkTicketSyncIds, ct);
      await DeleteEssentialSrRelationsAsync(dc, casePersistenceIds, ct);
   }

   /// <summary>
   /// Clears WT relations for the work tickets embedded in an SR list; unlike the
   /// essential-relations path, ReferenceOnly tickets are excluded here.
   /// </summary>
   public static async Task RemoveWtRelationsAsync(this HttpResult<MobileListResult<SR_MDTO>> httpResult,
                                                   DbContext dc,
                                                   CancellationToken ct = default)
   {
      ArgumentNullException.ThrowIfNull(httpResult, nameof(httpResult));
      ArgumentNullException.ThrowIfNull(dc, nameof(dc));

      // Null SRs, SRs without work tickets and null tickets all drop out, so only full ticket DTOs
      // supply sync ids.
      var workTicketSyncIds = httpResult.Content?.Data?
         .Where(it => it?.WorkTickets?.Count > 0)
         .SelectMany(it => it.WorkTickets)
         .Where(it => it != null && !it.ReferenceOnly)
         .Select(it => it.Id)
         .ToHashSet()
         ?? [];

      if (workTicketSyncIds.Count == 0) return;
      await dc.DoRemoveWtRelationsAsync(workTicketSyncIds, ct);
   }

   /// <summary>
   /// Direct entry point with sync ids already known; null and empty collections are handled inside
   /// DoRemoveWtRelationsAsync.
   /// </summary>
   public static async Task RemoveWtRelationsBySyncIdsAsync(this DbContext dc,
                                                            ICollection<long> workTicketSyncIds,
                                                            CancellationToken ct = default)
   {
      ArgumentNullException.ThrowIfNull(dc, nameof(dc));
      // Unlike the other entry points there is no null check on the id collection here, since the
      // callee returns on null.
      await dc.DoRemoveWtRelationsAsync(workTicketSyncIds, ct);
   }

   /// <summary>
   /// WT-list overload: same flow as the SR-list version, but the ids come straight from the
   /// returned WT items.
   /// </summary>
   public static async Task RemoveWtRelationsAsync(this HttpResult<MobileListResult<WT_MDTO>> httpResult,
                                                   DbContext dc,
                                                   CancellationToken ct = default)
   {
      ArgumentNullException.ThrowIfNull(httpResult, nameof(httpResult));
      ArgumentNullException.ThrowIfNull(dc, nameof(dc));

      var workTicketSyncIds = httpResult.GetNonReferenceIds();

      if (workTicketSyncIds.Count == 0) return;

      await dc.DoRemoveWtRelationsAsync(workTicketSyncIds, ct);
   }

   /// <summary>
   /// Shared tail of every WT remover: resolve sync ids to local WT ids, then delete WTAssignee and
   /// Activity rows inside one transaction.
   /// </summary>
   static async Task DoRemoveWtRelationsAsync(this DbContext dc,
                                              ICollection<long> workTicketSyncIds,
                                              CancellationToken ct = default)
   {
      // Guards the direct entry point, which passes the collection through unchecked.
      if (workTicketSyncIds == null || workTicketSyncIds.Count == 0) return;

      var workTicketIds = await ResolveLocalWtIdsForSyncIdsAsync(dc, workTicketSyncIds, ct);
      if (workTicketIds.Count == 0) return;

      // The transaction only opens once at least one local WT matched, so callers with no local
      // tickets incur no transaction.
      await using var tx = await dc.BeginTransactionAsync(ct);
      await DeleteWtRelationsAsync(dc, workTicketIds, ct);
      await dc.SaveChangesAsync(ct);
      await tx.CommitAsync(ct);
   }

   /// <summary>
   /// Chunked SyncId lookup on SR; unlike the device and asset resolvers there is no temp-table
   /// branch, so large sets always run as several SELECTs whose results are merged without
   /// duplicates.
   /// </summary>
   static async Task<HashSet<long>> ResolveLocalSrIdsForSyncIdsAsync(DbContext dc,
                                                                     ICollection<long> caseSyncIds,
                                                                     CancellationToken ct)
   {
      var localSrIds = new HashSet<long>();
      foreach (var chunk in caseSyncIds.Chunk(AppConstants.SqliteInChunkSize))
      {
         ct.ThrowIfCancellationRequested();

         var chunkSyncIds = chunk.ToHashSet();
         var ids = await dc.Set<SR>()
            .Where(it => it.SyncId != null && chunkSyncIds.Contains(it.SyncId.Value))
            .Select(it => it.Id)
            .ToListAsync(ct);

         localSrIds.UnionWith(ids);
      }

      return localSrIds;
   }

   /// <summary>
   /// Same chunked lookup as the SR resolver, against WT and WT.SyncId.
   /// </summary>
   static async Task<HashSet<long>> ResolveLocalWtIdsForSyncIdsAsync(DbContext dc,
                                                                     ICollection<long> workTicketSyncIds,
                                                                     CancellationToken ct)
   {
      var localWtIds = new HashSet<long>();
      foreach (var chunk in workTicketSyncIds.Chunk(AppConstants.SqliteInChunkSize))
      {
         ct.ThrowIfCancellationRequested();

         var chunkSyncIds = chunk.ToHashSet();
         var ids = await dc.Set<WT>()
            .Where(it => it.SyncId != null && chunkSyncIds.Contains(it.SyncId.Value))
            .Select(it => it.Id)
            .ToListAsync(ct);

         localWtIds.UnionWith(ids);
      }

      return localWtIds;
   }

   /// <summary>
   /// Works on work ticket sync ids, not local ids, by filtering through the Wt navigation's
   /// SyncId.
   /// </summary>
   static async Task DeleteReturnedWorkTicketTaskRelationsAsync(DbContext dc,
                                                                ICollection<long> workTicketSyncIds,
                                                                CancellationToken ct)
   {
      if (workTicketSyncIds.Count == 0) return;

      foreach (var chunk in workTicketSyncIds.Chunk(AppConstants.SqliteInChunkSize))
      {
         ct.ThrowIfCancellationRequested();
         var chunkWorkTicketSyncIds = chunk.ToHashSet();
         // TaskWT rows are deleted only if they have a SyncId or a non-Default SyncStatus; a row
         // with no SyncId and Default status survives.
         await dc.Set<TaskWT>()
            .Where(it => it.Wt.SyncId != null && chunkWorkTicketSyncIds.Contains(it.Wt.SyncId.Value))
            .Where(it => it.SyncId != null || it.SyncStatus != DataSyncStatus.Default)
            .ExecuteDeleteWithBackoffAsync(ct);
         // WTFormTask needs both a non-null WtId and a ticket SyncId to match, then the same
         // SyncId-or-status rule as TaskWT.
         await dc.Set<WTFormTask>()
            .Where(it => it.WtId != null && it.Wt.SyncId != null && chunkWorkTicketSyncIds.Contains(it.Wt.SyncId.Value))
            .Where(it => it.SyncId != null || it.SyncStatus != DataSyncStatus.Default)
            .ExecuteDeleteWithBackoffAsync(ct);
      }
   }

   /// <summary>
   /// Chunks local WT ids and, per chunk, deletes WTAssignee then Activity rows tied to them by the
   /// nullable WtId.
   /// </summary>
   static async Task DeleteWtRelationsAsync(DbContext dc,
                                            ICollection<long> workTicketIds,
                                            CancellationToken ct)
   {
      foreach (var chunk in workTicketIds.Chunk(AppConstants.SqliteInChunkSize))
      {
         ct.ThrowIfCancellationRequested();
         var chunkWorkTicketIds = chunk.ToHashSet();
         await dc.Set<WTAssignee>()
            .Where(it => it.WtId != null && chunkWorkTicketIds.Contains(it.WtId.Value))
            .ExecuteDeleteWithBackoffAsync(ct);
         await dc.Set<Activity>()
            .Where(it => it.WtId != null && chunkWorkTicketIds.Contains(it.WtId.Value))
            .ExecuteDeleteWithBackoffAsync(ct);
      }
   }

   /// <summary>
   /// Runs the per-chunk SR delete over every chunk; the transaction is supplied by
   /// RemoveAllSrRelationsBySyncIdsAsync.
   /// </summary>
   static async Task DeleteAllSrRelationsAsync(DbContext dc,
                                               ICollection<long> casePersistenceIds,
                                               CancellationToken ct)
   {
      foreach (var chunk in casePersistenceIds.Chunk(AppConstants.SqliteInChunkSize))
      {
         ct.ThrowIfCancellationRequested();
         var chunkCasePersistenceIds = chunk.ToHashSet();
         await dc.DeleteEssentialSrRelationsForChunkAsync(chunkCasePersistenceIds, ct);
      }
   }

   /// <summary>
   /// Same chunk loop as DeleteAllSrRelationsAsync, called from the essential-relations path
   /// without a transaction.
   /// </summary>
   static async Task DeleteEssentialSrRelationsAsync(DbContext dc,
                                                     ICollection<long> casePersistenceIds,
                                                     CancellationToken ct)
   {
      foreach (var chunk in casePersistenceIds.Chunk(AppConstants.SqliteInChunkSize))
      {
         ct.ThrowIfCancellationRequested();
         var chunkCasePersistenceIds = chunk.ToHashSet();
         await dc.DeleteEssentialSrRelationsForChunkAsync(chunkCasePersistenceIds, ct);
      }
   }

   /// <summary>
   /// Deletes, for one chunk of local SR ids, the DeviceIssue, SRSymptom, SRAssignee,
   /// SRSubscriptionMobile and six SR attribute tables; the set must already be within the chunk
   /// size since it becomes a single IN list.
   /// </summary>
   static async Task DeleteEssentialSrRelationsForChunkAsync(this DbContext dc,
                                                             ISet<long> casePersistenceIds,
                                                             CancellationToken ct)
   {
      // DeviceIssue.SrId and SRSubscriptionMobile.SrId are matched without a null check, while the
      // other tables' SrId is nullable and checked first.
      await dc.Set<DeviceIssue>()
         .Where(deviceIssue => casePersistenceIds.Contains(deviceIssue.SrId))
         .ExecuteDeleteWithBackoffAsync(ct);

      await dc.Set<SRSymptom>()
         .Where(srSymptom => srSymptom.SrId != null && casePersistenceIds.Contains(srSymptom.SrId.Value))
         .ExecuteDeleteWithBackoffAsync(ct);

      await dc.Set<SRAssignee>()
         .Where(srAssignee => srAssignee.SrId != null && casePersistenceIds.Contains(srAssignee.SrId.Value))
         .ExecuteDeleteWithBackoffAsync(ct);

      await dc.Set<SRSubscriptionMobile>()
         .Where(srSubscriptionMobile => casePersistenceIds.Contains(srSubscriptionMobile.SrId))
         .ExecuteDeleteWithBackoffAsync(ct);

      await dc.Set<SRAttributeChoice>()
         .Where(it => it.SrId != null && casePersistenceIds.Contains(it.SrId.Value))
         .ExecuteDeleteWithBackoffAsync(ct);
      await dc.Set<SRAttributeDouble>()
         .Where(it => it.SrId != null && casePersistenceIds.Contains(it.SrId.Value))
         .ExecuteDeleteWithBackoffAsync(ct);
      await dc.Set<SRAttributeFile>()
         .Where(it => it.SrId != null && casePersistenceIds.Contains(it.SrId.Value))
         .ExecuteDeleteWithBackoffAsync(ct);
      await dc.Set<SRAttributeLong>()
         .Where(it => it.SrId != null && casePersistenceIds.Contains(it.SrId.Value))
         .ExecuteDeleteWithBackoffAsync(ct);
      await dc.Set<SRAttributeString>()
         .Where(it => it.SrId != null && casePersistenceIds.Contains(it.SrId.Value))
         .ExecuteDeleteWithBackoffAsync(ct);
      await dc.Set<SRAttributeDatetime>()
         .Where(it => it.SrId != null && casePersistenceIds.Contains(it.SrId.Value))
         .ExecuteDeleteWithBackoffAsync(ct);
   }
}
