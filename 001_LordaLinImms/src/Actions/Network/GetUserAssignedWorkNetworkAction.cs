/*
 * Downloads the SR, WT, asset and activity lists assigned to one user, imports them into the local
 * DataContext, and deletes local rows that are still assigned to that user but missing from the
 * server's lists. Callers run FetchData and then ProcessData, because FetchData stores the client
 * and the activity start date that ProcessData reads. When the streaming JSON branch is on and the
 * client uses JsonDtoSerializer, FetchData sends no requests and ProcessData streams each list in
 * chunks, running one import per chunk. Otherwise FetchData keeps the four full HTTP results in
 * fields and ProcessData imports them in one pass. If a streaming failure is accepted for
 * fallback, ProcessData switches to the full-list path with the stored client.
 */
using System.Diagnostics;
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Extensions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions.Network;

/// <summary>
/// Represents a network action that retrieves user assigned work from the server, including cases and work
/// tickets.
/// </summary>
/// <remarks>This action fetches user assigned service requests and work tickets, then imports them into the local
/// database. It must be used in two steps: first fetching data, then processing/importing data.</remarks>
public class GetUserAssignedWorkNetworkAction : AbstractTwoStepNetworkAction
{
   #region Members ---------------------------------------------------------------------------------------------------

   /// <summary>
   /// Full-list responses kept between FetchData and ProcessData on the non-streaming path.
   /// ProcessTraditionalDataAsync throws if any of them is still null, and it sets all four back to
   /// null once the import is built. Dispose releases any that remain.
   /// </summary>
   private HttpResult<MobileListResult<SR_MDTO>>?  caseResult;
   private HttpResult<MobileListResult<WT_MDTO>>? workTicketResult;
   private HttpResult<MobileListResult<Asset_MDTO>>? assetResult;
   private HttpResult<MobileListResult<Activity_DTO>>? activitiesResult;
   /// <summary>
   /// Set by FetchData and read by CanUseStreamingImport, by the streaming methods and by the
   /// fallback. Until FetchData runs it is null, so streaming is never chosen before then.
   /// </summary>
   private ImmsClient? client;
   /// <summary>
   /// Local midnight fourteen days before FetchData ran. Both activity requests convert it with new
   /// DateTimeOffset, which uses the local offset for a local DateTime, and then send Unix
   /// milliseconds.
   /// </summary>
   private DateTime activitiesStartDate;

   #endregion


   #region Properties ------------------------------------------------------------------------------------------------

   /// <summary>
   /// Retrieves the server id of the user for which assigned work should be retrieved.
   /// </summary>
   /// <remarks> 
   /// The UserId property is required and must be set during initialization via object initializer. 
   /// </remarks>
   public required long UserId { get; init; }

   /// <summary>
   /// Restrict results to cases in the user's schedule window (<c>from</c>/<c>to</c> on the server).
   /// </summary>
   public bool UseSchedulingWindow { get; init; }

   /// <summary>
   /// When set, requests use <c>updatedAfter</c> for incremental / delta queries.
   /// </summary>
   public long? UpdatedAfter { get; set; }

   /// <summary>
   /// Optional progress reporter for UI feedback.
   /// </summary>
   public IProgress<ProgressUpdate>? Progress { get; init; }

   #endregion

   #region Methods ---------------------------------------------------------------------------------------------------

   /// <summary>
   /// First step. It stores the client and the activity window and reports progress. On the
   /// streaming path it returns without any request, which leaves all network work to ProcessData.
   /// </summary>
   public override async Task FetchData(ImmsClient client, CancellationToken ct = default)
   {
      ArgumentNullException.ThrowIfNull(client);

      this.client = client;
      // Activities, unlike the other lists, are always requested from this date with no
      // updatedAfter, so each sync reads the last fourteen days of activities again.
      activitiesStartDate = DateTime.Today.AddDays(-14);
      ct.ThrowIfCancellationRequested();
      Progress?.Report(new ProgressUpdate { Message = AppResources.LoadingAssignedWork });
      if (CanUseStreamingImport())
      {
         return;
      }

      await FetchTraditionalDataAsync(client, ct);
   }

   /// <summary>
   /// Second step. FetchData must have run first: both paths read the stored client, and the
   /// full-list path also needs the four result fields.
   /// </summary>
   public override async Task ProcessData(DataContext dc, CancellationToken ct = default)
   {
      ArgumentNullException.ThrowIfNull(dc);

      // The check is made again here because FetchData stored no data on the streaming path.
      if (CanUseStreamingImport())
      {
         try
         {
            await ProcessStreamingDataAsync(dc, ct);
            return;
         }
         catch (Exception ex) when (StreamingImportHelper.ShouldFallbackToNonStreaming(ex, ct))
         {
            // Only exceptions that the helper accepts for this token reach this handler; all
            // others propagate. Chunks flushed before the failure have already gone through
            // RunImport, and the full lists are then fetched and imported over them.
            Logger.LogWarning(ex, "Streaming fetch failed, falling back to non-streaming");
            await FetchTraditionalDataAsync(client!, ct);
         }
      }

      // Reached when streaming is off, and also after a fallback fetch has filled the result
      // fields.
      await ProcessTraditionalDataAsync(dc, ct);
   }

   /// <summary>
   /// Only managed disposal releases the HTTP results. After ProcessTraditionalDataAsync has run,
   /// the fields are null and nothing is left to dispose.
   /// </summary>
   protected override void Dispose(bool disposing)
   {
      if (!disposing) return;

      caseResult?.Dispose();
      workTicketResult?.Dispose();
      assetResult?.Dispose();
      activitiesResult?.Dispose();
   }

