/*
 * Builds a per-contract summary of the open WT rows assigned to the current user, with counts that
 * are due today, past due and open in total. Execute loads a contract name-to-id map, gets the
 * local day range, runs one grouped query and turns its dictionary into records sorted by contract
 * name. GetMyAssignedWorkTicketIds supplies the assigned-id set used inside that query's filter.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Linq.Expressions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

public sealed class GetMyWorkTicketsModelAction
    : BaseHomeScreenAction
        , IDataAction<MyWorkTicketsModel>
{
    private readonly ILogger logger = Logging.GetLogger<GetMyWorkTicketsModelAction>();
    private const string TypeName = nameof(GetMyWorkTicketsModelAction);

    public async Task<MyWorkTicketsModel> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        var totalWatchStartTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();

        logger.LogInformation("Executing {TypeName} ...", TypeName);

        // Contracts are matched to the grouped results by name, because the query groups on the
        // contract name rather than on its id.
        var contractNameToId = await GetContractNameToIdDictionaryAsync(dc, ct: ct);

        // The range runs from midnight today up to midnight tomorrow, and tomorrow is exclusive,
        // so a row scheduled exactly at tomorrow's midnight is not counted as due today.
        var (today, tomorrow) = DateHelper.GetLocalTodayRange();

        var ticketCountByContractNameDictionary = await GetOpenWorkTicketsAsync(dc, today, tomorrow, ct);

        // Records is left as an unevaluated sequence, so the projection and sort run each time a
        // caller enumerates it.
        var model = new MyWorkTicketsModel
        {
            Records = ticketCountByContractNameDictionary
                .Select(entry => new MyWorkTicketsModel.Record
                {
                    ContractId = contractNameToId.GetOrDefault(entry.Key),
                    ContractName = entry.Key,
                    DueTodayCount = entry.Value.DueToday,
                    PastDueCount = entry.Value.PastDue,
                    AllOpenCount = entry.Value.AllOpen,
                })
                .OrderBy(record => record.ContractName),
        };

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

        return model;
    }

    private readonly record struct WorkTicketCounts(int DueToday, int PastDue, int AllOpen);

    /// <summary>
    /// For example, with today at midnight, a row scheduled yesterday counts as PastDue, one
    /// scheduled today at noon counts as DueToday, and one with no Scheduled value counts only in
    /// AllOpen. A row is dropped if any of its state's logicals has a kind in
    /// NotOpenStateLogicalSet, or if its contract name is blank.
    /// </summary>
    private Task<Dictionary<string, WorkTicketCounts>> GetOpenWorkTicketsAsync(DataContext dc, DateTime today, DateTime tomorrow, CancellationToken ct)
    {
        return dc.Set<WT>()
            .Join(
                dc.Set<Contract>(),
                wt => wt.ContractId,
                contract => contract.Id,
                (wt, contract) => new { Wt = wt, Contract = contract }
            )
            .Join(
                dc.Set<WTState>(),
                record => record.Wt.StateId,
                state => state.Id,
                (record, state) => new { record.Wt, record.Contract, State = state }
            )
            .Where(it => it.State.Logicals
                             .All(l => !WTState.NotOpenStateLogicalSet.Contains(l.Kind))
                     && !string.IsNullOrWhiteSpace(it.Contract.Name)
                     && GetMyAssignedWorkTicketIds(dc).Contains(it.Wt.Id)
            )
            .Select(it => new { it.Contract.Name, it.Wt.Scheduled })
            .GroupBy(it => it.Name)
            .Select(g => new
            {
                Name = g.Key,
                DueToday = g.Count(it => it.Scheduled.HasValue && it.Scheduled >= today && it.Scheduled < tomorrow),
                PastDue = g.Count(it => it.Scheduled.HasValue && it.Scheduled < today),
                AllOpen = g.Count(),
            })
            .ToDictionaryAsync(
                keySelector: it => it.Name,
                elementSelector: it => new WorkTicketCounts(it.DueToday, it.PastDue, it.AllOpen),
                ct
            );
    }

    /// <summary>
    /// Assignees are matched on the user's SyncId equalling the UserId from the base action.
    /// </summary>
    private IQueryable<long> GetMyAssignedWorkTicketIds(DataContext dc)
    {
        return dc.Set<WTAssignee>()
            .Where(it => it.User.SyncId == UserId)
            .Select(it => it.WtId.Value);
    }
}
