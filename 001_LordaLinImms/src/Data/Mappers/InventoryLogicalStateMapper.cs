/*
 * Converts inventory logical states between their DTO and entity forms. Both directions hand all
 * the work to LogicalStateMapper and return the same output object they were given.
 */
namespace LordaLin.Imms.Data.Mappers;

using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

internal static class InventoryLogicalStateMapper
{
	internal static InventoryLogicalState Map( InventoryLogicalState_DTO input, InventoryLogicalState output, IMapper mapper )
	{
		LogicalStateMapper.Map( input, output, mapper );

		return output;
	}

	internal static InventoryLogicalState_DTO Map( InventoryLogicalState input, InventoryLogicalState_DTO output, IMapper mapper )
	{
		LogicalStateMapper.Map( input, output, mapper );

		return output;
	}
}
