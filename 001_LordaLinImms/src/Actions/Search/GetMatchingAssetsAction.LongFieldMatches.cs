/*
 * Turns an integer search query into asset matches: full-text hits on long attributes are joined
 * to their attribute rows, carried with rank and two snippets into the shared model builder, and
 * any failure is logged and yields an empty set.
 */
using System.Collections.Immutable;

using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities.FTS;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models.Search;

using Microsoft.EntityFrameworkCore;

using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions.Search;

public partial class GetMatchingAssetsAction : SearchAction, IDataAction<ICollection<AssetSearchListModel>>
{
	private async Task<ISet<AssetSearchListModel>> GetLongAttributeMatchesAsync(DbContext dc, CancellationToken ct)
	{
		ct.ThrowIfCancellationRequested();
		// Long fields can only match a query that is an integer
		if (!long.TryParse(SearchQuery, out _))
			return ImmutableHashSet<AssetSearchListModel>.Empty;
		try
		{
			var attributes = await (
					from fts in dc.Set<FTS_AssetAttributeLong>()
					where fts.Match == FtsSearchQuery
					join field in dc.Set<Data.Entities.AssetAttributeLong>() on fts.RowId equals field.Id
					where field.AssetId.HasValue && field.AttributeId.HasValue
					select new AttributeAssetMatch(
						field.AssetId!.Value,
						field.AttributeId!.Value,
						fts.Rank,
						DataContext.Snippet(fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
						DataContext.Snippet(fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)
					)
				)
				.AsNoTracking()
				.ToListAsync(ct);
			return await BuildAssetAttributeModelsAsync(dc, attributes, (asset, name, attr, attrName) => new(asset.Id, asset.Tag, name, attr.AttributeId, attrName, attr.Snippet ?? string.Empty, attr.RawText), SearchQuery, ct);
		}
		catch (Exception ex)
		{
			logger.LogError(ex, "Failed to resolve assets with matching long fields");
			CrashHelper.TrackError(ex);
			return new HashSet<AssetSearchListModel>();
		}
	}
}
