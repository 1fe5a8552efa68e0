/*
 * Converts invoice update entries between their DTO and entity forms. Both directions delegate
 * every member to ImmsEntityUpdateMapper and return the output object they were given.
 */
namespace LordaLin.Imms.Data.Mappers;

using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

internal static class InvoiceUpdateMapper
{
	internal static InvoiceUpdate Map( InvoiceUpdate_DTO input, InvoiceUpdate output, IMapper mapper )
	{
		ImmsEntityUpdateMapper.Map( input, output, mapper );

		return output;
	}

	internal static InvoiceUpdate_DTO Map( InvoiceUpdate input, InvoiceUpdate_DTO output, IMapper mapper )
	{
		ImmsEntityUpdateMapper.Map( input, output, mapper );

		return output;
	}
}