   #endregion

   #region Private methods -------------------------------------------------------------------------------------------

   /// <summary>
   /// True only when the branch flag is on and the stored client serializes with JsonDtoSerializer.
   /// A null client gives false.
   /// </summary>
   private bool CanUseStreamingImport()
   {
      return BranchBehaviors.IsUsingStreamingJsonImport && client?.DtoSerializer is JsonDtoSerializer;
   }

   /// <summary>
   /// Sends the four requests one after another, awaiting each before the next, and stores every
   /// response in its field for ProcessTraditionalDataAsync. Cases and work tickets pass
   /// UpdatedAfter for delta queries. Assets are requested without a status filter, and activities
   /// from activitiesStartDate without updatedAfter.
   /// </summary>
   private async Task FetchTraditionalDataAsync(ImmsClient client, CancellationToken ct)
   {
      caseResult = await client.User.ServiceRequests(UserId,
                                                     includeWT: true,
                                                     includeCustomer: true,
                                                     useSchedulingWindow: UseSchedulingWindow,
                                                     referenceOnly: false,
                                                     fromDate: null,
                                                     updatedAfter: UpdatedAfter,
                                                     toDate: null,
                                                     dedupeIncompleteSrForAnonymized: false,
                                                     useSrAssignee: true,
                                                     ct: ct);
      // includeUnassigned is true here and in the streaming request, so the list can hold work
      // tickets without an assignee. The delete step only removes local rows that are assigned to
      // UserId or led by that user.
      workTicketResult = await client.User.WorkTickets(UserId, startDate: null, endDate: null, locationId: null, updatedAfter: UpdatedAfter, includeUnassigned: true, ct: ct);
      assetResult = await client.User.Assets(UserId, status: null, ct: ct);
      activitiesResult = await client.User.Activities(UserId, startDate: new DateTimeOffset(activitiesStartDate).ToUnixTimeMilliseconds(), updatedAfter: null, useSrAssignee: true, ct: ct);
   }

   /// <summary>
   /// Imports the full lists stored by FetchTraditionalDataAsync, which must have run first. A null
   /// result raises InvalidOperationException naming its field.
   /// </summary>
   private async Task ProcessTraditionalDataAsync(DataContext dc, CancellationToken ct)
   {
      if (caseResult is null)
      {
         throw new InvalidOperationException("caseResult");
      }

      if (workTicketResult is null)
      {
         throw new InvalidOperationException("workTicketResult");
      }

      if (assetResult is null)
      {
         throw new InvalidOperationException("assetResult");
      }

      if (activitiesResult is null)
      {
         throw new InvalidOperationException("activitiesResult");
      }

      // Cancellation is checked only here. Every later step gets CancellationToken.None, so once
      // relation cleanup starts, the deletes, the save and the import run to completion even if ct
      // is cancelled.
      ct.ThrowIfCancellationRequested();
      var emptyCancellationToken = CancellationToken.None;
      // A missing Content or Data becomes an empty list. An empty response then imports nothing
      // but still reaches the delete steps below.
      var caseData = caseResult.Content?.Data ?? [];
      var workTicketData = workTicketResult.Content?.Data ?? [];
      var assetData = assetResult.Content?.Data ?? [];
      var activityData = activitiesResult.Content?.Data ?? [];

      var stepWatch = Stopwatch.StartNew();

      Progress?.Report(new ProgressUpdate { Message = AppResources.ProcessingAssignedWork });
      // Relation cleanup for the incoming SR and WT payloads runs before deletion and import, so
      // the import below starts from the relations carried in the payload.
      await caseResult.RemoveAllSrRelationsAsync(dc, emptyCancellationToken);
      await caseResult.RemoveWtRelationsAsync(dc!, emptyCancellationToken);
      await workTicketResult.RemoveWtRelationsAsync(dc!, emptyCancellationToken);
      // Inside this call, delete reconciliation is skipped when either response has no Ids list.
      await DeleteNoLongerUserAssignedCasesAndWorkTicketsAsync(dc, caseResult, workTicketResult, emptyCancellationToken);

      // Asset relations and unassigned assets are handled after cases and work tickets. A single
      // SaveChangesAsync then persists the pending changes from these steps before the import is
      // built.
      await dc.RemoveAssetRelationsAsync(assetData, emptyCancellationToken);
      await DeleteNoLongerUserAssignedAssetsAsync(dc, assetResult, emptyCancellationToken);
      await dc.SaveChangesAsync(emptyCancellationToken);

      Progress?.Report(new ProgressUpdate { Message = AppResources.ImportingAssignedWork });
      Logger.LogInformation("Importing data ...");
      stepWatch.Restart();
      // All four lists go into one builder. The timings logged around AddRange and Build measure
      // adding and building separately.
      var importBuilder = DataImport.NewDataModelImport(dc);
      importBuilder.AddRange(caseData, emptyCancellationToken)
          .AddRange(workTicketData, emptyCancellationToken)
          .AddRange(assetData, emptyCancellationToken)
          .AddRange(activityData, emptyCancellationToken);
      Logger.LogInformation("Data import completed. Time Elapsed: {Elapsed}", stepWatch.Elapsed);
      stepWatch.Restart();

      var import = importBuilder.Build(emptyCancellationToken);
      Logger.LogInformation("Import created. Elapsed: {Elapsed}", stepWatch.Elapsed);

      // The results are dropped before RunImport, so the action no longer holds the downloaded
      // responses. A second ProcessData call on this path would throw at the null checks above.
      caseResult = null;
      workTicketResult = null;
      assetResult = null;
      activitiesResult = null;

      Progress?.Report(new ProgressUpdate { Message = AppResources.SavingAssignedWork });
      await import.RunImport(dc, emptyCancellationToken);
   }

