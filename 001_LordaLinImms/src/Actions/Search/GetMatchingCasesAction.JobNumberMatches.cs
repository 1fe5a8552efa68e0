/*
 * Finds cases whose job number matches the full-text query. It reads ranked FTS job-number rows
 * with a highlighted and a plain snippet. It maps them to non-reference SR records by job number
 * id and pairs the two lists in descending rank order. BuildCaseModelsAsync then turns the pairs
 * into the result set. Errors inside the try are logged and give an empty set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Entities.FTS;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models.Search;

namespace LordaLin.Imms.Actions.Search
{
	public partial class GetMatchingCasesAction : SearchAction, IDataAction<ICollection<CaseSearchListModel>>
	{
		private async Task<ISet<CaseSearchListModel>> GetOtherMatchesAsync(DbContext dc, CancellationToken ct)
		{
			ct.ThrowIfCancellationRequested();

			// A blank query returns an empty set without touching the database.
			if (string.IsNullOrWhiteSpace(FtsSearchQuery)) return new HashSet<CaseSearchListModel>();

			try
			{
				// Query matching job numbers from FTS.
				var jobNumberSeeds = await dc.Set<FTS_JobNumber>()
					.Where(it => it.Match == FtsSearchQuery)
					.OrderByDescending(fts => fts.Rank)
					.Select(fts => new RelatedCaseSeed(
						fts.RowId,
						fts.Rank,
						DataContext.Snippet(
							fts.Match,
							"0",
							"<b>",
							"</b>",
							"...",
							HighlightSize
						),
						DataContext.Snippet(
							fts.Match,
							"0",
							string.Empty,
							string.Empty,
							string.Empty,
							SnippetSize
						)))
					.Take(AppConstants.SqliteInChunkSize)
					.AsNoTracking()
					.ToListAsync(ct);

				// With no FTS hits the SR lookup is skipped.
				if (jobNumberSeeds.Count == 0) return new HashSet<CaseSearchListModel>();

				// Match selected FTS rows to SR records.
				var jobNumberIds = jobNumberSeeds.Select(it => it.RecordId).ToList();
				// The id list is already capped by the earlier Take, so the Contains stays
				// bounded. One job number can match several SR rows, and the join then yields one
				// match for each.
				var srRelations = await dc.Set<SR>()
					.Where(sr => sr.JobNumberId.HasValue && !sr.SyncStatus.HasFlag(DataSyncStatus.IsReference) && jobNumberIds.Contains(sr.JobNumberId!.Value))
					.Select(sr => new CaseRelation(sr.Id, sr.JobNumberId!.Value))
					.AsNoTracking()
					.ToListAsync(ct);

				// Preserve FTS order using each row's rank.
				var relatedMatches = from seed in jobNumberSeeds
					join relation in srRelations on seed.RecordId equals relation.RelatedRecordId
					orderby seed.Rank descending
					select new RelatedCaseMatch(seed, relation);

				// The raw SearchQuery is passed here, not FtsSearchQuery.
				return await BuildCaseModelsAsync(
					dc,
					relatedMatches.ToList(),
					(record, relation, searchType) => new CaseSearchListModel(record, relation, searchType),
					SearchQuery,
					ct);
			}
			catch (Exception ex)
			{
				// This also catches cancellation raised by the awaited queries, which then returns
				// an empty set instead of throwing.
				logger.LogError(ex, "Failed to resolve cases with matching job numbers");
				CrashHelper.TrackError(ex);
				return new HashSet<CaseSearchListModel>();
			}
		}
	}
}
