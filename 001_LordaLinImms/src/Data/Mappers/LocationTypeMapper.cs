/*
 * Copies location types both ways. EntityWithIdMapper handles the id members, and the scalar
 * fields are copied directly. The two collections go through the mapper, and a null collection
 * stays null.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace LordaLin.Imms.Data.Mappers;

internal static class LocationTypeMapper
{
	internal static LocationType Map(LocationType_DTO input, LocationType output, IMapper mapper)
	{
		_ = EntityWithIdMapper.Map(input, output, mapper);
		// AllowedParents arrives as plain type DTOs, but the entity holds LocationTypeParent link
		// rows. Each parent DTO is therefore mapped to a link row, and LocationTypeParentMapper
		// reads this owning type from the mapping context.
		output.AllowedParents = input.AllowedParents?.Map<LocationTypeParent>(mapper).ToObservableHashSet()!;
		output.Attributes = input.Attributes?.Map<LocationTypeAttribute>(mapper).ToObservableHashSet()!;
		output.CanBeRoot = input.CanBeRoot;
		output.Description = input.Description;
		output.GeolocationType = input.GeolocationType;
		output.LastModified = input.LastModified;
		output.Name = input.Name;

		return output;
	}

	internal static LocationType_DTO Map(LocationType input, LocationType_DTO output, IMapper mapper)
	{
		_ = EntityWithIdMapper.Map(input, output, mapper);
		// In the reverse direction, each link row is flattened back to its parent type's DTO.
		output.AllowedParents = input.AllowedParents?.Map<LocationType_DTO>(mapper).ToArray();
		output.Attributes = input.Attributes?.Map<LocationTypeAttribute_DTO>(mapper).ToArray();
		output.CanBeRoot = input.CanBeRoot;
		output.Description = input.Description;
		output.GeolocationType = input.GeolocationType;
		output.LastModified = input.LastModified;
		output.Name = input.Name;

		return output;
	}
}