   /// <summary>
   /// Streams each list from the server in chunks, importing while it reads, and reconciles
   /// deletions from the ids collected during streaming. The order is: cases, work tickets, case
   /// and work-ticket deletion, assets, asset deletion, activities.
   /// </summary>
   private async Task ProcessStreamingDataAsync(DataContext dc, CancellationToken ct)
   {
      ArgumentNullException.ThrowIfNull(client);
      ct.ThrowIfCancellationRequested();
      var stepWatch = Stopwatch.StartNew();
      // Every streamed list flushes an import after this many items. For example, with a resolved
      // size of 10,000 and 25,000 cases, flushes happen at items 10,000 and 20,000 inside the
      // callback, and the last 5,000 go in the final flush.
      var chunkSize = StreamingImportHelper.ResolveChunkSize(BranchBehaviors.ImportChunkSize, 10_000, nameof(GetUserAssignedWorkNetworkAction));

      var returnedCaseIds = new HashSet<long>();
      var returnedWorkTicketIds = new HashSet<long>();
      var returnedAssetIds = new HashSet<long>();
      // Non-reference WT ids nested in SR payloads, gathered over the whole case stream. The
      // delete step keeps these work tickets even if the work-ticket stream left them out.
      var casePayloadWorkTicketIds = new HashSet<long>();
      // Passed to the streaming helper. Its IdsPropertySeen flag decides below whether deletion
      // runs.
      var caseStreamMetadata = new JsonDtoSerializer.MobileListStreamMetadata();
      var workTicketStreamMetadata = new JsonDtoSerializer.MobileListStreamMetadata();
      var totalChanges = 0;

      Progress?.Report(new ProgressUpdate { Message = AppResources.ProcessingAssignedWork });
      Progress?.Report(new ProgressUpdate { Message = AppResources.ImportingAssignedWork });

      totalChanges += await StreamAssignedCasesAsync(dc,
                                                     chunkSize,
                                                     returnedCaseIds,
                                                     casePayloadWorkTicketIds,
                                                     caseStreamMetadata,
                                                     ct);
      totalChanges += await StreamAssignedWorkTicketsAsync(dc,
                                                           chunkSize,
                                                           returnedWorkTicketIds,
                                                           workTicketStreamMetadata,
                                                           ct);

      // Deletion needs the complete server id sets. If either stream lacked the ids property, an
      // empty or partial returned set would mark assigned rows for deletion, so reconciliation is
      // skipped and only a warning is logged.
      if (caseStreamMetadata.IdsPropertySeen && workTicketStreamMetadata.IdsPropertySeen)
      {
         await DeleteNoLongerUserAssignedCasesAndWorkTicketsAsync(dc, returnedCaseIds, returnedWorkTicketIds, casePayloadWorkTicketIds, CancellationToken.None);
      }
      else
      {
         Logger.LogWarning(
                           "{TypeName} skipping assigned work delete reconciliation because streamed response ids were missing. Cases ids seen: {CasesIdsSeen}, WorkTickets ids seen: {WorkTicketsIdsSeen}",
                           nameof(GetUserAssignedWorkNetworkAction),
                           caseStreamMetadata.IdsPropertySeen,
                           workTicketStreamMetadata.IdsPropertySeen);
      }

      totalChanges += await StreamAssignedAssetsAsync(dc, chunkSize, returnedAssetIds, ct);
      // Unlike cases, asset deletion runs in every case and uses the ids gathered in the item
      // callback. An asset stream that returns nothing therefore deletes every local asset that
      // has a sync id and is assigned to UserId.
      await DeleteNoLongerUserAssignedAssetsAsync(dc, returnedAssetIds, CancellationToken.None);

      // Activities are imported but never reconciled for deletion.
      totalChanges += await StreamAssignedActivitiesAsync(dc, chunkSize, ct);

      Progress?.Report(new ProgressUpdate { Message = AppResources.SavingAssignedWork });
      Logger.LogInformation(
                            "Streaming imports completed. Changes: {Changes}. Elapsed: {Elapsed}",
                            totalChanges,
                            stepWatch.Elapsed);
   }

