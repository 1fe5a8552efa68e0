/*
 * Removes unsynced automatic workflow transitions on a case when another update of the same case
 * carries the same transition. A first query finds candidate case updates joined to their
 * state-update records. A second query fetches the same rows again, grouped per case, and an
 * in-memory pass keeps the candidates whose transition matches another update in that case. The
 * kept case-update and state-update ids are batch-deleted, and their combined count goes back to
 * the caller.
 */
using System.Diagnostics;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using SRUpdate = LordaLin.Imms.Data.Entities.SRUpdate;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Its only state is the logger, so a fresh instance can be created for each run.
/// </summary>
public class DeleteOrphanCaseAutomaticTransitionsAction : IDataAction
{
    #region IDataAction

    /// <summary>
    /// Runs the cleanup and throws away the deleted row count.
    /// </summary>
    public async Task Execute(DataContext dc, CancellationToken ct = new())
    {
        await ExecuteWithDeletedRowCountAsync(dc, ct);
    }

    /// <summary>
    /// Throws on a null context, and returns 0 with no second query and no deletes when there are
    /// no candidates.
    /// </summary>
    public async Task<int> ExecuteWithDeletedRowCountAsync(DataContext dc, CancellationToken ct = new())
    {
        if (dc == null)
            throw new ArgumentNullException(nameof(dc));

        var startTimestamp = Stopwatch.GetTimestamp();

        logger.LogInformation("Executing {TypeName} ...", TypeName);

        // A candidate must be unsynced, point at both a case and a state update, carry the
        // automatic workflow description, and join to a state-update record that has a transition
        // id.
        var candidateRows = await
            (from srUpdate in dc.Set<SRUpdate>()
             where srUpdate.SyncId == null &&
                   srUpdate.SyncStatus == DataSyncStatus.Default &&
                   srUpdate.SrId != null &&
                   srUpdate.StateUpdateId != null &&
                   srUpdate.Description == AppResources.AutomaticWorkflowUpdate
             join stateUpdate in dc.Set<SRStateUpdateRecord>().Where(it =>
                 it.TransitionId != null) on srUpdate.StateUpdateId.Value equals stateUpdate.Id
             select new
             {
                 SRUpdateId = srUpdate.Id,
                 CaseId = srUpdate.SrId.Value,
                 StateUpdateId = stateUpdate.Id,
                 TransitionId = stateUpdate.TransitionId!.Value
             }).ToListAsync(ct);

        if (candidateRows.Count == 0)
        {
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(startTimestamp));
            return 0;
        }

        // The distinct case ids narrow the second query, so three candidates on two cases give a
        // set of two ids.
        var caseIds = candidateRows.Select(it => it.CaseId).ToHashSet();
        // Reruns the same filter only for the candidate cases and collects each case's updates with
        // their transition ids, so it is bounded by the number of distinct cases found above.
        var transitionIdsByCaseId = await
            (from srUpdate in dc.Set<SRUpdate>()
             where srUpdate.SyncId == null &&
                   srUpdate.SyncStatus == DataSyncStatus.Default &&
                   srUpdate.SrId != null &&
                   caseIds.Contains(srUpdate.SrId.Value) &&
                   srUpdate.StateUpdateId != null &&
                   srUpdate.Description == AppResources.AutomaticWorkflowUpdate
             join stateUpdate in dc.Set<SRStateUpdateRecord>().Where(it =>
                 it.TransitionId != null) on srUpdate.StateUpdateId.Value equals stateUpdate.Id
             select new
             {
                 SRUpdateId = srUpdate.Id,
                 CaseId = srUpdate.SrId.Value,
                 TransitionId = stateUpdate.TransitionId!.Value
             })
            .GroupBy(it => it.CaseId)
            .ToDictionaryAsync(
                it => it.Key,
                it => it.Select(transition => (transition.SRUpdateId, transition.TransitionId)).ToHashSet(),
                ct);

        // Sets keep each id once, so a state update shared by several case updates is deleted and
        // counted only once.
        var srUpdateIdsToDelete = new HashSet<long>();
        var stateUpdateIdsToDelete = new HashSet<long>();

        // Example: case 7 has updates 10 and 11, both on transition 3, and update 12 on transition
        // 4; 10 and 11 each find the other, so both are marked, while 12 finds no match and stays.
        foreach (var candidateRow in candidateRows)
        {
            // Keeps only candidates whose transition appears among its case's other collected
            // updates; anything missing is skipped, not deleted.
            if (!transitionIdsByCaseId.TryGetValue(candidateRow.CaseId, out var transitionIds) ||
                !transitionIds.Any(it => it.TransitionId == candidateRow.TransitionId && it.SRUpdateId != candidateRow.SRUpdateId))
                continue;

            srUpdateIdsToDelete.Add(candidateRow.SRUpdateId);
            stateUpdateIdsToDelete.Add(candidateRow.StateUpdateId);
        }

        if (srUpdateIdsToDelete.Any() || stateUpdateIdsToDelete.Any())
        {
            // State-update records are deleted before the case updates that reference them.
            await dc.BatchDeleteObjectsByIdsAsync<SRStateUpdateRecord>(stateUpdateIdsToDelete, false, ct);
            await dc.BatchDeleteObjectsByIdsAsync<SRUpdate>(srUpdateIdsToDelete, false, ct);
        }

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(startTimestamp));
        // Both kinds of rows are counted, so two marked candidates with distinct state updates
        // report 4.
        return srUpdateIdsToDelete.Count + stateUpdateIdsToDelete.Count;
    }

    #endregion

    #region Members

    private const string TypeName = nameof(DeleteOrphanCaseAutomaticTransitionsAction);

    readonly ILogger logger = Logging.GetLogger<DeleteOrphanCaseAutomaticTransitionsAction>();

    #endregion
}
