/*
 * Resolves a set of optional task ids for the given contracts by running three database steps in
 * order: form tasks, form task set template ids, then the optional-task step that combines the
 * first two results. Template ids come first from the task sets of form tasks whose WT belongs to
 * one of the contracts. Only when that yields nothing does it fall back to state machines linked
 * to the contracts' WTs by category and contract. Each step logs its own elapsed time, and the
 * total is logged at the end.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Utilities;

public sealed class OptionalWtFormTasksWorkFormPdfRevisionResolver(HashSet<long> contractIds) : BaseOptionalTasksWorkFormPdfRevisionResolver(contractIds)
{
    public async Task<HashSet<long>> ResolveAsync(DbContext dc, CancellationToken ct = default)
    {
        // An empty contract set returns an empty result without querying the database.
        if (ContractIds.Count is 0)
        {
            return [];
        }

        // totalWatch spans every step, while stepWatch is restarted before each step so that each
        // log line reports only that step's time.
        var totalWatch = Stopwatch.StartNew();
        var stepWatch = Stopwatch.StartNew();
        var wtFormTasks = await DoGetWtFormTasksAsync(dc, ct);
        Logger.LogInformation("{TypeName} resolved wt form tasks in contract(s). Elapsed: {Elapsed}", GetType().Name, stepWatch.Elapsed);

        stepWatch.Restart();
        var taskSetTemplateIds = await GetFormTaskSetTemplateIdsAsync(dc, ct);
        Logger.LogInformation("{TypeName} resolved wt form task set templates in contract(s). Elapsed: {Elapsed}", GetType().Name, stepWatch.Elapsed);

        stepWatch.Restart();
        var optionalTaskIds = await GetOptionalTasksAsync(dc, wtFormTasks, taskSetTemplateIds, ct);
        Logger.LogInformation("{TypeName} resolved wt form optional task ids. Elapsed: {Elapsed}", GetType().Name, stepWatch.Elapsed);
        Logger.LogInformation("{TypeName} resolved wt form tasks work form pdf revision ids. Elapsed: {Elapsed}", GetType().Name, totalWatch.Elapsed);

        return optionalTaskIds;
    }

    /// <summary>
    /// Joins links to WTs on the composite key of category and contract; the explicit non-null
    /// checks drop rows where either key part is null, and collecting into a HashSet removes
    /// duplicate machine ids shared by several WTs.
    /// </summary>
    private Task<HashSet<long>> DoGetWtStateMachinesAsync(DbContext dc, CancellationToken ct)
        => dc.Set<WTStateMachineLink>().Join(
            dc.Set<WT>(),
            link => new { link.CategoryId, link.ContractId },
            wt => new { wt.CategoryId, wt.ContractId },
            (link, wt) => new { link, wt })
            .Where(it => it.link.CategoryId != null && it.link.MachineId != null && it.link.ContractId != null &&
                it.wt.CategoryId != null && it.wt.ContractId != null && ContractIds.Contains(it.wt.ContractId.Value))
            .Select(it => it.link.MachineId!.Value)
            .ToHashSetAsync(ct);

    private async Task<HashSet<long>> GetFormTaskSetTemplateIdsAsync(DbContext dc, CancellationToken ct = default)
    {
        // The first join keeps form tasks whose WT has a category and an in-scope contract and
        // yields their TaskSetId; the second maps each of those ids to its task set's template id,
        // skipping task sets without one.
        var taskSetTemplateIds = await dc.Set<WTFormTask>()
            .Join(
                dc.Set<WT>().Where(it => it.CategoryId != null && it.ContractId != null && ContractIds.Contains(it.ContractId.Value)),
                static wtFormTask => wtFormTask.WtId,
                static wt => wt.Id,
                (wtFormTask, wt) => wtFormTask.TaskSetId)
            .Join(
                dc.Set<TaskSet>().Where(static it => it.TaskSetTemplateId != null),
                static taskSetId => taskSetId,
                static taskSet => taskSet.Id,
                (data, taskSet) => taskSet.TaskSetTemplateId!.Value)
            .ToHashSetAsync(ct);

        IQueryable<WTFormTaskSetTemplate> taskSetTemplateQuery = dc.Set<WTFormTaskSetTemplate>();
        // When task sets produced template ids, the result is limited to template rows with
        // exactly those ids, with no contract or Disabled check; ids with no matching template row
        // drop out.
        if (taskSetTemplateIds.Count is not 0)
        {
            taskSetTemplateQuery = taskSetTemplateQuery.Where(it => taskSetTemplateIds.Contains(it.Id));
        }
        else
        {
            // Fallback: keeps templates whose state machine is linked to a WT in scope, whose own
            // contract is in the set, and whose Disabled is not true.
            var stateMachineWatch = Stopwatch.StartNew();
            var stateMachineIds = await DoGetWtStateMachinesAsync(dc, ct);
            Logger.LogInformation("{TypeName} resolved wt state machine ids in contract(s). Elapsed: {Elapsed}", GetType().Name, stateMachineWatch.Elapsed);
            taskSetTemplateQuery = taskSetTemplateQuery.Where(it => it.StateMachineId != null && stateMachineIds.Contains(it.StateMachineId.Value) &&
                it.ContractId != null && ContractIds.Contains(it.ContractId.Value) && it.Disabled != true);
        }
        
        return await taskSetTemplateQuery.Select(static it => it.Id).ToHashSetAsync(ct);
    }
}
