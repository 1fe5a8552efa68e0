/*
 * Converts invoice state reasons between their DTO and entity forms. StateReasonMapper fills the
 * shared members before the subscription collection is mapped.
 */
namespace LordaLin.Imms.Data.Mappers;

using System.Linq;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

internal static class InvoiceStateReasonMapper
{
	internal static InvoiceStateReason Map( InvoiceStateReason_DTO input, InvoiceStateReason output, IMapper mapper )
	{
		StateReasonMapper.Map( input, output, mapper );

		// Null subscriptions map to null. Otherwise each one becomes an
		// SRSubscriptionInvoiceStateReason inside an observable hash set, and outbound they go
		// into an array.
		output.Subscriptions = input.Subscriptions?.Map<SRSubscriptionInvoiceStateReason>( mapper ).ToObservableHashSet();

		return output;
	}

	internal static InvoiceStateReason_DTO Map( InvoiceStateReason input, InvoiceStateReason_DTO output, IMapper mapper )
	{
		StateReasonMapper.Map( input, output, mapper );

		output.Subscriptions = input.Subscriptions?.Map<SRSubscriptionInvoiceStateReason_DTO>( mapper ).ToArray();

		return output;
	}
}
