/*
 * Converts invoice logical states between their DTO and entity forms. Both directions delegate
 * every member to LogicalStateMapper and return the output object they received.
 */
namespace LordaLin.Imms.Data.Mappers;

using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

internal static class InvoiceLogicalStateMapper
{
	internal static InvoiceLogicalState Map( InvoiceLogicalState_DTO input, InvoiceLogicalState output, IMapper mapper )
	{
		LogicalStateMapper.Map( input, output, mapper );

		return output;
	}

	internal static InvoiceLogicalState_DTO Map( InvoiceLogicalState input, InvoiceLogicalState_DTO output, IMapper mapper )
	{
		LogicalStateMapper.Map( input, output, mapper );

		return output;
	}
}
