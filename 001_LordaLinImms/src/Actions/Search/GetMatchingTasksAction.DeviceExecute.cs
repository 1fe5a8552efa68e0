/*
 * Finds tasks whose device matches a full-text query on the device's name and display name.
 * Matching device rows come back best rank first, each with a bold-highlighted snippet and a plain
 * snippet for both columns. The task rows for those device ids are then loaded in chunks and
 * joined to the matches in memory. The result is capped at 100 task models, and any exception
 * gives an empty list.
 */
using FluentValidation;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Entities.FTS;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models.Search;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions.Search;

public partial class GetMatchingTasksAction : SearchAction, IDataAction<ICollection<TaskSearchListModel>>
{
    public async Task<List<TaskSearchListModel>> ExecuteAsync(DbContext dc, CancellationToken ct = default)
    {
        try
        {
            ct.ThrowIfCancellationRequested();

            var nameColumnIndex = "0";
            var displayNameColumnIndex = "1";
            var searchQuery = GetSearchQueryForColumns(["name", "displayName"]);

            // Build FTS query manually with explicit column selection
            var fts = await dc.Set<FTS_Device>()
                .Where(it => it.Match == searchQuery)
                .OrderByDescending(fts => fts.Rank)
                .Select(p => new
                {
                    p.RowId,
                    p.Match,
                    p.Rank,
                    NameMatch = DataContext.Snippet(p.Match, nameColumnIndex, "<b>", "</b>", "...", HighlightSize),
                    DisplayNameMatch = DataContext.Snippet(p.Match, displayNameColumnIndex, "<b>", "</b>", "...", HighlightSize),
                    NameSnippet = DataContext.Snippet(p.Match, nameColumnIndex, string.Empty, string.Empty, string.Empty, SnippetSize),
                    DisplayNameSnippet = DataContext.Snippet(
                        p.Match,
                        displayNameColumnIndex,
                        string.Empty,
                        string.Empty,
                        string.Empty,
                        SnippetSize)
                })
                .AsNoTracking()
                .ToListAsync(ct);

            // With no matching device there is nothing to look up, so the task query is skipped.
            if (fts.Count == 0)
            {
                return [];
            }

            // The row ids of the matches are passed in chunks, each chunk becoming a Contains
            // filter on DeviceId. A task without a name takes its form name, and one without a
            // task type gets an empty type name.
            var devices = await ToChunkedListAsync(
                fts
                    .Select(m => m.RowId)
                    .ToList(),
                deviceIds => GetTasksWithDeviceQueryable(dc)
                    .Where(t => deviceIds.Contains(t.DeviceId))
                    .Select(t => new
                    {
                        t.DeviceId,
                        TaskName = t.Name ?? t.FormName,
                        t.FormName,
                        TaskId = t.Id,
                        TaskTypeName = t.TaskType != null ? t.TaskType.Name : string.Empty
                    }),
                ct);

            // Join keeps the rank order of the matches. A device with several tasks gives one row
            // per task, and a device with no task drops out. For example, 3 matched devices with 2
            // tasks each give 6 rows, so Take(100) caps task rows, not devices.
            return fts.Join(
                    devices,
                    fts => fts.RowId,
                    task => task.DeviceId,
                    (fts, task) => new
                    {
                        fts.Rank,
                        task.TaskId,
                        task.TaskName,
                        task.FormName,
                        task.TaskTypeName,
                        fts.Match,
                        fts.NameSnippet,
                        fts.DisplayNameSnippet,
                        fts.DisplayNameMatch,
                        fts.NameMatch
                    })
                .Take(100)
                .Select(CreateTaskSearchListModel)
                .ToList();
        }
        catch (Exception ex)
        {
            // This catch also takes the cancellation thrown above, so a cancelled call is logged
            // and returns an empty list.
            logger.LogError(ex, "Failed to resolve tasks with matching devices");
            CrashHelper.TrackError(ex);
        }

        return [];
    }
}
