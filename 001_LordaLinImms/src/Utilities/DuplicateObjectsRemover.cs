/*
 * Given a map from entity type names to lists of model objects, this finds local rows whose SyncId
 * matches an incoming object's id and bulk-deletes their child rows: contract default assignees,
 * category state-machine links and attribute state behaviors, and the logical states and reasons
 * of four state types. The parent rows themselves are left in place. All steps share one
 * transaction and run in a fixed order, followed by a save and a commit. If any step throws, the
 * transaction is disposed without being committed.
 */
using System.Diagnostics;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities;

public sealed class DuplicateObjectsRemover
{
    private readonly ILogger logger = Logging.GetLogger<DuplicateObjectsRemover>();

    public async Task ProcessAsync(DataContext dc,
        IDictionary<string, IList<IModelId>> entities,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(entities);

        // Timing starts before the transaction opens, so the logged elapsed time also covers the
        // save and the commit.
        var totalWatch = Stopwatch.StartNew(); // overall timer

        logger.LogInformation("Starting duplicate static data object processing ...");

        // One transaction spans every bulk delete so that none is committed unless all of them
        // finish; the finally block disposes it on both the success and the failure path.
        var tx = await dc.BeginTransactionAsync(ct);
        try
        {
            await DoProcessContractDefaultAssigneesAsync(dc, entities, ct);
            await DoProcessSrCategoriesAsync(dc, entities, ct);
            await DoProcessStatesAsync<SRState, SRStateReason, SRLogicalState>(dc, entities, ct);
            await DoProcessStatesAsync<WTState, WTStateReason, WTLogicalState>(dc, entities, ct);
            await DoProcessStatesAsync<DeviceState, DeviceStateReason, DeviceLogicalState>(dc, entities, ct);
            await DoProcessStatesAsync<AssetState, AssetStateReason, InventoryLogicalState>(dc, entities, ct);

            // Tracked changes are saved inside the same transaction before it commits.
            await dc.SaveChangesAsync(ct);
            await tx.CommitAsync(ct);

            logger.LogInformation(
                "Completed duplicate static data object processing. Elapsed: {Elapsed}",
                totalWatch.Elapsed);
        }
        finally
        {
            if (tx != null)
                await tx.DisposeAsync();
        }
    }

    /// <summary>
    /// The lookup key is the CLR type name, so the SRState call reads the "SRState" list; absent or
    /// empty lists skip the type entirely.
    /// </summary>
    private static async Task DoProcessStatesAsync<TEntity, TStateReason, TLogicalState>(
        DataContext dc,
        IDictionary<string, IList<IModelId>> entities,
        CancellationToken ct)
        where TEntity : EntityState<TStateReason, TLogicalState>
        where TStateReason : StateReason
        where TLogicalState : LogicalState
    {
        var stateObjs = entities.GetOrDefault(typeof(TEntity).Name);
        if (stateObjs != null && stateObjs.Any())
        {
            // Incoming ids are collected into a set, which also drops duplicates, and the query
            // then filters on it with Contains.
            var stateSyncIds = stateObjs!.GetIds().ToHashSet();

            // find state entities
            var stateIds = await dc.Set<TEntity>()
                .Include(it => it.Logicals)
                .Include(it => it.Reasons)
                .Where(it => it.SyncId.HasValue && stateSyncIds.Contains(it.SyncId!.Value))
                .Select(it => it.Id)
                .ToListAsync(ct);

            // Logical states and reasons are both matched by StateId against the local ids found
            // above; when no local state matches, no delete runs.
            if (stateIds.Count > 0)
            {
                await dc.Set<TLogicalState>()
                    .Where(it => it.StateId.HasValue && stateIds!.Contains(it.StateId!.Value))
                    .ExecuteDeleteWithBackoffAsync(ct);

                await dc.Set<TStateReason>()
                    .Where(it => it.StateId.HasValue && stateIds!.Contains(it.StateId!.Value))
                    .ExecuteDeleteWithBackoffAsync(ct);
            }
        }
    }

