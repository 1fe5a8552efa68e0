using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Actions.Search.Extensions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models.Search;

namespace LordaLin.Imms.Actions.Search;

/// <summary>
/// Asset search: name + tag + serial-num + cost-code + job from the asset itself, model name,
/// typename, attribute-valued fields by data type and update descriptions.
/// </summary>
public partial class GetMatchingAssetsAction : SearchAction, IDataAction<ICollection<AssetSearchListModel>>
{
#if ASSET_RELATION_COPY // one-of-several copy: GetMatchingAssetsAction.MatchRecords.cs declares AssetRelation beside the other match records
  private sealed record AssetRelation (long AssetId, long RelatedId);
#endif

  /// <summary>
  /// Turns ranked attribute-value hits into result rows, keeping the best-ranked hit for each
  /// asset, at most 100. A hit is dropped when its asset or attribute is not found, so the set can
  /// hold fewer rows than hits.
  /// </summary>
  private async Task<ISet<AssetSearchListModel>> BuildAttributeResultsAsync (
    DbContext dc,
    IReadOnlyCollection<AttributeAssetMatch> matches,
    Func<AssetRecord, string, AttributeAssetMatch, string, AssetSearchListModel> createModel,
    string searchQuery,
    CancellationToken ct)
  {
    if (matches.Count == 0)
      return new HashSet<AssetSearchListModel>();

    // One hit per asset, so both id lists below stay within 100 ids.
    var bounded = TakeTopDistinctBy(matches, it => it.Rank, it => it.AssetId, 100);
    var assetIds = bounded.Select(it => it.AssetId).Distinct().ToList();
    var attributeIds = bounded.Select(it => it.AttributeId).Distinct().ToList();
    var assets = await ResolveAssetsAsync(dc, assetIds, ct);

    // Without any asset no row can be built, so the attribute lookup is skipped.
    if (assets.Count == 0)
      return new HashSet<AssetSearchListModel>();

    var attributes = await dc.Set<EavAttribute>()
      .Where(attribute => attributeIds.Contains(attribute.Id))
      .Select(attribute => new { attribute.Id, attribute.Name })
      .AsNoTracking()
      .ToDictionaryAsync(attribute => attribute.Id, attribute => attribute.Name, ct);

    // OfType drops the nulls left by hits whose asset or attribute was not found.
    return bounded
      .Select(match =>
        attributes.TryGetValue(match.AttributeId, out var name)
        && assets.TryGetValue(match.AssetId, out var asset)
          ? createModel(asset, name, match, searchQuery)
          : null)
      .OfType<AssetSearchListModel>()
      .ToHashSet();
  }
}
