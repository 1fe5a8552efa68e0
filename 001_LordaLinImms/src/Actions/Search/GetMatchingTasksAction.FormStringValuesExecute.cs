/*
 * Finds tasks whose work form string values match a full-text search query, in three stages that
 * each feed the next. First the FTS table is queried by rank with a highlighted and a plain
 * snippet, then the matched row ids are mapped to string values and their work form ids, then
 * tasks are loaded by those form ids. The chunked lookups keep id lists bounded per query. The
 * results are joined in memory, capped at 100 and projected to list models. Any failure is logged
 * and reported, and an empty list is returned.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities.FTS;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models.Search;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using TaskEntity = LordaLin.Imms.Data.Entities.Task;
using WorkFormValueString = LordaLin.Imms.Data.Entities.WorkFormValueString;

namespace LordaLin.Imms.Actions.Search;

/// <summary>
/// Searches for <see cref="TaskEntity"/> entities referenced by FTS-matching form string field values.
/// </summary>
public partial class GetMatchingTasksAction : SearchAction, IDataAction<ICollection<TaskSearchListModel>>
{
	/// <summary>
	/// Resolves the tasks whose form string field values match the FTS search query.
	/// </summary>
	[SuppressMessage("SonarAnalyzer.CSharp", "S2139", Justification = "Exceptions must be caught inside the DbContext scope to ensure it is disposed correctly.")]
	public async Task<List<TaskSearchListModel>> ExecuteAsync(DbContext dc, CancellationToken ct)
	{
		ct.ThrowIfCancellationRequested();

		// A blank or whitespace query returns an empty list without touching the database.
		if (string.IsNullOrWhiteSpace(FtsSearchQuery))
			return [];

		try
		{
			// Two snippets are built from the same match: one wrapped in bold tags for display,
			// and one with no markers, which later becomes MatchedString.
			var ftsMatches = await dc.Set<FTS_WorkFormValueString>()
				.Where(it => it.Match == FtsSearchQuery)
				.OrderByDescending(fts => fts.Rank)
				.Select(fts => new
				{
					fts.RowId,
					fts.Rank,
					Match = DataContext.Snippet(fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
					Snippet = DataContext.Snippet(fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)
				})
				.ToListAsync(ct);

			// If nothing matched, the return skips both chunked lookups.
			if (ftsMatches.Count == 0)
				return [];

			// Identify valueStrings and workForms
			var values = await ToChunkedListAsync(
				ftsMatches.Select(e => e.RowId).ToList(),
				ids => dc.Set<WorkFormValueString>()
					.Where(e => e.Id != null && ids.Contains(e.Id.Value))
					.Select(e => new
					{
						// From WorkFormValueString
						Id = e.Id!.Value,

						// From WorkFormValue
						WorkFormId = e.WorkFormValue != null ? e.WorkFormValue.WorkFormId : (long?)null,

						WorkFormValueId = EF.Property<long?>(e, "WorkFormValueId").ToString()
					}),
				ct
			);

			// With no string values found, there are no form ids to look up tasks by.
			if (values.Count == 0)
				return [];

			// Identify matching tasks
			var tasks = await ToChunkedListAsync(
				values.Select(e => e.WorkFormId).ToList(),
				ids => dc.Set<TaskEntity>()
					.Where(e => e.FormId != null && ids.Contains(e.FormId))
					.Select(e => new
					{
						e.Id,
						e.Name,
						WorkFormId = e.FormId!.Value,
						FormId = e.FormId!.Value.ToString(),
						FormName = e.Form!.Name
					}),
				ct
			);

			// Associate FTS rank to matching tasks
			return ftsMatches
				.Join(
					values,
					fts => fts.RowId,
					value => value.Id,
					(fts, value) => new { Fts = fts, Value = value }
				)
				.Join(
					tasks,
					zip => zip.Value.WorkFormId,
					task => (long?)task.WorkFormId,
					(zip, task) => new
					{
						zip.Fts.Rank,
						task.Id,
						task.Name,
						task.FormId,
						task.FormName,
						zip.Fts.Match,
						zip.Fts.Snippet,
						zip.Value.WorkFormValueId
					}
				)
				.Take(100)
				.Select(result => new TaskSearchListModel
				{
					Id = result.Id,
					Name = result.Name,
					FormId = result.FormId,
					FormName = result.FormName,
					MatchedString = result.Snippet.Replace("\"*", string.Empty).Replace("*\"", string.Empty),
					Snippet = result.Match,
					AssociatedRow = new()
					{
						Id = result.WorkFormValueId,
						Type = SearchAssociationType.WorkFormValueString
					}
				})
				.ToList();
		}
		catch (Exception ex)
		{
			// All exceptions are caught here, so callers cannot tell a failed search from a search
			// with no matches.
			logger.LogError(ex, "Failed to resolve tasks with matching form string field values");
			CrashHelper.TrackError(ex);
			return [];
		}
	}
}
