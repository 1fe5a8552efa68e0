/*
 * Converts the link between a production cell and a task template type, in both directions.
 * EntityWithIdMapper writes the identity fields, then each reference is converted by the supplied
 * mapper.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class ProductionCellTaskTemplateTypeMapper
{
	internal static Entities.ProductionCellTaskTemplateType Map(Client.ProductionCellTaskTemplateType_DTO input, Entities.ProductionCellTaskTemplateType output, IMapper mapper)
	{
		EntityWithIdMapper.Map( input, output, mapper );
		// Both references are converted rather than assigned, because the entity and the DTO use
		// different types for the cell and the template type.
		output.ProductionCell = mapper.Map<Entities.ProductionCell>( input.ProductionCell );
		output.TaskTemplateType = mapper.Map<Entities.TaskTemplateType>( input.TaskTemplateType );

		return output;
	}

	internal static Client.ProductionCellTaskTemplateType_DTO Map(Entities.ProductionCellTaskTemplateType input, Client.ProductionCellTaskTemplateType_DTO output, IMapper mapper)
	{
		EntityWithIdMapper.Map( input, output, mapper );
		output.ProductionCell = mapper.Map<Client.ProductionCell_DTO>( input.ProductionCell );
		output.TaskTemplateType = mapper.Map<Client.TaskTemplateType_DTO>( input.TaskTemplateType );

		return output;
	}
}
