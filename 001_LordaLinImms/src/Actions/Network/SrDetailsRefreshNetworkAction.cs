/*
 * Fetches a refresh payload of SR_MDTO records for one SR, or for one WT within it, and imports it
 * into the local database while keeping local values the payload leaves empty. Execute drives the
 * flow in order: build and send the request, skip on a blank or non-matching payload, snapshot the
 * local rows, sanitize the payload against those snapshots, run a guarded targeted import, delete
 * orphans, and then restore relationship ids from the snapshots. ExecuteRefreshRequestAsync reads
 * the response body once as bytes. Those bytes are both deserialized and scanned with JsonDocument
 * for WT ids whose lead was cleared, so those leads are not restored afterwards. A cache
 * invalidation scope surrounds the import and is completed, aborted or disposed on every exit
 * path. ImportedData and RefreshedWorkTicketSyncIds are reset at the start of each Execute and set
 * only after an import succeeds.
 */
using System.Collections.Immutable;
using System.Diagnostics;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions.Network;

/// <summary>
/// The injected session is used only to look up the current user, whose load type decides whether
/// closed new WTs are filtered out of the payload.
/// </summary>
public sealed class SrDetailsRefreshNetworkAction(IHasUserSession hasUserSession) : AbstractNetworkAction, INetworkAction {
    private const string TypeName = nameof(SrDetailsRefreshNetworkAction);

    private readonly IHasUserSession userSession = hasUserSession;
    private readonly ILogger logger = Logging.GetLogger<SrDetailsRefreshNetworkAction>();

    /// <summary>
    /// Start time for the import guard, fixed on the first Execute through ??= and reused by later
    /// Execute calls on the same instance. Its precedence is this field, then the RefreshStartedAt
    /// init value, then DateTime.Now.
    /// </summary>
    private DateTime? refreshStartedAt;

    public long CaseSyncId { get; init; }

    /// <summary>
    /// When set, local SR lookups match on the local Id; otherwise they match on CaseSyncId.
    /// </summary>
    public long? LocalCaseId { get; init; }

    /// <summary>
    /// Null targets the whole SR. When set, the request entity type becomes WorkTicket and the
    /// payload must contain a WT with this id, or the import is skipped.
    /// </summary>
    public long? WorkTicketSyncId { get; init; }

    public long? LocalWorkTicketId { get; init; }

    public DateTime? UpdatedAfter { get; init; }

    public DetailsRefreshMode RefreshMode { get; init; }

    /// <summary>
    /// Lets a caller supply an earlier start time, so that local changes made since that time can
    /// cause the guard to reject the import.
    /// </summary>
    internal DateTime? RefreshStartedAt { get; init; }

    public IProgress<ProgressUpdate>? Progress { get; init; }

    /// <summary>
    /// Distinct positive WT ids taken from the imported payload. The list stays empty when the
    /// import is skipped or rejected.
    /// </summary>
    internal IReadOnlyCollection<long> RefreshedWorkTicketSyncIds { get; private set; } = [];

    // Tells UI if we changed local data and the record may need to be refreshed again from the database.
    internal bool ImportedData { get; private set; }

    /// <summary>
    /// A Manual refresh is Interactive. Every other DetailsRefreshMode is NonInteractive.
    /// </summary>
    public NetworkActionType ActionType
        => RefreshMode == DetailsRefreshMode.Manual
            ? NetworkActionType.Interactive
            : NetworkActionType.NonInteractive;

