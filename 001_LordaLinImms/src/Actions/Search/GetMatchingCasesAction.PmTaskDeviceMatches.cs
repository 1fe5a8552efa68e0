/*
 * Finds cases tied, through PM tasks, to devices that match the full-text query. Device matches
 * are read first, ranked and capped; their ids then select PM tasks joined to non-reference SRs,
 * and an in-memory join carries each device's rank back onto its cases before models are built.
 * Any failure is logged and yields an empty set.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Entities.FTS;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models.Search;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace LordaLin.Imms.Actions.Search
{
	public partial class GetMatchingCasesAction : SearchAction, IDataAction<ICollection<CaseSearchListModel>>
	{
		/// <summary>
		/// Returns cases associated with PM tasks whose assigned device matched the current search query.
		/// </summary>
		private async Task<ISet<CaseSearchListModel>> GetCasesForMatchingPmTaskDevicesAsync(DbContext dc, CancellationToken ct = default)
		{
			ct.ThrowIfCancellationRequested();

			// A blank query returns an empty set without querying the database.
			if (string.IsNullOrWhiteSpace(this.FtsSearchQuery))
				return new HashSet<CaseSearchListModel>();

			try
			{
				// The cap keeps the device id list used in Contains below within one chunk.
				var deviceSeeds = await dc.Set<FTS_Device>()
					.Where(it => it.Match == this.FtsSearchQuery)
					.OrderByDescending(fts => fts.Rank)
					.Select(fts => new RelatedCaseSeed(
						fts.RowId,
						fts.Rank,
						DataContext.Snippet(fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
						DataContext.Snippet(fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)))
					.Take(AppConstants.SqliteInChunkSize)
					.AsNoTracking()
					.ToListAsync(ct);

				if (deviceSeeds.Count == 0)
					return new HashSet<CaseSearchListModel>();

				var deviceIds = deviceSeeds.Select(r => r.DeviceID).ToList();
				// The inner join drops tasks whose SrId is null or points to a reference SR; the
				// cast to long? makes the join key types match.
				var relatedCaseIds = await dc.Set<PMTask>()
					.Where(pmTask => pmTask.DeviceId.HasValue && deviceIds.Contains(pmTask.DeviceId.Value))
					.Join(
						dc.Set<SR>().Where(sr => !sr.SyncStatus.HasFlag(DataSyncStatus.IsReference)),
						pmTask => pmTask.SrId,
						sr => (long?)sr.Id,
						(pmTask, sr) => new CaseRelation(sr.Id, pmTask.DeviceId!.Value))
					.AsNoTracking()
					.ToListAsync(ct);

				// A device on several tasks yields one entry per task, ordered by that device's
				// rank.
				var relatedCases = deviceSeeds.Join(relatedCaseIds,
						seed => seed.DeviceID,
						row => row.DeviceID,
						(seed, row) => new { seed, row })
					.OrderByDescending(item => item.seed.Rank)
					.Select(item => new RelatedCaseMatch(
						item.seed.RowId,
						item.seed.Rank,
						item.seed.Snippet,
						item.seed.Match,
						item.row.CaseId,
						item.row.DeviceID))
					.ToList();

				return await this.BuildCaseModelsAsync(dc, relatedCases, static (caseData, row, searchQuery) => new CaseSearchListModel(caseData), this.SearchQuery, ct);
			}
			catch (Exception ex)
			{
				// Cancellation raised inside the try also ends here, returning an empty set.
				logger.LogError(ex, "Failed to resolve cases with matching PM task devices");
				_ = CrashHelper.TrackError(ex);
				return new HashSet<CaseSearchListModel>();
			}
		}
	}
}
