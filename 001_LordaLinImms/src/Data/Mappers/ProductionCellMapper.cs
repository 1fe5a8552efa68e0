/*
 * Converts production cells between DTO and entity. After EntityWithIdMapper writes the identity
 * fields, timestamps, text and the disabled flag are assigned directly. The creating and updating
 * users and the owning production line go through the supplied mapper, so each direction holds its
 * own side's types.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class ProductionCellMapper
{
	internal static Entities.ProductionCell Map(Client.ProductionCell_DTO input, Entities.ProductionCell output, IMapper mapper)
	{
		EntityWithIdMapper.Map( input, output, mapper );
		// Created and Updated are assigned as they are; only the matching user references need
		// conversion.
		output.Created = input.Created;
		output.CreatedBy = mapper.Map<Entities.User>( input.CreatedBy );
		output.Description = input.Description;
		output.Disabled = input.Disabled;
		output.Name = input.Name;
		output.ProductionLine = mapper.Map<Entities.ProductionLine>( input.ProductionLine );
		output.Updated = input.Updated;
		output.UpdatedBy = mapper.Map<Entities.User>( input.UpdatedBy );

		return output;
	}

	internal static Client.ProductionCell_DTO Map(Entities.ProductionCell input, Client.ProductionCell_DTO output, IMapper mapper)
	{
		EntityWithIdMapper.Map( input, output, mapper );
		output.Created = input.Created;
		output.CreatedBy = mapper.Map<Client.User_DTO>( input.CreatedBy );
		output.Description = input.Description;
		output.Disabled = input.Disabled;
		output.Name = input.Name;
		output.ProductionLine = mapper.Map<Client.ProductionLine_DTO>( input.ProductionLine );
		output.Updated = input.Updated;
		output.UpdatedBy = mapper.Map<Client.User_DTO>( input.UpdatedBy );

		return output;
	}
}
