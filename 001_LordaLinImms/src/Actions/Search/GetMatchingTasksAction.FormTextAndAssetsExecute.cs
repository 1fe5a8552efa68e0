/*
 * Finds tasks matching the search query in two ways and returns them as one list: string values in
 * task forms, and assets whose name, tag or serial number match. ExecuteAsync calls
 * InitializeQueryAsync before any use of SearchQuery, then gets form-value matches from
 * GetStringAttributeSnippets and appends asset matches after them. Id sets are split into chunks
 * of 1000 before each Contains query, and SelectManyAsync joins the per-chunk results. The loaded
 * rows are then joined in memory with the ranked matches to build DeviceTaskSearchListModel or
 * PmTaskSearchListModel items.
 */
using System.Linq.Expressions;
using LordaLin.Imms.Actions.Search.Extensions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models.Search;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Actions.Search;

public partial class GetMatchingTasksAction : SearchAction, IDataAction<ICollection<TaskSearchListModel>>
{
	public async Task<ICollection<TaskSearchListModel>> ExecuteAsync(DbContext dc, CancellationToken ct)
	{
		await InitializeQueryAsync(ct);

		// Form-attribute matches come first in the returned list; asset matches are added after
		// them, and nothing re-sorts the combined list.
		var results = await GetStringAttributeSnippets(dc, ct);

        var snippets = await GetNameSnippets(SearchQuery, dc, ct);
        // ToHashSet drops duplicate asset ids so no chunk repeats one; for example, 2500 ids are
        // queried as chunks of 1000, 1000 and 500.
        var assetIds = snippets.Select(it => it.Id).ToHashSet();

        // Tasks flagged IsReference are left out, so only non-reference tasks can come back.
        var tasks = await assetIds.Chunk(1000).SelectManyAsync(chunk => dc.Set<ImmsTask>()
            .Where(task =>
                !task.SyncStatus.HasFlag(DataSyncStatus.IsReference) &&
                chunk.Contains(task.AssetId!.Value))
            .Select(task =>
                new
                {
                    TaskId = task.Id,
                    TaskName = task.Name,
                    task.FormId,
                    task.FormDataId,
                    FormCurrentId = task.Form != null ? task.Form.CurrentId : null,
                    FormName = task.Form != null ? task.Form.Name : null,
                    AssetId = task.AssetId!.Value,
                    TaskTypeName = task.GetType().Name
                })
            .AsNoTracking(), ct);

        // In-memory join: each task pairs with every snippet row for its asset, so one asset with
        // three tasks yields three entries.
        var assetMatches = tasks.Join(snippets, task => task.AssetId, asset => asset.Id, (task, asset) =>
            new
            {
                asset.Rank,
                task.TaskId,
                task.TaskName,
                task.FormId,
                task.FormDataId,
                task.FormCurrentId,
                task.FormName,
                task.TaskTypeName,
                asset.NameSnippet,
                asset.TagSnippet,
                asset.SerialNumSnippet,
                asset.NameMatch,
                asset.TagMatch,
                asset.SerialNumMatch
            });

        // Only tasks that carry form data are kept for the asset matches below; tasks with a null
        // FormDataId are dropped.
        var tasksWithFormsIds = tasks.Where(it => it.FormDataId != null).Select(it => it.TaskId).ToHashSet();

		// asset snippet matches of tasks that carry form data
		results.AddRange(assetMatches.Where(it => tasksWithFormsIds.Contains(it.TaskId)).Select(it =>
        {
            // The model type is picked by runtime class name: DeviceTask gives a device model and
            // any other type a PM model. A null task name falls back to the form name.
            TaskSearchListModel model = it.TaskTypeName == nameof(DeviceTask)
                ? new DeviceTaskSearchListModel(it.TaskId, it.TaskName ?? it.FormName)
                : new PmTaskSearchListModel(it.TaskId, it.TaskName ?? it.FormName);

            // The three asset snippets go through FilterValid with the current query before being
            // shown.
            model.FieldSnippets = new[] { it.NameSnippet, it.TagSnippet, it.SerialNumSnippet }.FilterValid(SearchQuery);

            model.AssetName = it.NameMatch;
            model.AssetTag = it.TagMatch;
            model.AssetSerialNum = it.SerialNumMatch;

            return model;
        }));

		return results;
	}

    /// <summary>
    /// Matches string form values against the query, then looks up their attribute names and the
    /// tasks that own the form data, returning one model per matched value and task pair.
    /// </summary>
    private async Task<List<TaskSearchListModel>> GetStringAttributeSnippets(DbContext dc, CancellationToken ct)
    {
		var formValues = await GetForms(SearchQuery, dc.Set<WorkFormValueString>(), dc.Set<WorkFormAttributeDefinition>(), ct);

        // Reloads each matched value in chunks of 1000 to get its form data id and the name of its
        // attribute definition.
        var values = await formValues.Select(it => it.Id).ToHashSet().Chunk(1000).SelectManyAsync(chunk => dc.Set<WorkFormValueString>()
                .Where(fv => chunk.Contains(fv.Id))
                .Join(dc.Set<WorkFormAttributeDefinition>(), fv => fv.AttributeId, attr => attr.Id,
                    (fv, attr) => new { fv.Id, fv.FormDataId, AttributeName = attr.Name }), ct);

        // Keeps only non-reference tasks that have form data whose id appears among the matched
        // values.
        var tasks = await values.Select(it => it.FormDataId).ToHashSet().Chunk(1000).SelectManyAsync(chunk => dc.Set<ImmsTask>()
            .Where(task =>
                !task.SyncStatus.HasFlag(DataSyncStatus.IsReference) &&
                task.FormDataId.HasValue &&
                chunk.Contains(task.FormDataId.Value))
            .Select(task =>
                new
                {
                    TaskId = task.Id,
                    TaskName = task.Name,
                    FormDataId = task.FormDataId.Value,
                    FormName = task.Form != null ? task.Form.Name : null,
                    TaskTypeName = task.GetType().Name
                }), ct);

        // The second join casts the task key to long? because join key types must match
        // value.FormDataId.
        return formValues
            .Join(values, match => match.Id, value => value.Id, (match, value) =>
                new { match.Rank, match.Snippet, match.Match, value.FormDataId, value.AttributeName })
            .Join(tasks, value => value.FormDataId, task => (long?)task.FormDataId, (value, task) =>
                new
                {
                    value.Rank,
                    task.TaskId,
                    task.TaskName,
                    task.FormName,
                    task.TaskTypeName,
                    value.Snippet,
                    value.Match,
                    value.AttributeName
                })
            .Select(it =>
            {
                TaskSearchListModel model = it.TaskTypeName == nameof(DeviceTask)
                    ? new DeviceTaskSearchListModel(it.TaskId, it.TaskName ?? it.FormName)
                    : new PmTaskSearchListModel(it.TaskId, it.TaskName ?? it.FormName);

                // Only the single value snippet is shown, with the attribute name and matched text
                // stored next to it.
                model.FieldSnippets = new[] { it.Snippet }.FilterValid(SearchQuery);

                model.StringAttributeName = it.AttributeName;
                model.StringField = it.Match;

                return model;
            })
            .ToList();
    }
}
