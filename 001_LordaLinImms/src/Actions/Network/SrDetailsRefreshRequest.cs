/*
 * Builds an SRsGet request from a refresh context, asking for exactly one SR: the case identified
 * by CaseSyncId.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Actions.Network;

public sealed record SrDetailsRefreshRequestContext
{
	public required SrDetailsRefreshEntityType EntityType { get; init; }

	public required DetailsRefreshMode RefreshMode { get; init; }

	public required long CaseSyncId { get; init; }

	public long? WorkTicketSyncId { get; init; }

	public required DateTime? UpdatedAfter { get; init; }
}

public static class SrDetailsRefreshRequestFactory
{
	public static SRsGet Create(SrDetailsRefreshRequestContext context)
	{
		ArgumentNullException.ThrowIfNull(context);

		// Manual refresh sends a null UpdatedAfter, so no date filter applies; other modes pass
		// the context's value through unchanged.
		var request = new SRsGet
		{
			SrIds = new HashSet<long> { context.CaseSyncId },
			UpdatedAfter = context.RefreshMode == DetailsRefreshMode.Manual
				? null
				: context.UpdatedAfter,
		};

		return request;
	}
}
