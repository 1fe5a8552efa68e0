/*
 * Finds tasks whose work form matches a full-text query. Execute first queries the full-text table
 * for the best-ranked matching forms, each with a highlighted snippet and a plain snippet. It then
 * loads the non-reference tasks attached to those forms and joins the two lists in memory, mapping
 * each pair through ubb. A blank query, no matches or any exception gives an empty set.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Entities.FTS;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models.Search;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Actions.Search;

public partial class GetMatchingTasksAction : SearchAction, global::LordaLin.Imms.Data.IDataAction<global::System.Collections.Generic.ICollection<global::LordaLin.Imms.Models.Search.TaskSearchListModel>>
{
    public async Task<HashSet<TaskSearchListModel>> Execute(DbContext dc, CancellationToken ct)
    {
        //If we can't find anything just return out early with an empty array
        ct.ThrowIfCancellationRequested();
        if (string.IsNullOrWhiteSpace(this.FtsSearchQuery))
        {
            return [];
        }

        try
        {
            //Search for tasks using FTS search
            var searchResults = await dc.Set<FTS_WorkForm>()
                .Where(it => it.Match == this.FtsSearchQuery)
                .OrderByDescending(fts => fts.Rank)
                .Select(p => new { p.RowId, p.Match, p.Name, p.Rank, NameMatch = DataContext.Snippet(p.Match, "0", "<b>", "</b>", "...", HighlightSize), NameSnippet = DataContext.Snippet(p.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize) })
                .Take(100)
                .AsNoTracking()
                .ToListAsync(ct);

            if(searchResults.Count == 0)
            {
                return [];
            }

            var formIds = searchResults.Select(it => it.RowId).ToList();
            // The task query is keyed on the form row ids found above, and it leaves out any task
            // flagged IsReference.
            var results = await dc.Set<ImmsTask>().Where(task => !task.SyncStatus.HasFlag(DataSyncStatus.IsReference) && formIds.Contains(task.FormId.Value))
                                .Select(task => new { TaskId = task.Id, TaskName = task.Name, FormId = task.FormId.Value, TaskTypeName = task.GetType().Name })
                                .AsNoTracking()
                                .ToListAsync(ct);

            return
            [
                .. searchResults.Join
                (
                    results,
                    fr => fr.RowId,
                    it => it.FormId,
                    (formResult, taskResult) => new
                    {
                        FormMatch = formResult.Match,
                        FormRank = formResult.Rank,
                        FormNameSnippet = formResult.NameSnippet,
                        FormNameMatch = formResult.NameMatch,
                        FormId = formResult.RowId,
                        TaskId = taskResult.TaskId,
                        TaskName = taskResult.TaskName,
                        TaskTypeName = taskResult.TaskTypeName
                    }
                )
                .Select(this.ubb),
            ];
        }
        catch (Exception e)
        {
            // Cancellation during either query also lands here, so it is logged and gives an empty
            // set instead of propagating.
            this.logger.LogError(e, "Failed to resolve tasks with matching ids");
            CrashHelper.TrackError(e);
            return [];
        }
    }
}
