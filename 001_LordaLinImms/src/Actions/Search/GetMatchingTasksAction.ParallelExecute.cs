/*
 * Searches tasks in two parallel passes that share one data context: one pass pages task ids and
 * searches a projection of task and form names, the other pages device ids and searches tasks
 * found by device. Each pass gets id pages from QueryAsync and hands each page to a local
 * iterator, which runs SearchExecuteAsync over a projection and turns each hit into a device or PM
 * task search model. Both passes append to one shared result list, which is also the lock object
 * for every use of the context. Cancellation is checked between steps, and completion is reported
 * only after both passes finish.
 */
using LordaLin.Imms.Actions.Search.Extensions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models.Search;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Actions.Search;

/// <summary>
/// An action to find matching tasks.
/// </summary>
public partial class GetMatchingTasksAction : SearchAction, IDataAction<ICollection<TaskSearchListModel>>
{
    /// <summary>
    /// Executes the action.
    /// </summary>
    /// <param name="dcOptions">The data context options.</param>
    /// <param name="cancellationTokenSource">The cancellation token source.</param>
    /// <param name="progress">The progress reporter.</param>
    /// <returns>The result.</returns>
    public async Task<ICollection<TaskSearchListModel>> ExecuteAsync(DbContextOptions dcOptions, CancellationTokenSource cancellationTokenSource, IProgress<double>? progress = null)
    {
        // Shared by both passes and used as their lock. Nothing here removes a task returned by
        // both passes, so one task can appear twice.
        var results = new List<TaskSearchListModel>();

        // One context serves both parallel searches. Only the locks around page queries and result
        // collection keep its use sequential.
        await using (var dc = new DataContext(dcOptions, nameof(GetMatchingTasksAction)))
        {
            #region Task name search function
            // An iterator, so its query and the SearchExecuteAsync call run only when AddRange
            // enumerates it, which happens while the results lock is held. Its chunk is a page of
            // task ids from the name-search page query.
            IEnumerable<TaskSearchListModel> SearchTaskNameAsync(HashSet<long> chunk)
            {
                // The task's runtime type name is projected so the model class can be chosen
                // below.
                var tasks = dc.Set<ImmsTask>()
                    .Where(task => !task.SyncStatus.HasFlag(DataSyncStatus.IsReference) && chunk.Contains(task.Id))
                    .Select(task => new
                    {
                        TaskId = task.Id,
                        TaskTypeName = task.GetType().Name,
                        TaskName = task.Name,
                        FormName = task.Form != null ? task.Form.Name : null
                    });

                foreach (var processed in SearchExecuteAsync(tasks))
                {
                    // A task whose type name is DeviceTask becomes a DeviceTaskSearchListModel,
                    // and any other task a PmTaskSearchListModel. The title falls back to the form
                    // name when the task has no name. The page query only admits tasks with a
                    // form, and the null-forgiving operator relies on that.
                    var taskSearchModel = processed.TaskTypeName == nameof(DeviceTask)
                        ? new DeviceTaskSearchListModel(processed.TaskId, processed.TaskName ?? processed.FormName!) as TaskSearchListModel
                        : new PmTaskSearchListModel(processed.TaskId, processed.TaskName ?? processed.FormName!);

                    // The single snippet is passed through FilterValid with the search query
                    // before it is stored.
                    taskSearchModel.FieldSnippets = new[]
                    {
                        processed.Snippet
                    }.FilterValid(SearchQuery);
                    taskSearchModel.UpdateDescription = processed.Match;

                    yield return taskSearchModel;
                }
            }
            #endregion

            // Checked before either pass has queried anything.
            cancellationTokenSource.Token.ThrowIfCancellationRequested();

            #region Task attribute search function
            // Also a lazy iterator that runs under the results lock. Its chunk holds device ids,
            // not task ids, because the attribute page query selects DeviceId.
            IEnumerable<TaskSearchListModel> SearchTaskAttributesAsync(HashSet<long> chunk)
            {
                // The join result is grouped so the dictionary is keyed by revision id, each holding
                // its distinct attribute ids.
                var revisionAttributeIdsDict = dc.Set<WorkFormAttribute>()
                    .Where(it => it.SectionId.HasValue
                              && chunk.Contains(it.Section!.RevisionId!.Value))
                    .Join
                    (
                        dc.Set<WorkFormAttributeDefinition>()
                            .Where(it => !it.SyncStatus.HasFlag(DataSyncStatus.IsReference)
                                      && it.Datatype == EavDatatype.String
                                      && (it.FieldPath == "device.asset.tag" || it.FieldPath == "device.asset.serialNum")),
                        workFormAttribute => workFormAttribute.AttributeId,
                        attribute => attribute.Id,
                        (workFormAttribute, attribute) => new
                        {
                            RevisionId = workFormAttribute.Section!.RevisionId!.Value,
                            AttributeId = attribute.Id
                        }
                    )
                    .AsEnumerable()
                    .GroupBy(it => it.RevisionId)
                    .ToDictionary(group => group.Key, group => group.Select(it => it.AttributeId).Distinct().ToList());

                var validAttributeIdsFlattened = revisionAttributeIdsDict.Keys.SelectMany(key => revisionAttributeIdsDict[key].Select(value => (key, value))).Where(item => revisionAttributeIdsDict.ContainsKey(item.Item2)).ToHashSet();

                // Takes every non-reference task whose device id is in the page. AsNoTracking
                // keeps these rows out of the shared context's change tracker.
                var tasks = dc.Set<ImmsTask>()
                    .Where(task => !task.SyncStatus.HasFlag(DataSyncStatus.IsReference) && chunk.Contains(task.DeviceId!.Value))
                    .Select(task => new
                    {
                        TaskId = task.Id,
                        TaskName = task.Name,
                        FormName = task.Form != null ? task.Form.Name : null,
                        DeviceId = task.DeviceId!.Value,
                        TaskTypeName = task.GetType().Name
                    })
                    .AsNoTracking();

                foreach (var processed in SearchExecuteAsync(tasks))
                {
                    // Same model choice and name fallback as the name search.
                    var taskSearchModel = processed.TaskTypeName == nameof(DeviceTask)
                        ? new DeviceTaskSearchListModel(processed.TaskId, processed.TaskName ?? processed.FormName!) as TaskSearchListModel
                        : new PmTaskSearchListModel(processed.TaskId, processed.TaskName ?? processed.FormName!);

                    // Keeps both the name and display name snippets, after filtering them against
                    // the query.
                    taskSearchModel.FieldSnippets = new[]
                    {
                        processed.NameSnippet,
                        processed.DisplayNameSnippet
                    }.FilterValid(SearchQuery);
                    // The display name match is used first; the name match is used only when it is
                    // null.
                    taskSearchModel.DeviceName = processed.DisplayNameMatch ?? processed.NameMatch;

                    yield return taskSearchModel;
                }
            }
            #endregion

            cancellationTokenSource.Token.ThrowIfCancellationRequested();

            #region Execute name search
            // The token given to Task.Run stops the pass from starting if cancellation was already
            // requested.
            var task = Task.Run(async () =>
            {
                // QueryAsync receives a function from page index to a set of ids. Page it skips it
                // × PageSize rows: with a PageSize of 100, page 2 covers rows 200 to 299.
                var chunks = QueryAsync
                (
                    it =>
                    {
                        // Holding the results lock keeps this page query from overlapping the
                        // other pass's queries or the collection of results on the shared context.
                        lock (results)
                        {
                            return new HashSet<long>
                            (
                                dc.Set<ImmsTask>()
                                    .Where(task => !task.SyncStatus.HasFlag(DataSyncStatus.IsReference) && task.Form != null && !task.Form.SyncStatus.HasFlag(DataSyncStatus.IsReference))
                                    .Skip(it * DataContext.PageSize)
                                    .Take(DataContext.PageSize)
                                    .Select(task => task.Id)
                            );
                        }
                    },
                    out int count,
                    progress: progress
                );

                // Each chunk body has no await and holds the results lock for its whole search, so
                // chunks are processed one at a time even inside the parallel loop.
                await Parallel.ForEachAsync(chunks, cancellationTokenSource.Token, async (chunk, _) =>
                {
                    lock (results)
                    {
                        results.AddRange(SearchTaskNameAsync(chunk));
                    }
                });
            }, cancellationTokenSource.Token);
            #endregion

            #region Execute attribute search
            var devicesWithMatchedAttributesTask = Task.Run(async () =>
            {
                // Paged like the name pass, but each page yields the device ids of tasks that have
                // a device and a non-reference form. The HashSet keeps a device shared by several
                // tasks in one page only once.
                var chunks = QueryAsync
                (
                    it =>
                    {
                        lock (results)
                        {
                            return new HashSet<long>
                            (
                                dc.Set<ImmsTask>()
                                  .Where(task => task.DeviceId.HasValue
                                              && !task.SyncStatus.HasFlag(DataSyncStatus.IsReference)
                                              && task.Form != null && !task.Form.SyncStatus.HasFlag(DataSyncStatus.IsReference))
                                  .Skip(it * DataContext.PageSize)
                                  .Take(DataContext.PageSize)
                                  .Select(task => task.DeviceId!.Value)
                            );
                        }
                    },
                    out int count,
                    progress: progress
                );

                await Parallel.ForEachAsync(chunks, cancellationTokenSource.Token, async (chunk, _) =>
                {
                    lock (results)
                    {
                        results.AddRange(SearchTaskAttributesAsync(chunk));
                    }
                });
            }, cancellationTokenSource.Token);
            #endregion

            cancellationTokenSource.Token.ThrowIfCancellationRequested();

            // Both passes are awaited here, inside the using block, before the context is
            // disposed.
            await task;
            await devicesWithMatchedAttributesTask;
        }

        // Checked again so that a cancellation during the passes throws instead of reporting
        // completion.
        cancellationTokenSource.Token.ThrowIfCancellationRequested();

        // Progress ends at 1.0 whatever QueryAsync reported along the way.
        progress?.Report(1.0);

        return results;
    }
}
