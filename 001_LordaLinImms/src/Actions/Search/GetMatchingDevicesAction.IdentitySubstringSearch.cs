/*
 * Finds devices whose display name, name or UUID matches every substring pattern, skipping
 * disabled, reference-flagged and excluded ids, and builds highlighted search models from them.
 * One database query, ordered by id and capped at the count, does the matching; an empty set comes
 * back when substring search is not allowed or the query fails.
 */
using LordaLin.Imms.Actions.Search.Extensions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using DeviceSearchModel = LordaLin.Imms.Models.Search.DeviceSearchListModel;

namespace LordaLin.Imms.Actions.Search;

public partial class GetMatchingDevicesAction(ILoggerFactory loggerFactory) : SearchAction(loggerFactory), IDataAction<ICollection<DeviceSearchModel>>
{
	private async Task<ISet<DeviceSearchModel>> FindDevicesByIdentitySubstring(DbContext dc, int count, ISet<long> excludedIds, CancellationToken ct)
	{
		// Checked before the try block, so cancellation here reaches the caller instead of
		// becoming an empty result.
		ct.ThrowIfCancellationRequested();
		if (!CanSearchSubstrings(count))
			return new HashSet<DeviceSearchModel>();

		try
		{
			var boundedExclusions = LimitExcludedIds(excludedIds);

			var baseQuery = dc.Set<Device>()
				.Where(device => !device.Disabled &&
				                 !device.SyncStatus.HasFlag(DataSyncStatus.IsReference) &&
				                 !boundedExclusions.Contains(device.Id));

			// Each pattern adds its own Where, so a device must match every pattern, though each
			// may hit a different field.
			foreach (var pattern in SubstringPatterns)
				baseQuery = baseQuery.Where(device =>
					EF.Functions.Like(device.DisplayName, pattern, LikeEscapeCharacter) ||
					EF.Functions.Like(device.Name, pattern, LikeEscapeCharacter) ||
					EF.Functions.Like(device.Uuid, pattern, LikeEscapeCharacter));

			// Ordering by Id before Take keeps the selection under the count limit stable.
			var deviceQuery = baseQuery
				.Select(device => new
				{
					Record = new DeviceSearchModel.DeviceRecord
					{
						Id = device.Id,
						Uuid = device.Uuid,
						Name = device.Name,
						DisplayName = device.DisplayName,
						MaterializedPath = device.MaterializedPath.Path
					},
					device.Description
				})
				.OrderBy(match => match.Record.Id)
				.Take(count)
				.AsNoTracking();

			// Snippets and highlighting run in memory after ToListAsync, on the fetched records.
			return (await deviceQuery.ToListAsync(ct))
				.Select(match => new DeviceSearchModel(match.Record)
				{
					IdSnippets = SearchExtensions.FilterValid([match.Record.DisplayName, match.Record.Name], SearchQuery),
					IsIdentitySubstringMatch = true,
					FieldSnippets = SearchExtensions.FilterValid([match.Record.Uuid], SearchQuery),
					Description = match.Description,
					MatchingName = HighlightSubstring(match.Record.ResolveName, QueryFragments),
					Uuid = HighlightSubstring(match.Record.Uuid, QueryFragments)
				})
				.ToHashSet();
		}
		catch (Exception ex)
		{
			// Failures are logged and tracked, not rethrown.
			logger.LogError(ex, "Failed to resolve devices by identity substring");
			CrashHelper.TrackError(ex);
			return new HashSet<DeviceSearchModel>();
		}
	}
}
