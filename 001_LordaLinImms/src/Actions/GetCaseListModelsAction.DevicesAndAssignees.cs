/*
 * Builds two lookups keyed by SrId for a set of case-list rows: the device names on each case's
 * enabled device issues, and the full names of each case's assignees. Both methods take the
 * distinct SrIds, query them in chunks from SqliteParameterChunker, join on the server and merge
 * every chunk's rows into one dictionary. Cases with no matching rows get no key, so callers must
 * treat a missing key as an empty list.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Models.QueryModels;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Actions;

public sealed partial class GetCaseListModelsAction : IDataAction<CaseListDataModel>, IPageable
{
    #region Private

    private async Task<Dictionary<long, List<string>>> GetSrDeviceIssueListModelAsync(DataContext dc,
                                                                                      CaseListQueryModel[] caseBasicModels,
                                                                                      CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // A HashSet drops repeated SrIds, so rows sharing a case add only one query parameter.
        var srIds = caseBasicModels
            .Select(model => model.SrId)
            .ToHashSet();

        if (srIds is null || srIds.Count is 0)
            return [];

        var result = new Dictionary<long, List<string>>(srIds.Count);

        // chunk SrIds to respect the SQLite parameter counter limit
        // https://learn.microsoft.com/en-us/ef/core/querying/sql-queries?tabs=sqlserver#passing-parameters
        foreach (var srIdChunk in SqliteParameterChunker.Chunk(srIds))
        {
            ct.ThrowIfCancellationRequested();

            // Both the issue and the device must be enabled; an issue pointing at a disabled
            // device is dropped by the inner join.
            var q = dc.Set<DeviceIssue>()
                .Where(d => srIdChunk.Contains(d.SrId) && !d.Disabled);

            var it = dc.Set<Device>()
                .Where(it => !it.Disabled);

            // perform the join server-side, project DTF row, bring back a list of DTF that need grouping client-side
            var rows = await q.Join(
                    it,
                    di => di.DeviceId,
                    d => d.Id,
                    (di, d) => new { di.SrId, d.Name })
                .AsNoTracking()
                .ToListAsync(ct);

            foreach (var row in rows)
            {
                // The list is created and stored on first sight of an SrId, and later rows append
                // to that same instance. Two issues on one device add its name twice.
                if (!result.TryGetValue(row.SrId, out var list))
                {
                    list = [];
                    result[row.SrId] = list;
                }

                list.Add(row.Name);
            }
        }

        return result;
    }

    private async Task<Dictionary<long, List<string>>> GetSrAssigneeListModelAsync(DataContext dc,
                                                                                   CaseListQueryModel[] caseBasicModels,
                                                                                   CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var srIds = caseBasicModels
            .Select(model => model.SrId)
            .ToHashSet();

        if (srIds is null || srIds.Count is 0)
            return [];

        // Rows from all chunks are gathered here before grouping, so the sort below covers every
        // assignee of a case, not just one chunk.
        var assignees = new List<(long SrId, string FullName)>();

        // chunk SrIds to respect the SQLite parameter counter limit
        // https://learn.microsoft.com/en-us/ef/core/querying/sql-queries?tabs=sqlserver#passing-parameters
        foreach (var srIdChunk in SqliteParameterChunker.Chunk(srIds))
        {
            ct.ThrowIfCancellationRequested();

            var q = dc.Set<SRAssignee>()
                .Where(srAssignee => srAssignee.SrId.HasValue && srIdChunk.Contains(srAssignee.SrId.Value));

            var users = dc.Set<User>()
                .NonRefOnly();

            var rows = await q.Join(
                              users,
                              srAssignee => srAssignee.UserId,
                              user => user.Id,
                              (srAssignee, user) => new { SrId = srAssignee.SrId.Value, user.FullName })
                              .AsNoTracking()
                              .ToListAsync(ct);

            assignees.AddRange(rows.Select(row => (row.SrId, row.FullName)));
        }

        // GroupBy keeps source order within each group, so sorting first leaves each list
        // alphabetical: rows (7,"Zoe") and (7,"Adam") give {7: ["Adam","Zoe"]}.
        return assignees
            .OrderBy(assignee => assignee.FullName)
            .GroupBy(x => x.SrId)
            .ToDictionary(g => g.Key, g => g.Select(x => x.FullName).ToList());
    }

    #endregion Private
}
