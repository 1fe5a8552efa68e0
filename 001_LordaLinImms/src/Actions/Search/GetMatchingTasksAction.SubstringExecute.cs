/*
 * Finds tasks whose linked form name matches every substring pattern, skipping reference-synced
 * tasks, tasks without a form and excluded ids. Each hit becomes a search list model flagged as an
 * identity substring match. The LIKE filters are stacked onto the joined query, so the database is
 * queried once, ordered and bounded.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models.Search;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Actions.Search.Extensions;
using LordaLin.Imms.Diagnostics;

namespace LordaLin.Imms.Actions.Search;

public partial class GetMatchingTasksAction : SearchAction, IDataAction<ICollection<TaskSearchListModel>>
{
    /// <summary>
    /// Cancellation before or during the query throws. Any other failure is logged and returns an empty set.
    /// </summary>
    public async Task<HashSet<TaskSearchListModel>> ExecuteAsync(DbContext dc, int count, ISet<long> excludedIds, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // When CanSearchSubstrings rejects this count, the method returns an empty set without
        // querying the database.
        if (!CanSearchSubstrings(count))
            return [];

        try
        {
            var boundedExclusions = LimitExcludedIds(excludedIds);

            var matches = dc.Set<ImmsTask>()
                .Where(task => !task.SyncStatus.HasFlag(DataSyncStatus.IsReference) &&
                               task.FormId.HasValue && !boundedExclusions.Contains(task.Id))
                .Join(dc.Set<WorkForm>(),
                    task => task.FormId!.Value,
                    form => form.Id,
                    (task, form) => new
                    {
                        task.Id,
                        TaskName = task.Name,
                        FormName = form.Name,
                        TaskTypeName = task.GetType().Name
                    });

            foreach (var pattern in SubstringPatterns)
            {
                // Each pattern adds its own Where, so a form name must match all patterns; with no
                // patterns, every joined row passes.
                matches = matches.Where(match => EF.Functions.Like(match.FormName, pattern, LikeEscapeCharacter));
            }

            // Ordering by Id before Take keeps the set of returned rows the same from one call to
            // the next.
            var results = await matches
                .OrderBy(match => match.Id)
                .Take(count)
                .AsNoTracking()
                .ToListAsync(ct);

            return results.Select(match =>
                {
                    // DeviceTask rows get a device model and any other type gets a PM model; a
                    // null task name falls back to the form name.
                    TaskSearchListModel stubTask = match.TaskTypeName == nameof(DeviceTask) ?
                        new DeviceTaskSearchListModel(match.Id, match.TaskName ?? match.FormName) :
                        new PmTaskSearchListModel(match.Id, match.TaskName ?? match.FormName);
                    stubTask.IdSnippets = new[] { match.FormName }.FilterValid(SearchQuery);
                    stubTask.IsIdentitySubstringMatch = true;
                    return stubTask;
                })
                .ToHashSet();
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Rethrowing here stops the general handler below from turning cancellation into an
            // empty result.
            throw;
        }
        catch (Exception e)
        {
            logger.LogError(e, "Failed to resolve tasks by identity substring");
            CrashHelper.TrackError(e);

            return [];
        }
    }
}