    /// <summary>
    /// For each SRCategory matched by SyncId, deletes its SR and WT state-machine links and the
    /// state behaviors of its attributes.
    /// </summary>
    private static async Task DoProcessSrCategoriesAsync(DataContext dc,
        IDictionary<string, IList<IModelId>> entities,
        CancellationToken ct)
    {
        var srCategoryObjs = entities.GetOrDefault("SRCategory");
        if (srCategoryObjs == null || !srCategoryObjs.Any())
            return;

        var categorySyncIds = srCategoryObjs!.GetIds().ToHashSet();

        var categoryIds = await dc.Set<SRCategory>()
                .Include(it => it.SrMachines)
                .Include(it => it.WtMachines)
                .Where(it => it.SyncId.HasValue && categorySyncIds.Contains(it.SyncId.Value))
                .Select(it => it.Id)
                .ToListAsync(ct);
        if (categoryIds.Count == 0)
            return;

        //
        // Load all SRCategoryAttribute ids for efficient delete
        //
        var srCategoryAttributeIds = await dc.Set<SRCategoryAttribute>()
                .Where(it => it.CategoryId.HasValue && categoryIds.Contains(it.CategoryId.Value))
                .Select(it => it.Id)
                .ToListAsync(ct);

        // Delete SRStatemachineLinks by category id
        await dc.Set<SRStateMachineLink>()
                .Where(it => it.CategoryId.HasValue && categoryIds.Contains(it.CategoryId.Value))
                .ExecuteDeleteWithBackoffAsync(ct);

        // Delete WTStatemachineLinks by category id
        await dc.Set<WTStateMachineLink>()
                .Where(it => it.CategoryId.HasValue && categoryIds.Contains(it.CategoryId.Value))
                .ExecuteDeleteWithBackoffAsync(ct);

        // Without attributes there are no behaviors to delete, so only the link deletes above
        // apply.
        if (srCategoryAttributeIds.Count == 0)
            return;

        // Delete SRCategoryAttributeStateBehavior
        if (srCategoryAttributeIds.Count <= AppConstants.SqliteInChunkSize)
        {
            await dc.Set<SRCategoryAttributeStateBehavior>()
                    .Where(it => it.AssociationId.HasValue && srCategoryAttributeIds.Contains(it.AssociationId.Value))
                    .ExecuteDeleteWithBackoffAsync(ct);
            return;
        }

        // The temp table holds the attribute ids, and behaviors are deleted by joining on their
        // AssociationId column; the scope is disposed in finally even if the delete throws.
        var attributeScope =
            await dc.CreateTempTableScopeAsync("TempDelete_SrCategoryAttributeIds", srCategoryAttributeIds, ct);
        try
        {
            await attributeScope.DeleteViaJoinAsync<SRCategoryAttributeStateBehavior>(dc, "AssociationId", ct);
        }
        finally
        {
            if (attributeScope != null)
                await attributeScope.DisposeAsync();
        }
    }

    /// <summary>
    /// Removes the default assignees of every local contract whose SyncId matches an incoming
    /// "Contract" object, and does nothing when no contract matches.
    /// </summary>
    private static async Task DoProcessContractDefaultAssigneesAsync(DataContext dc,
        IDictionary<string, IList<IModelId>> entities,
        CancellationToken ct)
    {
        var contractObjs = entities.GetOrDefault("Contract");
        if (contractObjs == null || !contractObjs.Any())
            return;

        var contractSyncIds = contractObjs!.GetIds().ToHashSet();

        var contractIds = await dc.Set<Contract>()
                .Where(it => it.SyncId.HasValue && contractSyncIds.Contains(it.SyncId.Value))
                .Select(it => it.Id)
                .ToListAsync(ct);
        if (contractIds.Count == 0)
            return;

        // Delete default assignees
        await dc.Set<ContractDefaultAssignee>()
                .Where(it => it.ContractId.HasValue && contractIds.Contains(it.ContractId.Value))
                .ExecuteDeleteWithBackoffAsync(ct);
    }
}
