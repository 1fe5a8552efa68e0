/*
 * Bridges allowed-parent link rows and plain location type DTOs. It needs the mapping context's
 * parent frame to hold the owning location type, so it only works while an AllowedParents
 * collection is being mapped.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class LocationTypeParentMapper
{
	internal static LocationTypeParent Map(LocationType_DTO input, LocationTypeParent output, IMapper mapper)
	{
		output.Type = (LocationType)mapper.Context.Parent!.Output;
		output.Parent = mapper.Map<LocationType>(input);

		return output;
	}

	internal static LocationType_DTO Map(LocationTypeParent input, LocationType_DTO output, IMapper mapper) => mapper.Map(input.Parent, output);

	/// <summary>
	/// Combines the owner's key with the parent's key, so the same parent under two owners gives
	/// two distinct link rows.
	/// </summary>
	internal static object MapCompositeKey(LocationType_DTO input, MappingContext context) => UniqueKey.CompositeOf(UniqueKey.Of((LocationType_DTO)context.Parent!.Input), UniqueKey.Of(input));
}
