/*
 * Converts the link between a production cell and a device type, in both directions.
 * EntityWithIdMapper writes the identity fields. Then both ends of the link are converted through
 * the supplied mapper into the types of the target side, and the filled output is returned.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class ProductionCellDeviceTypeMapper
{
	internal static Entities.ProductionCellDeviceType Map(Client.ProductionCellDeviceType_DTO input, Entities.ProductionCellDeviceType output, IMapper mapper)
	{
		EntityWithIdMapper.Map( input, output, mapper );
		output.DeviceType = mapper.Map<Entities.DeviceType>( input.DeviceType );
		output.ProductionCell = mapper.Map<Entities.ProductionCell>( input.ProductionCell );

		return output;
	}

	internal static Client.ProductionCellDeviceType_DTO Map(Entities.ProductionCellDeviceType input, Client.ProductionCellDeviceType_DTO output, IMapper mapper)
	{
		EntityWithIdMapper.Map( input, output, mapper );
		output.DeviceType = mapper.Map<Client.DeviceType_DTO>( input.DeviceType );
		output.ProductionCell = mapper.Map<Client.ProductionCell_DTO>( input.ProductionCell );

		return output;
	}
}
