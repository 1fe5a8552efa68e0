/*
 * Finds tasks whose double-valued form fields match the current search, for a search action that
 * also implements a data action contract. The query text must parse as a number, and a full-text
 * query string must be present. Full-text hits are mapped to task form values, and those values
 * are mapped to tasks through optional joins to their changelog, form, report, felling, division
 * and workplace. The three result sets are then joined in memory into at most 100 list models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities.FTS;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models.Search;
using LordaLin.Imms.Diagnostics;

namespace LordaLin.Imms.Actions.Search;

public partial class GetMatchingTasksAction :
    SearchAction,
    IDataAction<ICollection<TaskSearchListModel>>
{
    private async Task<List<TaskSearchListModel>> GetMatchingDoubleValueTasksAsync(
        DbContext dc,
        CancellationToken ct)
    {
        // This check sits outside the try block, so a cancellation already requested here
        // propagates to the caller rather than becoming an empty result.
        ct.ThrowIfCancellationRequested();

        // Only numeric queries take part, using the current culture's number format: "12.5"
        // continues, while "abc" returns an empty list at once.
        if (!double.TryParse(
            SearchQuery,
            out var detectedNumber))
            return new List<TaskSearchListModel>();

        // A numeric query still yields nothing unless FtsSearchQuery holds non-whitespace text,
        // because that text drives the full-text match below.
        if (string.IsNullOrWhiteSpace(FtsSearchQuery))
            return new List<TaskSearchListModel>();

        try
        {
            // The Match projection wraps matched terms in "<b>" and "</b>" with "..." and
            // HighlightSize. The Snippet projection uses empty markers and SnippetSize. Rows come
            // back in descending Rank.
            var searchResults = await (
                dc.Set<FTS_WorkFormValueDouble>()
                    .Where(
                        it => it.Match == FtsSearchQuery)
                    .OrderByDescending(
                        fts => fts.Rank)
                    .Select(
                        fts => new
                        {
                            fts.RowId,
                            fts.Rank,
                            Match = DataContext.Snippet(
                                fts.Match,
                                "0",
                                "<b>",
                                "</b>",
                                "...",
                                HighlightSize),
                            Snippet = DataContext.Snippet(
                                fts.Match,
                                "0",
                                String.Empty,
                                String.Empty,
                                String.Empty,
                                SnippetSize),
                        })
                    .ToListAsync(ct));

            if (searchResults.Count is 0)
                return new List<TaskSearchListModel>();

            // Each hit's RowId is looked up as a WorkFormValue_Task HId. TORId is cast to nullable
            // so it lines up with the nullable ids used in the task query and the later join.
            var taskValueIds = await (
                ToChunkedListAsync(
                        searchResults.Select(
                            it => it.RowId).ToList(),
                    (ids) => dc.Set<WorkFormValue_Task>()
                        .Where(
                            val => ids.Contains(
                                val.HId))
                        .Select(
                            value => new
                            {
                                value.HId,
                                TORId = (long?)value.TORId,
                                value.Cid
                            }),
                    ct));

            if (taskValueIds.Count is 0)
                return new List<TaskSearchListModel>();

            // A task is selected by its changelog's PreviousDataId (0 when that is null), or by
            // its own Id when it has no changelog. For example, task 7 with PreviousDataId 3
            // matches TORId 3, and task 5 without a changelog matches TORId 5.
            var tasks = await (ToChunkedListAsync(
                    taskValueIds.Select(
                            it => it.TORId).ToList(),
                        (ids) =>
                            from data in dc.Set<TaskOfReport>()
                            from changelog in dc
                                .Set<TaskOfReport_Data_ChangeLog>()
                                .Where(it => it.Id == data.ChangeLogId)
                                .DefaultIfEmpty()
                            from form in dc.Set<WorkForm_Data>()
                                .Where(it => it.Id == data.WorkFormId)
                                .DefaultIfEmpty()
                            from report in dc.Set<Report>()
                                .Where(it => it.Id == form.ReportId)
                                .DefaultIfEmpty()
                            from felling in dc.Set<Felling>()
                                .Where(it => it.Id == report.FellingId)
                                .DefaultIfEmpty()
                            from division in dc.Set<Division>()
                                .Where(it => it.Id == felling.DivisionId)
                                .DefaultIfEmpty()
                            from workplace in dc.Set<Workplace>()
                                .Where(it =>
                                    it.Id == felling.WorkplaceId)
                                .DefaultIfEmpty()
                            where ids.Contains(
                                (long?)(changelog != null ?
                                    changelog.PreviousDataId ?? 0 :
                                    data.Id))
                            select new
                            {
                                // Id is the task's current row, while PreviousDataId is the key
                                // the value rows point at, so both are kept.
                                data.Id,
                                data.Task,
                                PreviousDataId = changelog != null ?
                                    changelog.PreviousDataId ?? 0 :
                                    data.Id,
                                Workplace = workplace.Name,
                                Division = division.Name
                            },
                    ct));

            // Joins are made in memory, hit RowId to value HId and then value TORId to task
            // PreviousDataId, so the rank order of searchResults carries through. Only values with
            // a null Cid are kept, and the limit of 100 is applied after that filter.
            return searchResults
                .Join(
                    taskValueIds,
                    result => result.RowId,
                    value => value.HId,
                    (result, value) => new
                    {
                        result,
                        value
                    })
                .Join(
                    tasks,
                    it => it.value.TORId,
                    task => (long?)task.PreviousDataId,
                    (it, task) => new
                    {
                        it.result.Rank,
                        task.Id,
                        it.result.Match,
                        it.result.Snippet,
                        task.Task,
                        it.value.Cid,
                        task.Workplace,
                        task.Division
                    })
                .Where(
                    task => task.Cid == null).Take(
                    100)
                .Select(
                    result => new TaskSearchListModel(
                        result.Id,
                        result.Task,
                        result.Match))
                .ToList();
        }
        catch (Exception ex)
        {
            // Any failure inside the try block is logged here, including a cancellation raised by
            // an awaited query.
            this.logger.LogError(
                ex,
                "Failed to resolve tasks with matching form double field values");
            CrashHelper.TrackError(ex);

            // Callers get an empty list on failure, the same result as for no matches.
            return new List<TaskSearchListModel>();
        }
    }
}