   /// <summary>
   /// Streams the user's SR list into chunked targeted imports. It collects the returned case ids,
   /// the nested WT ids and the stream metadata for the caller, and returns the sum of changes
   /// reported by each chunk's RunImport.
   /// </summary>
   private async Task<int> StreamAssignedCasesAsync(DataContext dc,
                                                    int chunkSize,
                                                    ISet<long> returnedCaseIds,
                                                    ISet<long> casePayloadWorkTicketIds,
                                                    JsonDtoSerializer.MobileListStreamMetadata metadata,
                                                    CancellationToken ct)
   {
      var currentChunkCaseSyncIds = new HashSet<long>();
      // Sync ids whose relations an earlier chunk already cleared. This stops a repeated id from
      // having its relations removed again after an earlier chunk imported them.
      var cleanedCaseSyncIds = new HashSet<long>();
      var currentChunkWorkTicketSyncIds = new HashSet<long>();
      var cleanedWorkTicketSyncIds = new HashSet<long>();
      var importBuilder = DataImport.NewTargetedDataModelImport(dc, "assigned-work case import");
      var currentChunkCount = 0;
      var totalChanges = 0;
      var emptyCancellationToken = CancellationToken.None;

      // Local function that shares the enclosing locals. A count of zero means nothing was added
      // since the last flush, so the final call after the stream does nothing when the last item
      // already triggered a flush.
      async Task FlushChunkAsync()
      {
         if (currentChunkCount == 0)
         {
            return;
         }

         // HashSet.Add returns false for ids already present, so the filter keeps only ids not
         // cleaned before, and ToHashSet runs it now. For example, chunk one {5, 6} followed by
         // chunk two {6, 7} cleans only {7} in chunk two. Building the set now also detaches it
         // from the per-chunk set cleared below.
         var caseSyncIdsToClean = currentChunkCaseSyncIds.Where(id => cleanedCaseSyncIds.Add(id)).ToHashSet();
         var workTicketSyncIdsToClean = currentChunkWorkTicketSyncIds.Where(id => cleanedWorkTicketSyncIds.Add(id)).ToHashSet();
         // The removal is registered through RunBeforeImport, so it is tied to this chunk's import
         // and runs before that import.
         var import = importBuilder.RunBeforeImport(async (dc2, ct2) =>
                                                    {
                                                       await dc2.RemoveAllSrRelationsBySyncIdsAsync(caseSyncIdsToClean, ct2);
                                                       await dc2.RemoveWtRelationsBySyncIdsAsync(workTicketSyncIdsToClean, ct2);
                                                    })
                                   .Build(emptyCancellationToken);
         totalChanges += await import.RunImport(dc, emptyCancellationToken);
         // A new builder replaces the flushed one. The builder factory passed to the helper reads
         // this local each time it is called, so later items go to the new builder.
         importBuilder = DataImport.NewTargetedDataModelImport(dc, "assigned-work case import");

         currentChunkCaseSyncIds.Clear();
         currentChunkWorkTicketSyncIds.Clear();
         currentChunkCount = 0;
         StreamingImportMemoryRelief.Default.RelieveAfterFlush(nameof(GetUserAssignedWorkNetworkAction));
      }

      // The request factory builds the same query as the full-list path. returnedCaseIds is passed
      // to the helper as its ids set, and metadata receives what the helper records about the
      // response.
      var count = await StreamingImportHelper.FetchAndImportStreamingAsync<SR_MDTO>(
                                                                                     client!,
                                                                                     () => client!.User.NewServiceRequestsRequest(UserId,
                                                                                                                                  includeWT: true,
                                                                                                                                  includeCustomer: true,
                                                                                                                                  useSchedulingWindow: UseSchedulingWindow,
                                                                                                                                  referenceOnly: false,
                                                                                                                                  fromDate: null,
                                                                                                                                  updatedAfter: UpdatedAfter,
                                                                                                                                  toDate: null,
                                                                                                                                  dedupeIncompleteSrForAnonymized: false,
                                                                                                                                  useSrAssignee: true),
                                                                                     () => importBuilder,
                                                                                     returnedCaseIds,
                                                                                     async sr =>
                                                                                     {
                                                                                        // Counts every item, reference-only ones included,
                                                                                        // but only non-reference SRs and WTs get their
                                                                                        // relations cleared.
                                                                                        currentChunkCount++;
                                                                                        if (!sr.ReferenceOnly)
                                                                                        {
                                                                                           currentChunkCaseSyncIds.Add(sr.Id);
                                                                                        }

                                                                                        if (sr.WorkTickets is { Count: > 0 })
                                                                                        {
                                                                                           // Null entries and reference-only WTs are skipped.
                                                                                           // The ids go both to this chunk's cleanup and to the
                                                                                           // run-wide set that keeps them from deletion.
                                                                                           var chunkWorkTicketSyncIds = sr.WorkTickets.Where(it => it is { ReferenceOnly: false }).Select(it => it.Id).ToHashSet();
                                                                                           currentChunkWorkTicketSyncIds.UnionWith(chunkWorkTicketSyncIds);
                                                                                           casePayloadWorkTicketIds.UnionWith(chunkWorkTicketSyncIds);
                                                                                        }

                                                                                        // Flushing from inside the item callback keeps at
                                                                                        // most chunkSize items pending in one builder.
                                                                                        if (currentChunkCount >= chunkSize)
                                                                                        {
                                                                                           await FlushChunkAsync();
                                                                                        }
                                                                                     },
                                                                                     ct,
                                                                                     metadata: metadata).ConfigureAwait(false);
      // An empty stream only logs. The flush below then returns at once and the method reports
      // zero changes.
      if (count == 0)
      {
         Logger.LogInformation("Assigned-work case stream returned no data.");
      }

      await FlushChunkAsync();
      Logger.LogInformation(
                            "Streamed {Count} assigned-work cases. Import changes: {Changes}",
                            count,
                            totalChanges);
      return totalChanges;
   }

