/*
 * Maps logical states both ways: EntityWithIdMapper fills the id members, Kind is copied as is,
 * and the linked entity state is mapped through the mapper.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class LogicalStateMapper
{
	internal static LogicalState Map(LogicalState_DTO input, LogicalState output, IMapper mapper)
	{
		_ = EntityWithIdMapper.Map(input, output, mapper);
		output.Kind = input.Kind;
		output.State = mapper.Map<EntityState>(input.State);

		return output;
	}

	internal static LogicalState_DTO Map(LogicalState input, LogicalState_DTO output, IMapper mapper)
	{
		_ = EntityWithIdMapper.Map(input, output, mapper);
		output.Kind = input.Kind;
		output.State = mapper.Map<EntityState_DTO>(input.State);

		return output;
	}
}
