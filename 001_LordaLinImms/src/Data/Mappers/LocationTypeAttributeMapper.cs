/*
 * Maps location type attributes both ways: EavAssociationMapper copies the shared association
 * members, and the owning location type is then mapped through the mapper.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class LocationTypeAttributeMapper
{
	internal static LocationTypeAttribute Map(LocationTypeAttribute_DTO input, LocationTypeAttribute output, IMapper mapper)
	{
		_ = EavAssociationMapper.Map(input, output, mapper);
		output.LocationType = mapper.Map<LocationType>(input.LocationType);

		return output;
	}

	internal static LocationTypeAttribute_DTO Map(LocationTypeAttribute input, LocationTypeAttribute_DTO output, IMapper mapper)
	{
		_ = EavAssociationMapper.Map(input, output, mapper);
		output.LocationType = mapper.Map<LocationType_DTO>(input.LocationType);

		return output;
	}
}
