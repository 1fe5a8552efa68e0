/*
 * Converts invoice state-update records between their DTO and entity forms.
 * StateUpdateRecordMapper fills the shared members, and then the owning invoice is mapped through
 * the IMapper.
 */
namespace LordaLin.Imms.Data.Mappers;

using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

internal static class InvoiceStateUpdateRecordMapper
{
	internal static InvoiceStateUpdateRecord Map( InvoiceStateUpdateRecord_DTO input, InvoiceStateUpdateRecord output, IMapper mapper )
	{
		StateUpdateRecordMapper.Map( input, output, mapper );

		// The invoice is built fresh from the source rather than mapped into the output's current
		// one.
		output.Invoice = mapper.Map<Invoice>( input.Invoice );

		return output;
	}

	internal static InvoiceStateUpdateRecord_DTO Map( InvoiceStateUpdateRecord input, InvoiceStateUpdateRecord_DTO output, IMapper mapper )
	{
		StateUpdateRecordMapper.Map( input, output, mapper );

		output.Invoice = mapper.Map<Invoice_DTO>( input.Invoice );

		return output;
	}
}