   /// <summary>
   /// Same chunking scheme as the case stream, applied to the WT list. Non-reference WT sync ids
   /// get their relations cleared once per run, and each flush builds and runs a targeted import.
   /// returnedWorkTicketIds and metadata are passed to the helper for the deletion step.
   /// </summary>
   private async Task<int> StreamAssignedWorkTicketsAsync(DataContext dc,
                                                          int chunkSize,
                                                          ISet<long> returnedWorkTicketIds,
                                                          JsonDtoSerializer.MobileListStreamMetadata metadata,
                                                          CancellationToken ct)
   {
      var currentChunkWorkTicketSyncIds = new HashSet<long>();
      var cleanedWorkTicketSyncIds = new HashSet<long>();
      var importBuilder = DataImport.NewTargetedDataModelImport(dc, "assigned-work work-ticket import");
      var currentChunkCount = 0;
      var totalChanges = 0;
      var emptyCancellationToken = CancellationToken.None;

      async Task FlushChunkAsync()
      {
         if (currentChunkCount == 0)
         {
            return;
         }

         // Same once-only filter as for cases: ids whose relations an earlier chunk already
         // removed are left out.
         var workTicketSyncIdsToClean = currentChunkWorkTicketSyncIds.Where(id => cleanedWorkTicketSyncIds.Add(id)).ToHashSet();
         var import = importBuilder.RunBeforeImport((dc2, ct2) => dc2.RemoveWtRelationsBySyncIdsAsync(workTicketSyncIdsToClean, ct2))
                                   .Build(emptyCancellationToken);
         totalChanges += await import.RunImport(dc, emptyCancellationToken);
         importBuilder = DataImport.NewTargetedDataModelImport(dc, "assigned-work work-ticket import");
         currentChunkWorkTicketSyncIds.Clear();
         currentChunkCount = 0;
         StreamingImportMemoryRelief.Default.RelieveAfterFlush(nameof(GetUserAssignedWorkNetworkAction));
      }

      // The request matches FetchTraditionalDataAsync: no start date, end date or location,
      // UpdatedAfter for deltas, and unassigned work tickets included.
      var count = await StreamingImportHelper.FetchAndImportStreamingAsync<WT_MDTO>(
                                                                                    client!,
                                                                                    () => client!.User.NewWorkTicketsRequest(UserId,
                                                                                                                             startDate: null,
                                                                                                                             endDate: null,
                                                                                                                             locationId: null,
                                                                                                                             updatedAfter: UpdatedAfter,
                                                                                                                             includeUnassigned: true),
                                                                                    () => importBuilder,
                                                                                    returnedWorkTicketIds,
                                                                                    async wt =>
                                                                                    {
                                                                                       currentChunkCount++;
                                                                                       if (!wt.ReferenceOnly)
                                                                                       {
                                                                                          currentChunkWorkTicketSyncIds.Add(wt.Id);
                                                                                       }
                                                                                       if (currentChunkCount >= chunkSize)
                                                                                       {
                                                                                          await FlushChunkAsync();
                                                                                       }
                                                                                    },
                                                                                    ct,
                                                                                    metadata: metadata).ConfigureAwait(false);
      if (count == 0)
      {
         Logger.LogInformation("Assigned-work work-ticket stream returned no data.");
      }

      await FlushChunkAsync();
      Logger.LogInformation(
                            "Streamed {Count} assigned-work work tickets. Import changes: {Changes}",
                            count,
                            totalChanges);
      return totalChanges;
   }

   /// <summary>
   /// Streams assets into plain, non-targeted imports. The helper gets no ids set here, so the item
   /// callback collects the non-reference asset ids itself, and the deletion set covers only what
   /// the stream actually delivered.
   /// </summary>
   private async Task<int> StreamAssignedAssetsAsync(DataContext dc,
                                                     int chunkSize,
                                                     ISet<long> returnedAssetIds,
                                                     CancellationToken ct)
   {
      // Holds this chunk's asset DTOs, because asset relation removal takes the DTOs rather than
      // sync ids.
      var currentChunkAssets = new List<Asset_MDTO>(chunkSize);
      var importBuilder = DataImport.NewDataModelImport(dc);
      var currentChunkCount = 0;
      var totalChanges = 0;
      var emptyCancellationToken = CancellationToken.None;

      async Task FlushChunkAsync()
      {
         if (currentChunkCount == 0)
         {
            return;
         }

         // The before-import step captures a copy, so the Clear below cannot empty the list that
         // step reads.
         var chunkAssets = currentChunkAssets.ToList();
         var import = importBuilder.RunBeforeImport((dc2, ct2) => dc2.RemoveAssetRelationsAsync(chunkAssets, ct2))
                                   .Build(emptyCancellationToken);
         totalChanges += await import.RunImport(dc, emptyCancellationToken);
         importBuilder = DataImport.NewDataModelImport(dc);
         currentChunkAssets.Clear();
         currentChunkCount = 0;
         StreamingImportMemoryRelief.Default.RelieveAfterFlush(nameof(GetUserAssignedWorkNetworkAction));
      }

      // No metadata is passed here, so the caller gets no signal about whether the ids property
      // appeared.
      var count = await StreamingImportHelper.FetchAndImportStreamingAsync<Asset_MDTO>(
                                                                                       client!,
                                                                                       () => client!.User.NewAssetsRequest(UserId),
                                                                                       () => importBuilder,
                                                                                       idsOut: null,
                                                                                       async asset =>
                                                                                       {
                                                                                          currentChunkAssets.Add(asset);
                                                                                          currentChunkCount++;
                                                                                          if (!asset.ReferenceOnly)
                                                                                          {
                                                                                             returnedAssetIds.Add(asset.Id);
                                                                                          }

                                                                                          if (currentChunkCount >= chunkSize)
                                                                                          {
                                                                                             await FlushChunkAsync();
                                                                                          }
                                                                                       },
                                                                                       ct).ConfigureAwait(false);
      if (count == 0)
      {
         Logger.LogInformation("Assigned-work asset stream returned no data.");
      }

      await FlushChunkAsync();
      Logger.LogInformation(
                            "Streamed {Count} assigned-work assets. Import changes: {Changes}",
                            count,
                            totalChanges);
      return totalChanges;
   }

