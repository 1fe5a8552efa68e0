/*
 * Declares private record shapes for asset search hits, each pairing an id with an optional rank
 * and optional matched text and snippet; only those implementing IAssetMatch are keyed by asset
 * id.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Models.Search;

namespace LordaLin.Imms.Actions.Search;

public partial class GetMatchingAssetsAction : SearchAction, IDataAction<ICollection<AssetSearchListModel>>
{
    private sealed partial record DirectAssetMatch : IAssetMatch;

    /// <summary>
    /// Same fields as ModelAssetResult, but keyed by model id and not an IAssetMatch.
    /// </summary>
    private sealed record ModelAssetMatch(
        long ModelId,
        double? Rank,
        string? NameMatch,
        string? ClearNameMatch,
        string? NameSnippet,
        string? ClearNameSnippet);

    private sealed record ModelAssetResult(
        long AssetId,
        double? Rank,
        string? NameMatch,
        string? ClearNameMatch,
        string? NameSnippet,
        string? ClearNameSnippet) : IAssetMatch;

    /// <summary>
    /// Keyed by the related id; RelatedAssetMatch carries the same values keyed by asset id
    /// instead.
    /// </summary>
    private sealed record RelatedAssetResult(long RelatedId, double? Rank, string? Match, string? Snippet);
    private sealed record RelatedAssetMatch(long AssetId, double? Rank, string? Match, string? Snippet) : IAssetMatch;
    /// <summary>
    /// Keeps both the asset and attribute ids, and does not implement IAssetMatch.
    /// </summary>
    private sealed record AttributeAssetMatch(long AssetId, long AttributeId, double? Rank, string? Match, string? Snippet);

    private sealed partial record AssetRelation(long AssetId, long RelatedId);
}
