/*
 * Converts the records that tie an assignee user to a production cell, in both directions.
 * Identity fields come from EntityWithIdMapper, and both the user and the cell are converted
 * through the supplied mapper into the target side's types.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class ProductionCellPersonMapper
{
	internal static Entities.ProductionCellPerson Map(Client.ProductionCellPerson_DTO input, Entities.ProductionCellPerson output, IMapper mapper)
	{
		EntityWithIdMapper.Map( input, output, mapper );
		output.Assignee = mapper.Map<Entities.User>( input.Assignee );
		output.ProductionCell = mapper.Map<Entities.ProductionCell>( input.ProductionCell );

		return output;
	}

	internal static Client.ProductionCellPerson_DTO Map(Entities.ProductionCellPerson input, Client.ProductionCellPerson_DTO output, IMapper mapper)
	{
		EntityWithIdMapper.Map( input, output, mapper );
		output.Assignee = mapper.Map<Client.User_DTO>( input.Assignee );
		output.ProductionCell = mapper.Map<Client.ProductionCell_DTO>( input.ProductionCell );

		return output;
	}
}
