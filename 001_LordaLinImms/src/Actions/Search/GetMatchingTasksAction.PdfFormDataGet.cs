/*
 * Runs a full-text search over filled-in PDF form data and maps each hit back to the task that
 * owns it. The query keeps only non-reference tasks with form data, joins them to their form data
 * rows, then to full-text rows matching FtsSearchQuery, and returns at most the 100 highest-ranked
 * hits. Any failure is logged and reported, and an empty set is returned instead of an exception.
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

namespace LordaLin.Imms.Actions.Search
{
    public partial class GetMatchingTasksAction : SearchAction, IDataAction<ICollection<TaskSearchListModel>>
    {
        /// <summary>
        /// Performs a database FTS search for tasks with a match in any of the form data
        /// </summary>
        /// <param name="dc">the database context for the search</param>
        /// <param name="ct">a token that can cancel the search</param>
        /// <returns>all tasks containing matching forms</returns>
        public async Task<ISet<TaskSearchListModel>> GetAsync(DbContext dc, CancellationToken ct)
        {
            try
            {
                // The cast to long? lets the nullable FormDataId join to the form data Id, and the
                // second join ties each full-text row id to that same Id.
                var results = await
                    (from task in dc.Set<ImmsTask>()
                        .Where(it => !it.SyncStatus.HasFlag(DataSyncStatus.IsReference) && it.FormDataId.HasValue)
                    join formData in dc.Set<WorkFormPDFData>()
                        on task.FormDataId equals (long?)formData.Id
                    select new
                    {
                        // FormName is null for tasks without a Form.
                        TaskId = task.Id,
                        TaskTypeName = task.GetType().Name,
                        TaskName = task.Name,
                        FormName = task.Form != null ? task.Form.Name : null,
                        FormDataId = formData.Id
                    }
                    into record
                    join fts in dc.Set<FTS_WorkFormData>()
                        .Where(it => it.Match == FtsSearchQuery)
                        on record.FormDataId equals fts.RowId
                    select new
                    {
                        /// <summary>
                        /// Rank and both snippets come from the database so that ordering and
                        /// Take(100) run before any rows are loaded.
                        /// </summary>
                        fts.Rank,
                        record.TaskId,
                        record.TaskTypeName,
                        record.TaskName,
                        record.FormName,
                        Match = DataContext.Snippet(fts.Match!, "0", "<b>", "</b>", "...", HighlightSize),
                        Snippet = DataContext.Snippet(fts.Match!, "0", string.Empty, string.Empty, string.Empty, SnippetSize)
                    })
                    .OrderByDescending(fts => fts.Rank)
                    .Take(100)
                    .ToListAsync(ct);
                // Null task, type or form names become empty strings, and only the plain Snippet
                // is passed on.
                return results.Select(t => new TaskSearchListModel(t.TaskId, "0", t.TaskName ?? string.Empty, t.TaskTypeName ?? string.Empty, t.FormName ?? string.Empty, t.Snippet, string.Empty, string.Empty, string.Empty, -1)).ToHashSet();
            }
            catch (Exception e)
            {
                // Cancellation through ct is also caught here, so a cancelled search yields an
                // empty set too.
                logger.LogError(e, "Failed to resolve tasks with matching form files");
                CrashHelper.TrackError(e);
                return new HashSet<TaskSearchListModel>();
            }
        }
    }
}