   /// <summary>
   /// Streams activities from activitiesStartDate, with no updatedAfter, into plain imports. The
   /// callback only counts items; it does no relation cleanup and collects no ids.
   /// </summary>
   private async Task<int> StreamAssignedActivitiesAsync(DataContext dc,
                                                         int chunkSize,
                                                         CancellationToken ct)
   {
      var importBuilder = DataImport.NewDataModelImport(dc);
      var currentChunkCount = 0;
      var totalChanges = 0;
      var emptyCancellationToken = CancellationToken.None;

      async Task FlushChunkAsync()
      {
         if (currentChunkCount == 0)
         {
            return;
         }

         // There is no RunBeforeImport step here, so each chunk is only built and run.
         var import = importBuilder.Build(emptyCancellationToken);
         totalChanges += await import.RunImport(dc, emptyCancellationToken);
         importBuilder = DataImport.NewDataModelImport(dc);
         currentChunkCount = 0;
         StreamingImportMemoryRelief.Default.RelieveAfterFlush(nameof(GetUserAssignedWorkNetworkAction));
      }

      var count = await StreamingImportHelper.FetchAndImportStreamingAsync<Activity_DTO>(
                                                                                         client!,
                                                                                         () => client!.User.NewActivitiesRequest(
                                                                                                                                UserId,
                                                                                                                                startDate: new DateTimeOffset(activitiesStartDate).ToUnixTimeMilliseconds(),
                                                                                                                                updatedAfter: null,
                                                                                                                                useSrAssignee: true),
                                                                                         () => importBuilder,
                                                                                         idsOut: null,
                                                                                         async _ =>
                                                                                         {
                                                                                            currentChunkCount++;
                                                                                            if (currentChunkCount >= chunkSize)
                                                                                            {
                                                                                               await FlushChunkAsync();
                                                                                            }
                                                                                         },
                                                                                         ct).ConfigureAwait(false);
      if (count == 0)
      {
         Logger.LogInformation("Assigned-work activity stream returned no data.");
      }

      await FlushChunkAsync();
      Logger.LogInformation(
                            "Streamed {Count} assigned-work activities. Import changes: {Changes}",
                            count,
                            totalChanges);
      return totalChanges;
   }

   /// <summary>
   /// Deletes local SR and WT rows assigned to UserId whose sync ids the server did not return,
   /// inside one transaction on dc. Null sets are treated as empty.
   /// </summary>
   private async Task DeleteNoLongerUserAssignedCasesAndWorkTicketsAsync(DataContext dc,
                                                                        ISet<long> caseIds,
                                                                        ISet<long> workTicketIds,
                                                                        ISet<long> casePayloadWorkTicketIds,
                                                                        CancellationToken ct)
   {
      caseIds ??= new HashSet<long>();
      workTicketIds ??= new HashSet<long>();
      casePayloadWorkTicketIds ??= new HashSet<long>();
      // A copy of the case ids, passed to the SR helpers below, which take HashSet and
      // ICollection.
      var caseSyncIds = caseIds.ToHashSet();

      // If any step throws, CommitAsync is skipped and the finally block only disposes the
      // transaction.
      var tx = await dc.BeginTransactionAsync(ct);
      try
      {
         // SR rows are deleted first. For example, local SRs assigned to the user with sync ids
         // {1, 2, 3}, against server ids {2, 3}, delete the row whose sync id is 1.
         var noLongerUserAssignedCaseIds = await GetAssignedCaseIdsToDeleteAsync(dc, caseSyncIds, ct);
         await DeleteEntitiesByIdsAsync<SR>(dc, noLongerUserAssignedCaseIds, "TempDelete_AssignedWorkCaseIds", ct);

         // The WT keep set is the union of three sets: WTs linked by SrId to a local SR the server
         // still returned, WTs nested in the case payload, and the work-ticket ids. Any WT
         // assigned to or led by the user that falls outside this union is deleted. Deleted SRs
         // have sync ids outside the server set, so running this lookup after their deletion does
         // not change it.
         var localCaseRowIds = await GetLocalCaseIdsForSyncIdsAsync(dc, caseSyncIds, ct);
         var noLongerUserAssignedWorkTicketIds = await GetWorkTicketSyncIdsForCasesAsync(dc, localCaseRowIds, ct);
         noLongerUserAssignedWorkTicketIds.UnionWith(casePayloadWorkTicketIds);
         noLongerUserAssignedWorkTicketIds.UnionWith(workTicketIds);
         var noLongerUserAssignedWorkTicketIdsByAssignment = await GetAssignedWorkTicketIdsToDeleteAsync(dc, noLongerUserAssignedWorkTicketIds, ct);
         await DeleteEntitiesByIdsAsync<WT>(dc, noLongerUserAssignedWorkTicketIdsByAssignment, "TempDelete_AssignedWorkTicketIds", ct);

         // Both deletes are saved and committed together here, only after both have run.
         await dc.SaveChangesAsync(ct);
         await tx.CommitAsync(ct);
      }
      finally
      {
         if (tx is not null)
         {
            await tx.DisposeAsync();
         }
      }
   }

