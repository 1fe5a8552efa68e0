using LordaLin.Imms.Data;
using LordaLin.Imms.Models.Search;

namespace LordaLin.Imms.Actions.Search;

public partial class GetMatchingDevicesAction : SearchAction, IDataAction<ICollection<DeviceSearchListModel>>
{
#if DIRECT_DEVICE_MATCH_COPY // one-of-several copy: GetMatchingDevicesAction.cs declares DirectDeviceMatch
	private sealed record DirectDeviceMatch(long DeviceId, double? Rank, string? NameMatch, string? DisplayNameMatch, string? DescriptionMatch, string? UuidMatch, string? NameSnippet, string? DisplayNameSnippet, string? DescriptionSnippet, string? UuidSnippet) : IDeviceMatch;
#endif

	/// <summary>
	/// Extra has no counterpart in RelatedDeviceMatch.
	/// </summary>
	private sealed record RelatedDeviceResult(long DeviceId, double? Rank, string? Match, string? Snippet, string? Extra) : IDeviceMatch
	{
		public string? Match { get; init; } = Match;

		public string? Snippet { get; init; } = Snippet;

		public string? Extra { get; init; } = Extra;
	}

	private sealed record AssetDeviceResult(long DeviceId, double? Rank, string? NameMatch, string? TagMatch, string? NumberMatch, string? NameSnippet, string? TagSnippet, string? NumberSnippet) : IDeviceMatch;

	private sealed record AttributeDeviceMatch(long DeviceId, long AttributeId, double? Rank, string? Match, string? Snippet) : IDeviceMatch;

	/// <summary>
	/// The constructor requires a non-null Match, but the property below is redeclared as nullable,
	/// so an instance or a copy made with a with-expression can still hold null there.
	/// </summary>
	private sealed record RelatedDeviceMatch(long DeviceId, long RelatedId, string Match, string? Snippet)
	{
		public string? Match { get; init; } = Match;

		public string? Snippet { get; init; } = Snippet;
	}

	/// <summary>
	/// Carries AssetId rather than DeviceId and does not implement IDeviceMatch, so it must be
	/// mapped to AssetDeviceResult before being merged with the device matches.
	/// </summary>
	private sealed record AssetDeviceMatch(long AssetId, double? Rank, string? NameMatch, string? TagMatch, string? NumberMatch, string? NameSnippet, string? TagSnippet, string? NumberSnippet)
	{
		public string? TagSnippet { get; init; } = TagSnippet;

		public string? NumberSnippet { get; init; } = NumberSnippet;
	}
}
