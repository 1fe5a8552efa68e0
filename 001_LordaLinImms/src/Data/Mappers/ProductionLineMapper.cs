/*
 * Converts production lines between DTO and entity. Besides the identity fields written by
 * EntityWithIdMapper, only the name and description are carried across, each assigned directly.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class ProductionLineMapper
{
	internal static Entities.ProductionLine Map(Client.ProductionLine_DTO input, Entities.ProductionLine output, IMapper mapper)
	{
		EntityWithIdMapper.Map( input, output, mapper );
		output.Description = input.Description;
		output.Name = input.Name;

		return output;
	}

	internal static Client.ProductionLine_DTO Map(Entities.ProductionLine input, Client.ProductionLine_DTO output, IMapper mapper)
	{
		EntityWithIdMapper.Map( input, output, mapper );
		output.Description = input.Description;
		output.Name = input.Name;

		return output;
	}
}
