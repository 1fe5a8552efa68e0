/*
 * Searches full-text-indexed assets by name, tag and serial number and returns up to 100 tasks on
 * the matching assets, best rank first, with highlighted and plain snippets per column. Asset hits
 * are fetched and ranked first, then their tasks are loaded in chunks and joined back in memory,
 * then filtered to tasks that ResolveTasksWithWellKnownAssetFieldValuesAsync accepts. Any failure
 * after the first cancellation check is logged and yields an empty list.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities.FTS;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models.Search;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Linq.Expressions;

namespace LordaLin.Imms.Actions.Search;

public partial class GetMatchingTasksAction : SearchAction, IDataAction<ICollection<TaskSearchListModel>>
{
    private async Task<List<TaskSearchListModel>> GetTasksWithMatchingAssetsAsync(DbContext dc, CancellationToken ct)
    {
        // This check sits outside the try block, so cancellation here reaches the caller;
        // cancellation later is caught below and turns into an empty list.
        ct.ThrowIfCancellationRequested();

        var searchQuery = GetSearchQueryForColumns("name", "tag", "serialNum");
        // These indexes are passed as strings to DataContext.Snippet and follow the order of the
        // columns named above: 0 is name, 1 is tag, 2 is serial number.
        var nameColumnIndex = "0";
        var tagColumnIndex = "1";
        var serialNumColumnIndex = "2";

        try
        {
            // Each column gets two snippets: one with hits wrapped in bold tags and "..." as the
            // ellipsis, sized by HighlightSize, and one with no markers, sized by SnippetSize.
            var ftsMatches = await dc.Set<FTS_Asset>()
                .Where(it => it.Match == searchQuery)
                .OrderByDescending(fts => fts.Rank)
                .Select(p => new
                {
                    p.RowId,
                    p.Match,
                    p.Rank,
                    NameMatch = DataContext.Snippet(p.Match, nameColumnIndex, "<b>", "</b>", "...", HighlightSize),
                    NameSnippet = DataContext.Snippet(p.Match, nameColumnIndex, string.Empty, string.Empty, string.Empty, SnippetSize),
                    TagMatch = DataContext.Snippet(p.Match, tagColumnIndex, "<b>", "</b>", "...", HighlightSize),
                    TagSnippet = DataContext.Snippet(p.Match, tagColumnIndex, string.Empty, string.Empty, string.Empty, SnippetSize),
                    SerialNumMatch = DataContext.Snippet(p.Match, serialNumColumnIndex, "<b>", "</b>", "...", HighlightSize),
                    SerialNumSnippet = DataContext.Snippet(p.Match, serialNumColumnIndex, string.Empty, string.Empty, string.Empty, SnippetSize)
                })
                .AsNoTracking()
                .ToListAsync(ct);

            if (ftsMatches.Count == 0)
            {
                return new List<TaskSearchListModel>();
            }

            // The matched RowId values are used as asset ids, and ToChunkedListAsync runs the task
            // query over the id list in chunks. An asset with several tasks yields several rows.
            var tasks = await ToChunkedListAsync(ftsMatches.Select(m => m.RowId).ToList(),
                assetIdList =>
                dc.Set<Data.Entities.SQLite.Task>().AsNoTracking()
                    .Where(t => assetIdList.Contains(t.AssetId))
                        .Select(t => new
                        {
                            t.AssetId,
                            TaskName = t.Name,
                            t.TaskType!.FormId,
                            t.Asset!.AssetInformation!.FormDataId,
                            t.Asset!.AssetInformation!.FormCurrentId,
                            FormName = t.Asset!.AssetInformation!.Form!.Name,
                            TaskId = t.Id,
                            TaskTypeName = t.TaskType!.Name
                        }), ct);

            // The in-memory Join keeps the outer order, so the rank ordering from the query
            // carries through. Each task copies its asset's rank and snippets.
            var ftsTasks = ftsMatches
                .Join(tasks,
                      fts => fts.RowId,
                      task => task.AssetId,
                      (fts, task) => new
                      {
                          fts.Rank,
                          TaskId = task.TaskId,
                          TaskName = task.TaskName!,
                          task.FormId,
                          task.FormDataId,
                          task.FormCurrentId,
                          task.FormName,
                          task.TaskTypeName,
                          Match = fts.Match!,
                          fts.NameMatch,
                          fts.NameSnippet,
                          fts.TagMatch,
                          fts.TagSnippet,
                          fts.SerialNumMatch,
                          fts.SerialNumSnippet
                      })
                .ToList();

            if (ftsTasks.Count == 0)
            {
                return new List<TaskSearchListModel>();
            }

            // Only tasks that have a FormId and a FormCurrentId but no FormDataId are sent for
            // resolution. Any task that is not in the returned set is dropped below.
            var tasksWithFormsIds = await ResolveTasksWithWellKnownAssetFieldValuesAsync(
                dc,
                ftsTasks.Where(it => it.FormId != null && it.FormDataId == null && it.FormCurrentId != null)
                        .Select(it => (it.TaskId, FormCurrentId: it.FormCurrentId!.Value)).ToList(),
                ct);

            // Take(100) runs after filtering, so it keeps the 100 best-ranked tasks that survived.
            // A null rank shows as "0.00", and 3.14159 shows as "3.14".
            return ftsTasks
                .Where(t => tasksWithFormsIds.Contains(t.TaskId))
                .Take(100)
                .Select(t => new TaskSearchListModel(
                    t.TaskId,
                    t.TaskName,
                    (t.Rank ?? 0.0).ToString("0.00"),
                    t.FormName ?? string.Empty,
                    t.NameMatch,
                    t.NameSnippet,
                    t.TagMatch,
                    t.TagSnippet,
                    t.SerialNumMatch,
                    t.SerialNumSnippet
                )
                {
                    UseSmallLayout = true
                }
            )
            .ToList();
        }
        catch (Exception ex)
        {
            // Callers get the same empty list for an error as for no matches, so failures can only
            // be seen in the log and in error tracking.
            logger.LogError(ex, $"Failed to resolve tasks with matching assets");
            CrashHelper.TrackError(ex);
            return new List<TaskSearchListModel>();
        }
    }
}