   /// <summary>
   /// Full-list adapter. It takes the server id lists from the two responses and the non-reference
   /// WT ids nested in the case payload, then calls the set-based overload.
   /// </summary>
   private async Task DeleteNoLongerUserAssignedCasesAndWorkTicketsAsync(DataContext dc,
                                                                        HttpResult<MobileListResult<SR_MDTO>> casesHttpResult,
                                                                        HttpResult<MobileListResult<WT_MDTO>> workTicketsHttpResult,
                                                                        CancellationToken ct)
   {
      if (casesHttpResult is null || workTicketsHttpResult is null)
      {
         return;
      }

      // A response without Ids cannot show which local rows are gone, so neither kind is touched
      // and a warning records which list was missing.
      if (casesHttpResult.Content?.Ids is null || workTicketsHttpResult.Content?.Ids is null)
      {
         Logger.LogWarning("{TypeName} skipping assigned work delete reconciliation because response ids were missing. Cases ids null: {CasesIdsNull}, WorkTickets ids null: {WorkTicketsIdsNull}",
                           nameof(GetUserAssignedWorkNetworkAction),
                           casesHttpResult.Content?.Ids is null,
                           workTicketsHttpResult.Content?.Ids is null);
         return;
      }

      // Entries that are null or have no WorkTickets are skipped, and a null Data gives an empty
      // set through the null-coalescing fallback.
      ISet<long> casePayloadWorkTicketIds = casesHttpResult.Content?.Data?
                                                           .Where(it => it?.WorkTickets is not null)
                                                           .SelectMany(it => it.WorkTickets)
                                                           .Where(it => it is { ReferenceOnly: false })
                                                           .Select(it => it.Id)
                                                           .ToHashSet()!
                                                   ?? new HashSet<long>();

      await DeleteNoLongerUserAssignedCasesAndWorkTicketsAsync(dc,
                                                             casesHttpResult.Content.Ids.ToHashSet(),
                                                             workTicketsHttpResult.Content.Ids.ToHashSet(),
                                                             casePayloadWorkTicketIds,
                                                             ct);
   }

   /// <summary>
   /// Deletes local assets assigned to UserId whose sync id is not in assetSyncIds. A null set
   /// counts as empty, so in that case every such asset is removed.
   /// </summary>
   private async Task DeleteNoLongerUserAssignedAssetsAsync(DataContext dc, ISet<long> assetSyncIds, CancellationToken ct)
   {
      assetSyncIds ??= new HashSet<long>();

      var idsToDelete = await GetAssignedAssetIdsToDeleteAsync(dc, assetSyncIds, ct);
      // Skips the batch delete call when nothing differs.
      if (idsToDelete.Count == 0)
      {
         return;
      }
      await dc.BatchDeleteObjectsByIdsAsync<Asset>(idsToDelete, ct: ct);
   }

   /// <summary>
   /// Full-list adapter. It takes the non-reference ids of the asset response and reuses the
   /// set-based overload.
   /// </summary>
   private async Task DeleteNoLongerUserAssignedAssetsAsync(DataContext dc, HttpResult<MobileListResult<Asset_MDTO>> httpResult, CancellationToken ct)
   {
      var assetSyncIds = httpResult.GetNonReferenceIds();
      await DeleteNoLongerUserAssignedAssetsAsync(dc, assetSyncIds.ToHashSet(), ct);
   }

   /// <summary>
   /// Pairs the local primary key with the server sync id, so the membership test against the
   /// server set can run in memory while the delete still targets local ids.
   /// </summary>
   private readonly record struct PersistedSyncEntityId(long Id, long SyncId);

   /// <summary>
   /// Loads every local SR that has a sync id and an assignee whose user SyncId equals UserId, then
   /// keeps those whose sync id the server did not return. The test against the set runs after
   /// ToListAsync, so the set is never sent as a SQL parameter list.
   /// </summary>
   private async Task<HashSet<long>> GetAssignedCaseIdsToDeleteAsync(DataContext dc, HashSet<long> authoritativeCaseSyncIds, CancellationToken ct)
   {
      var persisted = await dc.Set<SR>()
         .Where(it => it.SyncId.HasValue && it.Assigned.Any(srAssignee => srAssignee.User.SyncId == (long?)UserId))
         .Select(it => new PersistedSyncEntityId(it.Id, it.SyncId!.Value))
         .ToListAsync(ct);

      return persisted
             .Where(it => !authoritativeCaseSyncIds.Contains(it.SyncId))
             .Select(it => it.Id)
             .ToHashSet();
   }

   /// <summary>
   /// Same pattern for WTs. A row counts as the user's when UserId is among its assignees' SyncIds
   /// or equals its lead's SyncId.
   /// </summary>
   private async Task<HashSet<long>> GetAssignedWorkTicketIdsToDeleteAsync(DataContext dc, HashSet<long> authoritativeWorkTicketSyncIds, CancellationToken ct)
   {
      var persisted = await dc.Set<WT>()
         .Where(it => it.SyncId.HasValue && (it.Assigned.Any(wtAssignee => wtAssignee.User.SyncId == (long?)UserId) || it.Lead.SyncId == (long?)UserId))
         .Select(it => new PersistedSyncEntityId(it.Id, it.SyncId!.Value))
         .ToListAsync(ct);

      return persisted
             .Where(it => !authoritativeWorkTicketSyncIds.Contains(it.SyncId))
             .Select(it => it.Id)
             .ToHashSet();
   }

   /// <summary>
   /// Same pattern for assets, matched through the AssignedTo user's SyncId. Assets without a sync
   /// id are never selected, so this step never deletes them.
   /// </summary>
   private async Task<HashSet<long>> GetAssignedAssetIdsToDeleteAsync(DataContext dc, ISet<long> authoritativeAssetSyncIds, CancellationToken ct)
   {
      var persisted = await dc.Set<Asset>()
         .Where(it => it.AssignedTo!.SyncId.HasValue && it.AssignedTo.SyncId.Value == UserId && it.SyncId.HasValue)
         .Select(it => new PersistedSyncEntityId(it.Id, it.SyncId!.Value))
         .ToListAsync(ct);

      return persisted
             .Where(it => !authoritativeAssetSyncIds.Contains(it.SyncId))
             .Select(it => it.Id)
             .ToHashSet();
   }

