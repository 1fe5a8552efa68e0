/*
 * Finds tasks whose update text matches the full-text query and returns them as ranked search
 * results. It runs three stages: a full-text lookup yields matching row ids with rank and
 * snippets, those ids map to task ids, and the task ids load each task's title, type and
 * last-child value. Later stages run only when the earlier one found something. The three lists
 * are then joined in memory, ordered by rank and capped.
 */
using FluentValidation;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities.FTS;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models.Search;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
namespace LordaLin.Imms.Actions.Search;

/// <summary>
/// Searches for matching tasks.
/// </summary>
public partial class GetMatchingTasksAction : SearchAction, IDataAction<ICollection<TaskSearchListModel>>
{
    /// <summary>
    /// Finds the tasks whose updates match the full-text search query.
    /// </summary>
    /// <param name="dc">The context to execute the method against.</param>
    /// <param name="ct">A <see cref="CancellationToken"/> that represents the cancellation token for the operation.</param>
    private async Task<List<TaskSearchListModel>> GetTasksMatchingUpdatesAsync(DbContext dc, CancellationToken ct)
    {
        // This check sits outside the try, so cancellation before any work reaches the caller as
        // an exception.
        ct.ThrowIfCancellationRequested();
        // An empty or whitespace-only query skips the database and yields an empty list.
        if (string.IsNullOrWhiteSpace(FtsSearchQuery))
        {
            return [];
        }
        try
        {
            // Two snippets come from each hit: one wrapped in bold markers and sized by
            // HighlightSize, and one with no markers, sized by SnippetSize, used as the title
            // snippet.
            var ftsRowMatches = await dc.Set<FTS_EntityUpdate>()
                .Where(it => it.Match == FtsSearchQuery)
                .OrderByDescending(fts => fts.Rank)
                .Select(fts => new
                {
                    fts.RowId,
                    fts.Rank,
                    Match = DataContext.Snippet(fts.Match, "0", "<b>",
                        "</b>", "...", HighlightSize),
                    Snippet = DataContext.Snippet(fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)
                })
                .ToListAsync(ct);
            if (ftsRowMatches.Count == 0)
            {
                return [];
            }
            // The matched row ids are passed to ToChunkedListAsync, whose lambda filters on a
            // HashSet<long> chunk of ids.
            var variableMatches = await ToChunkedListAsync(ftsRowMatches.Select(it => it.RowId).ToList(),
                (HashSet<long> chunk) =>
                    dc.Set<VariableListItem>().Where(v => chunk.Contains(v.VariableValueId))
                        .Select(v => new { v.VariableValueId, v.TaskId }), ct);
            if (variableMatches.Count == 0)
            {
                return [];
            }
            // The task ids found above drive a second chunked query that loads each task's title,
            // type and last child.
            var variableTaskMatches = await ToChunkedListAsync(variableMatches.Select(it => it.TaskId).ToList(),
                (HashSet<long> chunk) => dc.Set<VariableListItemWithTask>().Where(v => chunk.Contains(v.TaskId))
                    .Select(v => new { v.TaskId, v.DataId, v.Title, v.LastChild }), ct);  // Get the tasks that have the matching variable values
            // Inner joins keep only hits that reach a task. If rows 5 and 9 match but only row 5
            // links to task 42, one result for 42 remains, carrying row 5's rank and snippets.
            // Each pairing makes its own row, so a task reached through several matching values
            // can appear more than once.
            return ftsRowMatches.Join(variableMatches, it => it.RowId, it => it.VariableValueId, (fts, title) => new { fts, title }).Join(variableTaskMatches,
                it => it.title.TaskId,
                tp => tp.TaskId,
                (it, tp) => new
                {
                    Rank = it.fts.Rank,
                    TaskId = tp.TaskId,
                    TaskType = tp.DataId,
                    Title = tp.Title,
                    LastChild = tp.LastChild,
                    Snippet = it.fts.Match,
                    TitleSnippet = it.fts.Snippet
                })
                .OrderByDescending(th => th.Rank)
                .Take(100)
                .Select(it => new TaskSearchListModel
                {
                    Id = it.TaskId.ToString(),
                    Type = it.TaskType,
                    Title = it.Title,
                    Snippet = it.Snippet,
                    LastChild = it.LastChild,
                    Score = it.Rank,
                    TitleSnippet = it.TitleSnippet
                })
                .ToList();
        }
        catch (Exception exception)
        {
            // Any failure inside the try, including cancellation raised by the awaited queries, is
            // logged, reported and turned into an empty list.
            logger.LogError(exception, "Failed to resolve tasks with matching update description");
            CrashHelper.TrackError(exception);
            return [];
        }
    }
}
