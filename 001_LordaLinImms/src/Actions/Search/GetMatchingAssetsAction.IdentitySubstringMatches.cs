/*
 * Finds searchable assets whose name, tag or serial number matches every substring pattern,
 * skipping assets flagged as references and any excluded IDs. Up to `count` rows are fetched in ID
 * order, then the matched fields are highlighted and returned as search list models. A
 * cancellation from `ct` propagates; any other failure is logged and yields an empty set.
 */
using System.Collections.Immutable;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Actions.Search.Extensions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models.Search;

namespace LordaLin.Imms.Actions.Search;

public partial class GetMatchingAssetsAction
    : SearchAction, IDataAction<ICollection<AssetSearchListModel>>
{
    private async Task<ISet<AssetSearchListModel>> GetIdentitySubstringMatchesAsync(DbContext dc, ISet<long> excludedIds,
        int count, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        // When substring search is not allowed for this count, an empty set is returned without
        // touching the database.
        if (!CanSearchSubstrings(count))
        {
            return new HashSet<AssetSearchListModel>();
        }

        try
        {
            var boundedExclusions = LimitExcludedIds(excludedIds)!;

            var query = dc.Set<Asset>()
                .Where(asset => !(asset.SyncStatus).HasFlag(DataSyncStatus.IsReference) &&
                       !(boundedExclusions).Contains(asset.Id));

            // Each pattern adds its own Where, so an asset must satisfy all patterns, but any one
            // of the three fields can satisfy a given pattern; with two patterns, a name matching
            // the first and a serial matching the second still qualifies.
            foreach (var pattern in SubstringPatterns)
            {
                query = query.Where(asset =>
                    EF.Functions.Like(asset.Name, pattern, LikeEscapeCharacter)
                    || EF.Functions.Like(asset.Tag, pattern, LikeEscapeCharacter)
                    || EF.Functions.Like(asset.SerialNum, pattern, LikeEscapeCharacter));
            }

            // Ordering by Id before Take makes the chosen `count` rows deterministic.
            var matchedAssets = query
                .Select(asset => new
                {
                    asset.Id,
                    asset.Name,
                    asset.Tag,
                    asset.SerialNum,
                    asset.CostCode,
                    asset.Job
                })
                .OrderBy(match => match.Id)
                .Take(count)
                .AsNoTracking();

            // The query runs here, and highlighting is done afterwards in memory on the fetched
            // strings.
            return (await matchedAssets.ToListAsync(ct))
                .Select(match => new AssetSearchListModel(match.Id,
                    HighlightSubstring(match.Name, QueryFragments)!)
                {
                    IdSnippets =
                        new string?[] { match.Name, match.Tag, match.SerialNum }.FilterValid(SearchQuery),
                    IsIdentitySubstringMatch = true,
                    Tag = HighlightSubstring(match.Tag, QueryFragments),
                    SerialNum = HighlightSubstring(match.SerialNum, QueryFragments),
                    CostCode = match.CostCode,
                    Job = match.Job
                })
                .ToHashSet();
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // The filter rethrows only cancellations from `ct`; other OperationCanceledExceptions
            // reach the general handler below.
            throw;
        }
        catch (Exception ex)
        {
            // Any other failure is logged, reported, and turned into an empty set, so callers never see
            // the exception.
            logger.LogError(ex, "Failed to resolve assets by identity substring");
            CrashHelper.TrackError(ex, null, null, true);
            return new HashSet<AssetSearchListModel>();
        }
    }
}
