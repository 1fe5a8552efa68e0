/*
 * Converts resource base data between DTO and entity. EntityWithIdMapper writes the identity
 * fields, the descriptive and quantity fields are assigned directly, and Cost is converted through
 * the supplied mapper.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class ResourceBaseMapper
{
	internal static Entities.ResourceBase Map(Client.ResourceBase_DTO input, Entities.ResourceBase output, IMapper mapper)
	{
		EntityWithIdMapper.Map( input, output, mapper );
		// Cost uses the two-argument Map with the output's current Cost as the destination, and
		// the result replaces that property. The reverse method does the same.
		output.Cost = mapper.Map( input.Cost, output.Cost );
		output.CustomModel = input.CustomModel;
		output.Description = input.Description;
		output.Disabled = input.Disabled;
		output.Name = input.Name;
		output.ResourceAmount = input.ResourceAmount;
		output.Uom = input.Uom;
		output.Uuid = input.Uuid;

		return output;
	}

	internal static Client.ResourceBase_DTO Map(Entities.ResourceBase input, Client.ResourceBase_DTO output, IMapper mapper)
	{
		EntityWithIdMapper.Map( input, output, mapper );
		// Unlike PurchaseMapper's entity-to-DTO direction, this direction also passes the existing
		// DTO Cost as the destination rather than requesting a new object.
		output.Cost = mapper.Map( input.Cost, output.Cost );
		output.CustomModel = input.CustomModel;
		output.Description = input.Description;
		output.Disabled = input.Disabled;
		output.Name = input.Name;
		output.ResourceAmount = input.ResourceAmount;
		output.Uom = input.Uom;
		output.Uuid = input.Uuid;

		return output;
	}
}
