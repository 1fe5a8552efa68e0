/*
 * Copies role fields in both directions after the id-level base mapping. Permission links are
 * mapped one by one and held in an observable hash set on the entity side, or an array on the DTO
 * side.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class RoleMapper
{
	internal static Role Map(Role_DTO input, Role output, IMapper mapper)
	{
		EntityWithIdMapper.Map(input, output, mapper);
		output.ContainerRole = input.ContainerRole;
		output.Created = input.Created;
		output.Description = input.Description;
		output.LastModified = input.LastModified;
		output.Name = input.Name;
		// A null permission list stays null; otherwise each link goes through the mapper before
		// being gathered into the set.
		output.Permissions = input.Permissions?.Map<RolePermission>(mapper)?.ToObservableHashSet();
		return output;
	}

	internal static Role_DTO Map(Role input, Role_DTO output, IMapper mapper)
	{
		EntityWithIdMapper.Map(input, output, mapper);
		output.ContainerRole = input.ContainerRole;
		output.Created = input.Created;
		output.Description = input.Description;
		output.LastModified = input.LastModified;
		output.Name = input.Name;
		// A null list stays null; otherwise the mapped links become an array in the order they are
		// enumerated.
		output.Permissions = input.Permissions?.Map<RolePermission_DTO>(mapper)?.ToArray();
		return output;
	}
}
