/*
 * Finds the tasks that match the current search query by combining several full-text searches and
 * turning each hit into a task list model. Full-text row ids from task names, device display
 * names, asset name/tag/serial fields, numeric and text form values and task updates are each
 * joined back to their tasks. Each hit becomes a DeviceTaskSearchListModel or a
 * PmTaskSearchListModel, chosen by the task's runtime type name. Results are appended in a fixed
 * source order and then reduced to one per task id, so earlier sources win. Long id lists are
 * loaded through the local QueryInChunks, which shares the method's context and cancellation
 * token.
 */
using LordaLin.Imms.Actions.Search.Extensions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models.Search;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Actions.Search
{
    public partial class GetMatchingTasksAction : SearchAction, IDataAction<ICollection<TaskSearchListModel>>
    {
        /// <summary>
        /// Builds one list from six sources, each a full-text search followed by database lookups
        /// keyed on the returned row ids. Each task appears at most once in the returned
        /// collection.
        /// </summary>
        public async Task<ICollection<TaskSearchListModel>> Action(DbContext dc, CancellationToken ct = default)
        {
            var results = new List<TaskSearchListModel>();
            // For both task entity types, searches the name index and joins row ids to task names
            // on FormId. Because the join is inner, a full-text row with no matching FormId is
            // dropped.
            var ftsTasks = await new[] { EntityType.TASK, EntityType.DEVICE_TASK }.SelectAsync(async entityType =>
            {
                var ftsResults = await SearchFts(dc, entityType, "NameFtsIndex", ct);
                return ftsResults
                    .Join((await GetTaskNames(dc, [.. ftsResults.Select(m => m.RowId)], ct)),
                        fts => fts.RowId, task => task.FormId,
                        (fts, task) => new { fts.Rank, task.TaskId, task.TaskName, task.TaskTypeName, fts.Name, fts.Match, fts.NameSnippet });
            });
            // Only device tasks are searched on the display-name/tag/serial index, with rows
            // joined on DeviceId. The one-element array keeps the same nested shape as the other
            // sources, so the loop that reads it matches theirs.
            var deviceTasks = await new[] { EntityType.DEVICE_TASK }.SelectAsync(async entityType =>
                {
                    var ftsResults = await SearchFts(dc, entityType, "DisplayNameTagSerialNumFtsIndex", ct);
                    return ftsResults
                        .Join((await GetDeviceTaskNames(dc, [.. ftsResults.Select(m => m.RowId)], ct)),
                            fts => fts.RowId, task => task.DeviceId,
                            (fts, task) => new { fts.Rank, task.TaskId, task.TaskName, task.FormName, task.TaskTypeName, fts.Match, fts.NameSnippet, fts.DisplayNameSnippet, fts.DisplayNameMatch, fts.NameMatch });
                });
            // Uses SearchFtsX instead of SearchFts and joins on AssetId. The row carries every
            // name, tag and serial-number match and snippet for later filtering.
            var ftsForms = await new[] { EntityType.TASK, EntityType.DEVICE_TASK }.SelectAsync(async entityType =>
            {
                var ftsResults = await SearchFtsX(dc, entityType, "NameTagSerialNumFtsIndex", ct);
                return ftsResults
                    .Join((await GetTaskAssetProperties(dc, [.. ftsResults.Select(m => m.RowId)], ct)),
                        fts => fts.RowId, task => task.AssetId,
                        (fts, task) => new { fts.Rank, task.TaskId, task.TaskName, task.FormId, task.FormDataId, task.FormCurrentId, task.FormName, task.TaskTypeName, fts.Match, fts.NameMatch, fts.NameSnippet, fts.TagMatch, fts.TagSnippet, fts.SerialNumMatch, fts.SerialNumSnippet });
            });

            // Full-text row ids here are WorkFormValueDouble ids, joined to their attribute
            // definitions to get a display name for each attribute.
            var doubleFts = await SearchFts(dc, EntityType.FORM_ATTRIBUTES_VAL_DOUBLE, ct);
            var doubleValues = await QueryInChunks(doubleFts.Select(m => m.RowId), chunk => dc.Set<WorkFormValueDouble>()
                .Where(fv => chunk.Contains(fv.Id))
                .Join(dc.Set<WorkFormAttributeDefinition>(),
                    fv => fv.AttributeId, attr => attr.Id,
                    (fv, attr) => new
                    {
                        fv.Id, fv.FormDataId,
                        AttributeName = attr.Name
                    }));
            // Finds the tasks that own the matched form data. Tasks flagged IsReference and tasks
            // without a FormDataId are excluded.
            var doubleTasks = await QueryInChunks(doubleValues.Select(fv => fv.FormDataId), chunk =>
                from task in dc.Set<ImmsTask>()
                where !task.SyncStatus.HasFlag(DataSyncStatus.IsReference)
                      && task.FormDataId.HasValue
                      && chunk.Contains(task.FormDataId.Value)
                select new
                {
                    // TaskTypeName holds the runtime class name, which is compared later with
                    // nameof(DeviceTask) to choose the model type.
                    TaskId = task.Id, TaskName = task.Name, FormDataId = task.FormDataId.Value,
                    FormName =
                        task.Form != null
                        ? task.Form.Name
                        : null,
                    TaskTypeName = task.GetType().Name
                });
            // Joins in memory. A form value whose FormDataId is shared by several tasks yields one
            // row per task.
            var doubleMatches = from fts in doubleFts
                                join fv in doubleValues on fts.RowId equals fv.Id
                                join task in doubleTasks on fv.FormDataId equals task.FormDataId
                                select new { fts.Rank, task.TaskId, task.TaskName, task.TaskTypeName, task.FormName, fv.AttributeName, fts.Match, fts.Snippet };

            // Runs the same three-step pipeline as the numeric values, over WorkFormValueString
            // rows.
            var stringFts = await SearchFts(dc, EntityType.FORM_ATTRIBUTES_VAL_STRING, ct);
            var stringValues = await QueryInChunks(stringFts.Select(m => m.RowId), chunk => dc.Set<WorkFormValueString>()
                .Where(fv => chunk.Contains(fv.Id))
                .Join(dc.Set<WorkFormAttributeDefinition>(),
                    fv => fv.AttributeId, attr => attr.Id,
                    (fv, attr) => new
                    {
                        fv.Id, fv.FormDataId,
                        AttributeName = attr.Name
                    }));
            var stringTasks = await QueryInChunks(stringValues.Select(fv => fv.FormDataId), chunk =>
                from task in dc.Set<ImmsTask>()
                where !task.SyncStatus.HasFlag(DataSyncStatus.IsReference)
                      && task.FormDataId.HasValue
                      && chunk.Contains(task.FormDataId.Value)
                select new
                {
                    TaskId = task.Id, TaskName = task.Name, FormDataId = task.FormDataId.Value,
                    FormName =
                        task.Form != null
                        ? task.Form.Name
                        : null,
                    TaskTypeName = task.GetType().Name
                });
            // Unlike numeric matches, string matches with an empty Match or Snippet are discarded.
            var stringMatches = (from fts in stringFts
                                 join fv in stringValues on fts.RowId equals fv.Id
                                 join task in stringTasks on fv.FormDataId equals task.FormDataId
                                 select new { fts.Rank, task.TaskId, task.TaskName, task.TaskTypeName, task.FormName, fv.AttributeName, fts.Match, fts.Snippet })
                .Where(it => !string.IsNullOrEmpty(it.Match))
                .Where(it => !string.IsNullOrEmpty(it.Snippet));

            // Task update hits. Updates with no TaskId are dropped in the query, so they never
            // reach the task lookup.
            var updateFts = await SearchFts(dc, EntityType.TASK_UPDATE, ct);
            var updates = await QueryInChunks(updateFts.Select(m => m.RowId), chunk => dc.Set<TaskUpdate>()
                .Where(taskUpdate => taskUpdate.TaskId.HasValue && chunk.Contains(taskUpdate.Id))
                .Select(taskUpdate => new { UpdateId = taskUpdate.Id, TaskId = taskUpdate.TaskId.Value }));
            // Unlike the form-value lookups, this query does not exclude tasks flagged
            // IsReference.
            var updateTasks = await QueryInChunks(updates.Select(u => u.TaskId), chunk =>
                from task in dc.Set<ImmsTask>()
                where chunk.Contains(task.Id)
                select new
                {
                    TaskId = task.Id, TaskName = task.Name,
                    TaskTypeName = task.GetType().Name,
                    FormName =
                        task.Form != null
                        ? task.Form.Name
                        : null
                });
            // Only this source is sorted by descending rank. The others keep the order produced by
            // their joins.
            var updateMatches = (from fts in updateFts
                                 join update in updates on fts.RowId equals update.UpdateId
                                 join task in updateTasks on update.TaskId equals task.TaskId
                                 select new { fts.Rank, task.TaskId, task.TaskName, task.TaskTypeName, task.FormName, fts.Match, fts.Snippet })
                .OrderByDescending(r => r.Rank);

            // Each element is the joined sequence for one entity type. TaskName falls back to the
            // full-text Name when it is null.
            foreach (var tasks in ftsTasks)
            {
                results.AddRange(tasks.Select(it =>
                {
                    // An exact type name of DeviceTask gives a device model. Any other name,
                    // including subclasses with their own names, gives a PM model.
                    TaskSearchListModel model = it.TaskTypeName == nameof(DeviceTask)
                        ? new DeviceTaskSearchListModel(it.TaskId, it.TaskName ?? it.Name)
                        : new PmTaskSearchListModel(it.TaskId, it.TaskName ?? it.Name);
                    model.FieldSnippets = new[] { it.NameSnippet }.FilterValid(SearchQuery);
                    model.FieldMatches = [it.Match];
                    return model;
                }));
            }

            foreach (var tasks in deviceTasks)
            {
                results.AddRange(tasks.Select(it =>
                {
                    TaskSearchListModel model = it.TaskTypeName == nameof(DeviceTask)
                        ? new DeviceTaskSearchListModel(it.TaskId, it.TaskName ?? it.FormName)
                        : new PmTaskSearchListModel(it.TaskId, it.TaskName ?? it.FormName);
                    // Snippets are passed through FilterValid with the search query, but both
                    // matches are kept unfiltered. Either match may be null.
                    model.FieldSnippets = new[] { it.NameSnippet, it.DisplayNameSnippet }.FilterValid(SearchQuery);
                    model.FieldMatches = [it.NameMatch, it.DisplayNameMatch];
                    return model;
                }));
            }

            foreach (var tasks in ftsForms)
            {
                results.AddRange(tasks.Select(it =>
                {
                    TaskSearchListModel model = it.TaskTypeName == nameof(DeviceTask)
                        ? new DeviceTaskSearchListModel(it.TaskId, it.TaskName ?? it.FormName)
                        : new PmTaskSearchListModel(it.TaskId, it.TaskName ?? it.FormName);
                    // Name, tag and serial-number matches are stored in that order.
                    model.FieldMatches = [it.NameMatch, it.TagMatch, it.SerialNumMatch];
                    model.FieldSnippets = new[] { it.NameSnippet, it.TagSnippet, it.SerialNumSnippet }.FilterValid(SearchQuery);
                    return model;
                }));
            }

            // Numeric-value hits record the attribute name and the matched text in the Double
            // fields instead of FieldMatches.
            results.AddRange(doubleMatches.Select(it =>
            {
                TaskSearchListModel model = it.TaskTypeName == nameof(DeviceTask)
                    ? new DeviceTaskSearchListModel(it.TaskId, it.TaskName ?? it.FormName)
                    : new PmTaskSearchListModel(it.TaskId, it.TaskName ?? it.FormName);
                model.FieldSnippets = new[] { it.Snippet }.FilterValid(SearchQuery);
                model.DoubleAttributeName = it.AttributeName;
                model.DoubleField = it.Match;
                return model;
            }));

            // Text-value hits fill the String attribute fields in the same way.
            results.AddRange(stringMatches.Select(it =>
            {
                TaskSearchListModel model = it.TaskTypeName == nameof(DeviceTask)
                    ? new DeviceTaskSearchListModel(it.TaskId, it.TaskName ?? it.FormName)
                    : new PmTaskSearchListModel(it.TaskId, it.TaskName ?? it.FormName);
                model.FieldSnippets = new[] { it.Snippet }.FilterValid(SearchQuery);
                model.StringAttributeName = it.AttributeName;
                model.StringField = it.Match;
                return model;
            }));

            // Update hits fill FieldMatches like the name sources, with rows already ordered by
            // rank.
            results.AddRange(updateMatches.Select(it =>
            {
                TaskSearchListModel model = it.TaskTypeName == nameof(DeviceTask)
                    ? new DeviceTaskSearchListModel(it.TaskId, it.TaskName ?? it.FormName)
                    : new PmTaskSearchListModel(it.TaskId, it.TaskName ?? it.FormName);
                model.FieldSnippets = new[] { it.Snippet }.FilterValid(SearchQuery);
                model.FieldMatches = [it.Match];
                return model;
            }));

            // DistinctBy keeps the first model for each TaskId. For example, if task 7 matched by
            // name and also by an update, only the name model and its snippets are returned.
            return [.. results.DistinctBy(it => it.TaskId)];

            // Runs the query once for each block of up to 500 keys. For example, 1,200 keys give
            // blocks of 500, 500 and 200, so three round trips. No keys means no query and an
            // empty list.
            async Task<List<TResult>> QueryInChunks<TKey, TResult>(IEnumerable<TKey> keys, Func<HashSet<TKey>, IQueryable<TResult>> query)
            {
                var chunkResults = new List<TResult>();
                foreach (var chunk in keys.Chunk(500))
                {
                    // Copying a block into a HashSet removes duplicate keys before the query.
                    // Blocks are awaited one after another, and each passes the cancellation
                    // token.
                    chunkResults.AddRange(await query([.. chunk]).ToListAsync(ct));
                }
                return chunkResults;
            }
        }
    }
}