   /// <summary>
   /// Returns the sync ids of WT rows whose SrId is among the given local SR ids. An empty input
   /// returns an empty set without running a query.
   /// </summary>
   private static async Task<HashSet<long>> GetWorkTicketSyncIdsForCasesAsync(DataContext dc, ICollection<long> caseIds, CancellationToken ct)
   {
      if (caseIds.Count == 0)
      {
         return [];
      }

      // Above SqliteInChunkSize the ids are loaded into a temporary table and joined, instead of
      // being sent as an IN list. The scope is disposed when this branch returns.
      if (caseIds.Count > AppConstants.SqliteInChunkSize)
      {
         await using var caseScope = await dc.CreateTempTableScopeAsync("TempSelect_AssignedWorkCaseIds", caseIds, ct);
         var workTicketSyncIdsByTemp = await QueryIdsByTempTableAsync<WT>(dc, caseScope, nameof(WT.SyncId), nameof(WT.SrId), ct);
         return workTicketSyncIdsByTemp.ToHashSet();
      }

      var workTicketSyncIds = new HashSet<long>();
      // At or below the limit, Chunk yields a single chunk, so this loop sends one IN query. WT
      // rows without an SrId or SyncId are excluded.
      foreach (var chunk in caseIds.Chunk(AppConstants.SqliteInChunkSize))
      {
         ct.ThrowIfCancellationRequested();
         var chunkCaseIds = chunk.ToHashSet();
         var chunkWorkTicketSyncIds = await dc.Set<WT>()
                                             .Where(it => it.SrId.HasValue && chunkCaseIds.Contains(it.SrId.Value) && it.SyncId.HasValue)
                                             .Select(it => it.SyncId!.Value)
                                             .ToListAsync(ct);
         workTicketSyncIds.UnionWith(chunkWorkTicketSyncIds);
      }

      return workTicketSyncIds;
   }

   /// <summary>
   /// Maps server SR sync ids to local SR primary keys with one IN query per SqliteInChunkSize ids;
   /// for example, a limit of 2 and five ids would run three queries. Sync ids with no local row
   /// add nothing.
   /// </summary>
   private static async Task<HashSet<long>> GetLocalCaseIdsForSyncIdsAsync(DataContext dc, ICollection<long> caseSyncIds, CancellationToken ct)
   {
      var localCaseIds = new HashSet<long>();
      foreach (var chunk in caseSyncIds.Chunk(AppConstants.SqliteInChunkSize))
      {
         ct.ThrowIfCancellationRequested();
         var chunkSyncIds = chunk.ToHashSet();
         var chunkLocalIds = await dc.Set<SR>()
                                     .Where(it => it.SyncId.HasValue && chunkSyncIds.Contains(it.SyncId.Value))
                                     .Select(it => it.Id)
                                     .ToListAsync(ct);
         localCaseIds.UnionWith(chunkLocalIds);
      }

      return localCaseIds;
   }

   /// <summary>
   /// Deletes TEntity rows by primary key. An empty set deletes nothing. A count that fits one IN
   /// list uses ExecuteDeleteWithBackoffAsync directly, and anything larger goes through a temp
   /// table named tempTableName, joined on Id.
   /// </summary>
   private static async Task DeleteEntitiesByIdsAsync<TEntity>(DataContext dc, HashSet<long> ids, string tempTableName, CancellationToken ct)
      where TEntity : DataEntity
   {
      if (ids.Count is 0)
      {
         return;
      }

      // Since the count is at most the chunk size, this loop runs once.
      if (ids.Count <= AppConstants.SqliteInChunkSize)
      {
         foreach (var chunk in ids.Chunk(AppConstants.SqliteInChunkSize))
         {
            ct.ThrowIfCancellationRequested();
            var chunkIds = chunk.ToHashSet();
            await dc.Set<TEntity>()
                    .Where(it => chunkIds.Contains(it.Id))
                    .ExecuteDeleteWithBackoffAsync(ct);
         }

         return;
      }

      await using var scope = await dc.CreateTempTableScopeAsync(tempTableName, ids, ct);
      await scope.DeleteViaJoinAsync<TEntity>(dc, joinPropertyName: nameof(DataEntity.Id), ct: ct);
   }

   /// <summary>
   /// Resolves the table name and the column names of both properties from the EF Core model, so
   /// the raw temp-table query follows the column mapping. It then selects selectPropertyName from
   /// rows whose joinPropertyName matches an id in the scope's table.
   /// </summary>
   private static async Task<List<long>> QueryIdsByTempTableAsync<TEntity>(
      DataContext dc,
      TempTableScope scope,
      string selectPropertyName,
      string joinPropertyName,
      CancellationToken ct)
      where TEntity : class
   {
      var (entityType, storeObjectIdentifier, tableName) = dc.GetEntityInfo<TEntity>();
      var selectColumnName = entityType.GetColumnName(storeObjectIdentifier, selectPropertyName);
      var joinColumnName = entityType.GetColumnName(storeObjectIdentifier, joinPropertyName);
      return await scope.QueryColumnAsync<long>(tableName, selectColumnName, joinColumnName, ct);
   }
   #endregion
}