    public async Task Execute(
        DataContext dc, ImmsClient client,
        CancellationToken ct = default
    ) {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(client);

        // The results are reset first so that an early return, whether skipped or rejected, never
        // reports the outcome of a previous run on this instance.
        ImportedData = false;
        RefreshedWorkTicketSyncIds = [];
        ct.ThrowIfCancellationRequested();

        var sw = Stopwatch.StartNew();
        logger.LogInformation("Executing {TypeName} ...", TypeName);
        Progress?.Report(
            new ProgressUpdate {
                Message = AppResources.SynchronizingCase
            }
        );

        // Example: with no RefreshStartedAt, a first run at 10:00 stores 10:00. A second Execute
        // on the same instance keeps 10:00, so the guard still compares against the original
        // start.
        var importGuard = new PendingServerUpdateImportGuard(
            refreshStartedAt ??= RefreshStartedAt ?? DateTime.Now
        );

        var request = SrDetailsRefreshRequestFactory.Create(new SrDetailsRefreshRequestContext {
            EntityType = WorkTicketSyncId is null
                ? SrDetailsRefreshEntityType.Case
                : SrDetailsRefreshEntityType.WorkTicket,
            RefreshMode = RefreshMode,
            CaseSyncId = CaseSyncId,
            WorkTicketSyncId = WorkTicketSyncId,
            UpdatedAfter = UpdatedAfter
        });

        // response may be null. ShouldSkipImport then decides from a null result before the
        // non-null assertions below are reached.
        var response = await ExecuteRefreshRequestAsync(client, request, ct);
        var result = response?.Content;
        if (ShouldSkipImport(result)) {
            return;
        }

        var content = result ?? throw new InvalidOperationException(
            "SR refresh content was unexpectedly null."
        );
        // Example: payload WT ids [5, 0, 5, 7] give [5, 7]. Null tickets and ids of zero or below
        // are dropped.
        var refreshedWorkTicketSyncIds = content.Data?
            .Where(static it => it?.WorkTickets is not null)
            .SelectMany(static it => it.WorkTickets!)
            .Where(static it => it is not null && it.Id > 0)
            .Select(static it => it.Id)
            .Distinct()
            .ToArray() ?? [];

        // The snapshots are read AsNoTracking before the import, so they keep the pre-import
        // values that RestoreRequiredRelationshipIdsAsync copies back later.
        var localCase = await ResolveLocalCaseSnapshotAsync(dc, ct);
        // The single-WT snapshot is loaded only when a WT is targeted. Otherwise localWorkTicket
        // stays null and only the per-SR list is used.
        var localWorkTicket = WorkTicketSyncId is null
            ? null
            : await ResolveLocalWorkTicketSnapshotAsync(dc, ct);
        var localWorkTickets = await ResolveLocalCaseWorkTicketSnapshotsAsync(dc, ct);
        // This is decided from the payload and the snapshot before the sanitizer calls below
        // modify content.
        var restoreLocalCaseAssignees = ShouldRestoreLocalCaseAssignees(content, localCase);
        // The cleanup plan is built from content before PreserveRequiredReferences and
        // NormalizeReferencedObjects change it, and it is applied inside the pre-import hook.
        var essentialRelationCleanupPlan = SrDetailsRefreshImportSupport.BuildEssentialSrRelationCleanupPlan(content, false);
        // The lead-cleared set lets the sanitizer tell an explicitly null lead apart from one that
        // was omitted, using the same set that the later restore step honours.
        SrDetailsRefreshPayloadSanitizer.PreserveRequiredReferences(
            content,
            localCase,
            localWorkTicket,
            localWorkTickets,
            response!.LeadClearedWorkTicketSyncIds
        );
        SrDetailsRefreshPayloadSanitizer.NormalizeReferencedObjects(content);
        // Relations removed from content here are deleted locally in the pre-import hook and put
        // back by RestoreUnsupportedTargetedRelationsAsync after the import.
        var detachedRelations = SrDetailsRefreshImportSupport.DetachUnsupportedTargetedRelations(content);

        var currentUser = await UserQueries.GetUserAsync(dc, userSession, ct);
        // Only for a sustainment user: the set of payload WT ids already stored locally lets the
        // sanitizer drop closed WTs that would otherwise be new.
        if (currentUser?.MobileSustainmentLoadType() == true) {
            var existingWorkTicketSyncIds = await ResolveExistingWorkTicketSyncIdsAsync(dc, content, ct);
            SrDetailsRefreshPayloadSanitizer.FilterClosedNewWorkTicketsForSustainment(content, existingWorkTicketSyncIds);
        }

        // From here on, the import and its follow-up steps run with CancellationToken.None, so ct
        // is no longer observed once the import phase begins.
        var deleteOrphanBaseline = CancellationToken.None;
        var refreshCacheInvalidationScope = RefreshSessionMemoryCacheInvalidator.BeginRefreshScope();
        try {
            var dataImport = DataImport
                .NewTargetedDeviceRefreshImport(dc, "SR refresh payload")
                .RunBeforeImport(
                    async (dc2, ct2) => {
                        // The guard is given the same start time as before and the WT ids about to
                        // be imported, and it checks the local SR and WT rows against them. A
                        // rejection is handled by the catch around RunImport.
                        await importGuard.ThrowIfCaseImportShouldBeSkippedAsync(
                            dc2,
                            CaseSyncId,
                            LocalCaseId,
                            WorkTicketSyncId,
                            LocalWorkTicketId,
                            ct2,
                            refreshedWorkTicketSyncIds.ToHashSet());

                        // Local FileMetaData rows get their server ids before import, and the save
                        // makes them visible to the import that follows in this hook.
                        await UpdateFileMetadataObjectsAsync(dc2, content.Data, ct2);
                        _ = await dc2.SaveChangesAsync(ct2);
                        await SrDetailsRefreshImportSupport.RemoveEssentialRelationsPresentInPayloadAsync(
                            dc2,
                            essentialRelationCleanupPlan,
                            ct2);
                        await SrDetailsRefreshImportSupport.RemoveUnsupportedTargetedRelationsAsync(dc2, detachedRelations, ct2);
                    }
                )
                .AddRange(content.Data, deleteOrphanBaseline)
                .Build(deleteOrphanBaseline);
            try {
                _ = await dataImport.RunImport(dc, deleteOrphanBaseline);
            } catch (PendingServerUpdateImportRejectedException) {
                refreshCacheInvalidationScope.AbortWithoutInvalidation();
                logger.LogInformation(
                    "{TypeName} skipped import because related local work changed after the refresh started",
                    TypeName);
                return;
            }

            // These are set only after RunImport returns normally, and before orphan deletion and
            // restore.
            ImportedData = true;
            RefreshedWorkTicketSyncIds = refreshedWorkTicketSyncIds;
            // The default cache is cleared on completion only when the orphan sweep actually
            // deleted rows.
            var deleteOrphanResult = await new DeleteOrphanDataAction().ExecuteWithResultAsync(dc, deleteOrphanBaseline);
            if (deleteOrphanResult.DeletedAnyRows) {
                refreshCacheInvalidationScope.ClearDefaultCacheOnComplete();
            }
            // response.Content is the same object as content, so the restore sees the sanitized
            // payload and not the raw one.
            await RestoreRequiredRelationshipIdsAsync(
                dc,
                response.Content,
                response.LeadClearedWorkTicketSyncIds,
                localCase,
                localWorkTicket,
                localWorkTickets,
                restoreLocalCaseAssignees,
                deleteOrphanBaseline);
            await SrDetailsRefreshImportSupport.RestoreUnsupportedTargetedRelationsAsync(dc, detachedRelations, deleteOrphanBaseline);
            await RefreshSessionMemoryCacheInvalidator.InvalidateSrDetailsRefreshAsync(
                dc,
                content,
                LocalCaseId,
                CaseSyncId,
                LocalWorkTicketId,
                WorkTicketSyncId,
                deleteOrphanBaseline);
            // Complete is reached only when every earlier step succeeds. An exception skips it,
            // and the scope is then only disposed in the finally block.
            refreshCacheInvalidationScope.Complete();
        } finally {
            refreshCacheInvalidationScope.Dispose();
        }

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, sw.Elapsed);
    }

    /// <summary>
    /// Returns true for a blank payload, or for a targeted WT that is absent from it. Example:
    /// WorkTicketSyncId 42 with payload WTs 40 and 41 makes Any false, so the result is skipped. A
    /// null Data gives null, which is also not true, so it is skipped too.
    /// </summary>
    private bool ShouldSkipImport(
        MobileListResult<SR_MDTO>? content
    ) {
        if (SrDetailsRefreshPayloadSanitizer.IsBlank(content)) {
            logger.LogWarning(
                "{TypeName} returned no refresh data for case sync id {CaseSyncId}",
                TypeName,
                CaseSyncId
            );
            return true;
        }

        if (
            WorkTicketSyncId is not null
            && content!.Data?
                .Where(static it => it?.WorkTickets is not null)
                .SelectMany(static it => it.WorkTickets!)
                .Any(it => it?.Id == WorkTicketSyncId) != true
        ) {
            logger.LogWarning(
                "{TypeName} returned no refresh data for work ticket sync id {WorkTicketSyncId}",
                TypeName,
                WorkTicketSyncId.Value
            );
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the payload WT ids that already exist locally as WT.SyncId. An empty payload set
    /// returns at once without a database query.
    /// </summary>
    private static Task<HashSet<long>> ResolveExistingWorkTicketSyncIdsAsync(
        DbContext dc,
        MobileListResult<SR_MDTO>? result,
        CancellationToken ct
    ) {
        var returnedWorkTicketSyncIds = result?.Data?
            .Where(static it => it?.WorkTickets is not null)
            .SelectMany(static it => it.WorkTickets!)
            .Where(static it => it is not null)
            .Select(static it => it.Id)
            .ToHashSet() ?? [];
        if (returnedWorkTicketSyncIds.Count == 0) {
            return Task.FromResult(new HashSet<long>());
        }

        return dc.Set<WT>()
            .Where(it => it.SyncId.HasValue && returnedWorkTicketSyncIds.Contains(it.SyncId.Value))
            .Select(it => it.SyncId)
            .Select(it => it!.Value)
            .ToHashSetAsync(ct);
    }

    /// <summary>
    /// Loads the SR snapshot with the navigations that the sanitizer and the sparse-payload checks
    /// read. A LocalCaseId takes precedence over CaseSyncId, and the result is null when no row
    /// matches.
    /// </summary>
    private Task<SR?> ResolveLocalCaseSnapshotAsync(DbContext dc, CancellationToken ct) {
        return dc.Set<SR>()
            .AsNoTracking()
            .Include(it => it.Category)
            .Include(it => it.Contract)
            .Include(it => it.Location)
            .Include(it => it.State)
            .Include(it => it.Assigned!)
            .ThenInclude(it => it.User)
            .FirstOrDefaultAsync(
                it => LocalCaseId.HasValue
                    ? it.Id == LocalCaseId.Value
                    : it.SyncId == CaseSyncId,
                ct
            );
    }

    /// <summary>
    /// Loads the snapshot of the targeted WT by local Id when LocalWorkTicketId is set, and
    /// otherwise by WorkTicketSyncId.
    /// </summary>
    private Task<WT?> ResolveLocalWorkTicketSnapshotAsync(
        DbContext dc,
        CancellationToken ct
    ) {
        return dc.Set<WT>()
            .AsNoTracking()
            .Include(it => it.Category)
            .Include(it => it.Contract)
            .Include(it => it.Lead)
            .Include(it => it.Location)
            .Include(it => it.PmRule)
            .Include(it => it.Priority)
            .Include(it => it.State)
            .Include(it => it.Sr)
            .FirstOrDefaultAsync(
                it => LocalWorkTicketId.HasValue
                    ? it.Id == LocalWorkTicketId.Value
                    : it.SyncId == WorkTicketSyncId,
                ct
            );
    }

    /// <summary>
    /// Loads every WT belonging to the SR, matched by local SrId when LocalCaseId is set, and
    /// otherwise through the SR's SyncId.
    /// </summary>
    private Task<List<WT>> ResolveLocalCaseWorkTicketSnapshotsAsync(
        DbContext dc,
        CancellationToken ct
    ) {
        return dc.Set<WT>()
            .AsNoTracking()
            .Include(it => it.Category)
            .Include(it => it.Contract)
            .Include(it => it.Lead)
            .Include(it => it.Location)
            .Include(it => it.PmRule)
            .Include(it => it.Priority)
            .Include(it => it.State)
            .Include(it => it.Sr)
            .Where(
                it => LocalCaseId.HasValue
                    ? it.SrId == LocalCaseId.Value
                    : it.Sr != null && it.Sr.SyncId == CaseSyncId
            )
            .ToListAsync(ct);
    }

    /// <summary>
    /// After the import, this fills fields on the imported SR and WT rows that the import left null
    /// or blank, copying them from the pre-import snapshots. Apart from LocationId it never
    /// overwrites a value that is present, and it makes a single save at the end, only when
    /// something changed.
    /// </summary>
    private async Task RestoreRequiredRelationshipIdsAsync(
        DataContext dc,
        MobileListResult<SR_MDTO>? result,
        IReadOnlySet<long> leadClearedWorkTicketSyncIds,
        SR? localCase,
        WT? localWorkTicket,
        IReadOnlyCollection<WT> localWorkTickets,
        bool restoreLocalCaseAssignees,
        CancellationToken ct
    ) {
        // Clearing the tracker makes the queries below load the rows as the import and orphan
        // sweep left them, instead of reusing previously tracked instances.
        dc.ChangeTracker.Clear();

        var refreshedCase = result?.Data?.FirstOrDefault(it =>
            it is not null && localCase?.SyncId is > 0 && it.Id == localCase.SyncId.Value
        );
        // The map is keyed by positive SyncId, and the first duplicate wins. The targeted WT
        // snapshot then replaces any list entry with the same id, so WT 7 in both places uses the
        // targeted snapshot.
        var localWorkTicketsBySyncId = (localWorkTickets ?? [])
            .Where(static it => it?.SyncId > 0)
            .GroupBy(static it => it.SyncId!.Value)
            .ToDictionary(static it => it.Key, static it => it.First());
        if (localWorkTicket?.SyncId > 0) {
            localWorkTicketsBySyncId[localWorkTicket.SyncId.Value] = localWorkTicket;
        }
        // Payload WTs are indexed by id, with the first occurrence kept. They are used only to
        // look up each ticket's location.
        var refreshedWorkTicketsBySyncId = result?.Data?
            .Where(static it => it?.WorkTickets is not null)
            .SelectMany(static it => it.WorkTickets ?? [])
            .Where(static it => it is not null)
            .GroupBy(static it => it.Id)
            .ToDictionary(static it => it.Key, static it => it.First())
            ?? [];
        var hasCaseRelationshipChanges = false;

        // SR fields are restored only when the snapshot has a positive SyncId. The row is found by
        // LocalCaseId when given, and otherwise by the snapshot's SyncId.
        if (localCase?.SyncId > 0) {
            var trackedCase = await dc.Set<SR>()
                .FirstOrDefaultAsync(
                    it => LocalCaseId.HasValue
                        ? it.Id == LocalCaseId.Value
                        : it.SyncId == localCase.SyncId,
                    ct);
            if (trackedCase is not null) {
                // This pattern repeats for each field. Example: the imported ContractId is null
                // and the snapshot has 12, so 12 is written and IsModified ensures it is part of
                // the update.
                if (trackedCase.ContractId is null && localCase.ContractId is not null) {
                    dc.Entry(trackedCase).Property(it => it.ContractId).CurrentValue = localCase.ContractId;
                    dc.Entry(trackedCase).Property(it => it.ContractId).IsModified = true;
                    hasCaseRelationshipChanges = true;
                }

                if (trackedCase.CategoryId is null && localCase.CategoryId is not null) {
                    dc.Entry(trackedCase).Property(it => it.CategoryId).CurrentValue = localCase.CategoryId;
                    dc.Entry(trackedCase).Property(it => it.CategoryId).IsModified = true;
                    hasCaseRelationshipChanges = true;
                }

                if (trackedCase.StateId is null && localCase.StateId is not null) {
                    dc.Entry(trackedCase).Property(it => it.StateId).CurrentValue = localCase.StateId;
                    dc.Entry(trackedCase).Property(it => it.StateId).IsModified = true;
                    hasCaseRelationshipChanges = true;
                }

                if (trackedCase.PriorityId is null && localCase.PriorityId is not null) {
                    dc.Entry(trackedCase).Property(it => it.PriorityId).CurrentValue = localCase.PriorityId;
                    dc.Entry(trackedCase).Property(it => it.PriorityId).IsModified = true;
                    hasCaseRelationshipChanges = true;
                }

                // Text fields count as empty when null or whitespace, so an imported blank Number
                // is replaced by the snapshot's non-blank Number.
                if (string.IsNullOrWhiteSpace(trackedCase.Number) && !string.IsNullOrWhiteSpace(localCase.Number)) {
                    dc.Entry(trackedCase).Property(it => it.Number).CurrentValue = localCase.Number;
                    dc.Entry(trackedCase).Property(it => it.Number).IsModified = true;
                    hasCaseRelationshipChanges = true;
                }

                if (string.IsNullOrWhiteSpace(trackedCase.Name) && !string.IsNullOrWhiteSpace(localCase.Name)) {
                    dc.Entry(trackedCase).Property(it => it.Name).CurrentValue = localCase.Name;
                    dc.Entry(trackedCase).Property(it => it.Name).IsModified = true;
                    hasCaseRelationshipChanges = true;
                }

                if (string.IsNullOrWhiteSpace(trackedCase.Description) && !string.IsNullOrWhiteSpace(localCase.Description)) {
                    dc.Entry(trackedCase).Property(it => it.Description).CurrentValue = localCase.Description;
                    dc.Entry(trackedCase).Property(it => it.Description).IsModified = true;
                    hasCaseRelationshipChanges = true;
                }

                if (trackedCase.ReportedOn is null && localCase.ReportedOn is not null) {
                    dc.Entry(trackedCase).Property(it => it.ReportedOn).CurrentValue = localCase.ReportedOn;
                    dc.Entry(trackedCase).Property(it => it.ReportedOn).IsModified = true;
                    hasCaseRelationshipChanges = true;
                }

                if (trackedCase.CreatedById is null && localCase.CreatedById is not null) {
                    dc.Entry(trackedCase).Property(it => it.CreatedById).CurrentValue = localCase.CreatedById;
                    dc.Entry(trackedCase).Property(it => it.CreatedById).IsModified = true;
                    hasCaseRelationshipChanges = true;
                }

                // Unlike the other fields, LocationId follows the payload's location, translated
                // to a local id, and replaces any different value. If the payload has no location
                // or it is not found locally, the field is left as it is.
                var refreshedLocationId = await ResolveLocalLocationIdAsync(dc, refreshedCase?.Location?.Id, ct);
                if (
                    refreshedLocationId.HasValue
                    && trackedCase.LocationId != refreshedLocationId.Value
                ) {
                    dc.Entry(trackedCase).Property(it => it.LocationId).CurrentValue = refreshedLocationId.Value;
                    dc.Entry(trackedCase).Property(it => it.LocationId).IsModified = true;
                    hasCaseRelationshipChanges = true;
                }

                // The assignee call sits on the left of ||, so it always runs and is not
                // short-circuited by an earlier change.
                hasCaseRelationshipChanges = await RestoreCaseAssigneesAsync(
                    dc,
                    trackedCase.Id,
                    restoreLocalCaseAssignees,
                    localCase,
                    ct
                ) || hasCaseRelationshipChanges;
            }
        }

        // Each snapshot WT is looked up again by sync id. Rows that no longer exist after the
        // import or orphan sweep are skipped.
        foreach (var pair in localWorkTicketsBySyncId) {
            var trackedTicket = await dc.Set<WT>()
                .FirstOrDefaultAsync(it => it.SyncId == pair.Key, ct);
            if (trackedTicket is null) {
                continue;
            }

            var localTicket = pair.Value;
            if (trackedTicket.ContractId is null && localTicket.ContractId is not null) {
                dc.Entry(trackedTicket).Property(it => it.ContractId).CurrentValue = localTicket.ContractId;
                dc.Entry(trackedTicket).Property(it => it.ContractId).IsModified = true;
                hasCaseRelationshipChanges = true;
            }

            if (trackedTicket.CreatedById is null && localTicket.CreatedById is not null) {
                dc.Entry(trackedTicket).Property(it => it.CreatedById).CurrentValue = localTicket.CreatedById;
                dc.Entry(trackedTicket).Property(it => it.CreatedById).IsModified = true;
                hasCaseRelationshipChanges = true;
            }

            if (trackedTicket.CategoryId is null && localTicket.CategoryId is not null) {
                dc.Entry(trackedTicket).Property(it => it.CategoryId).CurrentValue = localTicket.CategoryId;
                dc.Entry(trackedTicket).Property(it => it.CategoryId).IsModified = true;
                hasCaseRelationshipChanges = true;
            }

            if (trackedTicket.PriorityId is null && localTicket.PriorityId is not null) {
                dc.Entry(trackedTicket).Property(it => it.PriorityId).CurrentValue = localTicket.PriorityId;
                dc.Entry(trackedTicket).Property(it => it.PriorityId).IsModified = true;
                hasCaseRelationshipChanges = true;
            }

            if (trackedTicket.StateId is null && localTicket.StateId is not null) {
                dc.Entry(trackedTicket).Property(it => it.StateId).CurrentValue = localTicket.StateId;
                dc.Entry(trackedTicket).Property(it => it.StateId).IsModified = true;
                hasCaseRelationshipChanges = true;
            }

            // A lead is not restored when the payload explicitly cleared it. Example: WT 7 is in
            // the lead-cleared set with a snapshot LeadId of 3, so LeadId stays null.
            if (
                trackedTicket.LeadId is null
                && localTicket.LeadId is not null
                && leadClearedWorkTicketSyncIds?.Contains(pair.Key) != true
            ) {
                dc.Entry(trackedTicket).Property(it => it.LeadId).CurrentValue = localTicket.LeadId;
                dc.Entry(trackedTicket).Property(it => it.LeadId).IsModified = true;
                hasCaseRelationshipChanges = true;
            }

            if (trackedTicket.SrId is null && localTicket.SrId is not null) {
                dc.Entry(trackedTicket).Property(it => it.SrId).CurrentValue = localTicket.SrId;
                dc.Entry(trackedTicket).Property(it => it.SrId).IsModified = true;
                hasCaseRelationshipChanges = true;
            }

            if (trackedTicket.PmRuleId is null && localTicket.PmRuleId is not null) {
                dc.Entry(trackedTicket).Property(it => it.PmRuleId).CurrentValue = localTicket.PmRuleId;
                dc.Entry(trackedTicket).Property(it => it.PmRuleId).IsModified = true;
                hasCaseRelationshipChanges = true;
            }

            // For WTs, the payload's location is used first, and the snapshot's LocationId is the
            // fallback when the payload location cannot be resolved locally.
            _ = refreshedWorkTicketsBySyncId.TryGetValue(pair.Key, out var refreshedTicket);
            var refreshedLocationId = await ResolveLocalLocationIdAsync(dc, refreshedTicket?.Location?.Id, ct);
            if (
                refreshedLocationId is null
                && localTicket.LocationId is not null
            ) {
                refreshedLocationId = localTicket.LocationId;
            }

            if (
                refreshedLocationId.HasValue
                && trackedTicket.LocationId != refreshedLocationId.Value
            ) {
                dc.Entry(trackedTicket).Property(it => it.LocationId).CurrentValue = refreshedLocationId.Value;
                dc.Entry(trackedTicket).Property(it => it.LocationId).IsModified = true;
                hasCaseRelationshipChanges = true;
            }
        }

        // This one save also persists any SRAssignee rows added by RestoreCaseAssigneesAsync,
        // because adding an assignee sets the flag.
        if (hasCaseRelationshipChanges) {
            _ = await dc.SaveChangesAsync(ct);
        }
    }

    /// <summary>
    /// Returns true only when the snapshot has a positive SyncId and at least one resolvable
    /// assignee, the payload's matching entry has an empty Assigned list rather than a null one,
    /// and that entry looks sparse.
    /// </summary>
    private static bool ShouldRestoreLocalCaseAssignees(
        MobileListResult<SR_MDTO>? result,
        SR? localCase
    ) {
        if (localCase?.SyncId is not > 0 || !HasLocalCaseAssignees(localCase)) {
            return false;
        }

        var refreshedCase = result?.Data?.FirstOrDefault(it =>
            it is not null && it.Id == localCase.SyncId!.Value
        );
        return refreshedCase?.Assigned is { Count: 0 }
            && IsSparsePostCreateCasePayload(refreshedCase, localCase);
    }

    /// <summary>
    /// Sparse means the payload's Name is blank while the local Name is not, and at least one
    /// identity or classification field is also missing. Example: a blank Name plus a null Priority
    /// while local PriorityId is 4 gives true.
    /// </summary>
    private static bool IsSparsePostCreateCasePayload(SR_MDTO? refreshedCase, SR? localCase) {
        if (refreshedCase is null || localCase is null) {
            return false;
        }

        if (!IsMissingString(refreshedCase.Name, localCase.Name)) {
            return false;
        }

        var hasOnlyIdentityFields = IsMissingDate(refreshedCase.ReportedOn, localCase.ReportedOn)
            || IsMissingDate(refreshedCase.Created, localCase.Created)
            || IsMissingReference(refreshedCase.CreatedBy, localCase.CreatedById, localCase.CreatedBy);
        var hasOnlyClassificationFields = IsMissingReference(refreshedCase.Priority, localCase.PriorityId, localCase.Priority)
            || IsMissingReference(refreshedCase.Category, localCase.CategoryId, localCase.Category)
            || IsMissingReference(refreshedCase.State, localCase.StateId, localCase.State)
            || IsMissingReference(refreshedCase.Contract, localCase.ContractId, localCase.Contract)
            || IsMissingReference(refreshedCase.Location, localCase.LocationId, localCase.Location);

        return hasOnlyIdentityFields || hasOnlyClassificationFields;
    }

    /// <summary>
    /// An assignee counts when it has a positive UserId, User.Id or User.SyncId, which are the same
    /// three sources that ResolveAssigneeUserIdAsync tries.
    /// </summary>
    private static bool HasLocalCaseAssignees(SR localCase)
        => localCase?.Assigned?.Any(it =>
            it is not null
            && (it.UserId is > 0 || it.User?.Id > 0 || it.User?.SyncId > 0)
        ) == true;

    /// <summary>
    /// A value is missing when the payload has nothing and the local value has something. Both
    /// empty does not count as missing.
    /// </summary>
    private static bool IsMissingString(string? refreshedValue, string? localValue)
        => string.IsNullOrWhiteSpace(refreshedValue) && !string.IsNullOrWhiteSpace(localValue);

    private static bool IsMissingDate(DateTime? refreshedValue, DateTime? localValue)
        => refreshedValue is null && localValue is not null;

    /// <summary>
    /// A payload reference with a positive Id is never missing. Otherwise it is missing when the
    /// local side has any positive id: the foreign key, the navigation's Id, or its SyncId.
    /// </summary>
    private static bool IsMissingReference<TDto, TEntity>(
        TDto? refreshedValue,
        long? localId,
        TEntity? localValue
    ) where TDto : class, IModelId where TEntity : DataEntity {
        var refreshedId = refreshedValue?.Id;
        if (refreshedId > 0) {
            return false;
        }

        return localId > 0
            || localValue?.Id > 0
            || localValue?.SyncId > 0;
    }

    private async Task<RefreshResponse?> ExecuteRefreshRequestAsync(
        ImmsClient client,
        SRsGet request,
        CancellationToken ct
    ) {
        // The policy receives a factory instead of a built request, so it creates the
        // HttpRequestMessage itself through client.SR.NewRefreshRequest.
        return await client.HttpRequestExecutionPolicy
            .SendAsync(
                () => client.SR.NewRefreshRequest(request),
                async (httpRequest, executionCt) => {
                    HttpResponseMessage response;
                    try {
                        response = await client.HttpClient.SendAsync(
                            httpRequest,
                            HttpCompletionOption.ResponseHeadersRead,
                            executionCt
                        );
                    } catch (OperationCanceledException ex) when (!executionCt.IsCancellationRequested) {
                        throw new TimeoutException(
                            $"HTTP request timeout ({client.HttpClient.Timeout}) -- {httpRequest.Method} {httpRequest.RequestUri}",
                            ex
                        );
                    }

                    // The response is disposed once the body is read, whether reading succeeds or
                    // throws.
                    using (response) {
                        if (!response.IsSuccessStatusCode) {
                            throw await HttpStatusCodeException.CreateFromAsync(response, executionCt).ConfigureAwait(false);
                        }

                        if (response.Content is null) {
                            throw new InvalidOperationException(
                                "SR refresh response content was unexpectedly null."
                            );
                        }

                        // The body is buffered as bytes because it is read twice, once by
                        // JsonDocument for the lead check and once by the DTO serializer.
                        var payloadBytes = await response.Content.ReadAsByteArrayAsync(executionCt);
                        var leadClearedWorkTicketSyncIds = GetLeadClearedWorkTicketSyncIds(
                            payloadBytes,
                            WorkTicketSyncId
                        );
                        await using var payloadStream = new MemoryStream(payloadBytes, writable: false);
                        var refreshResult = await client.DtoSerializer.Deserialize<MobileListResult<SR_MDTO>>(
                            payloadStream,
                            executionCt
                        );
                        return new RefreshResponse(refreshResult, leadClearedWorkTicketSyncIds);
                    }
                },
                ct
            );
    }

    /// <summary>
    /// Carries the deserialized payload together with the WT ids whose lead the raw JSON cleared.
    /// </summary>
    private sealed record RefreshResponse(
        MobileListResult<SR_MDTO>? Content,
        IReadOnlySet<long> LeadClearedWorkTicketSyncIds
    );

    /// <summary>
    /// Example: target 9, WT 9 with no "lead" property, WT 8 with "lead": null, and WT 6 with a
    /// lead object give {9, 8}. Property names are matched case-sensitively, and JsonDocument.Parse
    /// throws on malformed JSON.
    /// </summary>
    private static HashSet<long> GetLeadClearedWorkTicketSyncIds(
        byte[]? payloadBytes,
        long? targetWorkTicketSyncId
    ) {
        var result = new HashSet<long>();
        if (payloadBytes is null || payloadBytes.Length == 0) {
            return result;
        }

        using var document = JsonDocument.Parse(payloadBytes);
        if (
            !document.RootElement.TryGetProperty("data", out var data)
            || data.ValueKind != JsonValueKind.Array
        ) {
            return result;
        }

        foreach (var serviceRequest in data.EnumerateArray()) {
            if (
                !serviceRequest.TryGetProperty("workTickets", out var workTickets)
                || workTickets.ValueKind != JsonValueKind.Array
            ) {
                continue;
            }

            foreach (var workTicket in workTickets.EnumerateArray()) {
                if (
                    workTicket.ValueKind != JsonValueKind.Object
                    || !workTicket.TryGetProperty("id", out var idElement)
                    || !TryGetWorkTicketSyncId(idElement, out var workTicketSyncId)
                ) {
                    continue;
                }

                if (workTicket.TryGetProperty("lead", out var leadElement)) {
                    if (leadElement.ValueKind == JsonValueKind.Null) {
                        result.Add(workTicketSyncId);
                    }
                } else if (targetWorkTicketSyncId == workTicketSyncId) {
                    result.Add(workTicketSyncId);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// The id may arrive as a JSON string or a number. Example: "15" gives 15. Any other kind, or a
    /// value that cannot be parsed, returns false.
    /// </summary>
    private static bool TryGetWorkTicketSyncId(
        JsonElement idElement,
        out long workTicketSyncId
    ) {
        workTicketSyncId = 0;
        return idElement.ValueKind switch {
            JsonValueKind.String => long.TryParse(idElement.GetString(), out workTicketSyncId),
            JsonValueKind.Number => idElement.TryGetInt64(out workTicketSyncId),
            _ => false
        };
    }

    /// <summary>
    /// Adds SRAssignee rows for snapshot assignees whose resolved user is not already on the SR.
    /// HashSet.Add removes duplicates both against existing rows and among the snapshot assignees
    /// themselves, and the caller does the saving.
    /// </summary>
    private static async Task<bool> RestoreCaseAssigneesAsync(
        DataContext dc,
        long caseId,
        bool restoreLocalCaseAssignees,
        SR? localCase,
        CancellationToken ct
    ) {
        if (!restoreLocalCaseAssignees || localCase?.Assigned is null) {
            return false;
        }

        var localAssignees = localCase.Assigned.Where(static it => it is not null).ToArray();
        if (localAssignees.Length == 0) {
            return false;
        }

        var existingUserIds = await dc.Set<SRAssignee>()
            .Where(it => it.SrId == caseId && it.UserId.HasValue)
            .Select(it => it.UserId!.Value)
            .ToHashSetAsync(ct);

        var addedAssignee = false;
        foreach (var localAssignee in localAssignees) {
            var resolvedUserId = await ResolveAssigneeUserIdAsync(dc, localAssignee, ct);
            if (!resolvedUserId.HasValue || !existingUserIds.Add(resolvedUserId.Value)) {
                continue;
            }

            dc.Set<SRAssignee>().Add(new SRAssignee {
                SyncId = localAssignee.SyncId,
                SyncStatus = localAssignee.SyncStatus,
                SrId = caseId,
                UserId = resolvedUserId.Value
            });
            addedAssignee = true;
        }

        return addedAssignee;
    }

    /// <summary>
    /// Resolves the user in order: the assignee's UserId, then User.Id, then a lookup of the local
    /// User by User.SyncId. It returns null when none of these is positive or no user matches.
    /// </summary>
    private static Task<long?> ResolveAssigneeUserIdAsync(
        DataContext dc,
        SRAssignee? assignee,
        CancellationToken ct
    ) {
        if (assignee?.UserId is > 0) {
            return Task.FromResult(assignee.UserId);
        }

        if (assignee?.User?.Id > 0) {
            return Task.FromResult((long?)assignee.User.Id);
        }

        if (assignee?.User?.SyncId is not > 0) {
            return Task.FromResult((long?)null);
        }

        return dc.Set<User>()
            .Where(it => it.SyncId == assignee.User.SyncId.Value)
            .Select(it => (long?)it.Id)
            .FirstOrDefaultAsync(ct);
    }

    /// <summary>
    /// Translates a server location id into the local Location.Id. It returns null for a
    /// non-positive id or when no local row has that SyncId.
    /// </summary>
    private static Task<long?> ResolveLocalLocationIdAsync(
        DataContext dc,
        long? locationSyncId,
        CancellationToken ct
    ) {
        if (locationSyncId is not > 0) {
            return Task.FromResult((long?)null);
        }

        return dc.Set<Location>()
            .Where(it => it.SyncId == locationSyncId.Value)
            .Select(it => (long?)it.Id)
            .FirstOrDefaultAsync(ct);
    }

    /// <summary>
    /// Local FileMetaData rows that have the same digest as a payload file, no SyncId and Default
    /// status receive the payload's id and are marked Synchronized. The rows are only marked for
    /// update here, and the caller's hook saves them.
    /// </summary>
    private static async Task UpdateFileMetadataObjectsAsync<T>(
        DbContext dc,
        IEnumerable<T>? data,
        CancellationToken ct
    ) where T : IClassCode {
        var fileDtoObjects = GetFileMetaDataDtoObjects(data);
        if (!fileDtoObjects.Any()) {
            return;
        }

        var filesWithNullSyncId = await dc.FindFileMetaDataByDigestsAsync<FileMetaData>(
            fileDtoObjects.Select(it => it.Digest),
            q => q.Where(it => it.SyncId == null && it.SyncStatus == DataSyncStatus.Default),
            ct
        );
        if (filesWithNullSyncId.Count == 0) {
            return;
        }

        filesWithNullSyncId.ForEach(it => {
            // Digests are byte arrays, so they are compared structurally. First always succeeds
            // because the rows were found by these same digests.
            it.SyncId = fileDtoObjects
                .First(dto => StructuralEqualityComparer<byte[]>.Default.Equals(dto.Digest, it.Digest))
                .Id;
            it.SyncStatus = DataSyncStatus.Synchronized;
        });
        dc.UpdateRange(filesWithNullSyncId);
    }

    /// <summary>
    /// Walks every payload item and collects the FileMetaData_DTO nodes that have a digest, keyed
    /// by Id, so a later DTO with the same Id replaces an earlier one. The callback returns true
    /// for every node.
    /// </summary>
    private static ICollection<FileMetaData_DTO> GetFileMetaDataDtoObjects<T>(IEnumerable<T>? data)
        where T : IClassCode {
        var files = new Dictionary<long, FileMetaData_DTO>();
        foreach (var item in data ?? []) {
            Data.Import.DataModelWalker.Walk(item,
                (dto, _) => {
                    if (dto is FileMetaData_DTO dtoFileMetaData && dtoFileMetaData.Digest is not null) {
                        files[dtoFileMetaData.Id] = dtoFileMetaData;
                    }

                    return true;
                }
            );
        }

        return files.Values;
    }
}
