/*
 * Converts invoice states between their DTO and entity forms. Both directions delegate entirely to
 * EntityStateMapper and return the output object they were given.
 */
namespace LordaLin.Imms.Data.Mappers;

using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

internal static class InvoiceStateMapper
{
	internal static InvoiceState Map( InvoiceState_DTO input, InvoiceState output, IMapper mapper )
	{
		EntityStateMapper.Map( input, output, mapper );

		return output;
	}

	internal static InvoiceState_DTO Map( InvoiceState input, InvoiceState_DTO output, IMapper mapper )
	{
		EntityStateMapper.Map( input, output, mapper );

		return output;
	}
}
