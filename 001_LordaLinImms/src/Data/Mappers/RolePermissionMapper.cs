/*
 * Maps the link between a role and a permission in both directions. The id-level base mapping runs
 * first, then each end of the link is mapped separately through the shared mapper into the type
 * that matches the output.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class RolePermissionMapper
{
	internal static RolePermission Map(RolePermission_DTO input, RolePermission output, IMapper mapper)
	{
		EntityWithIdMapper.Map(input, output, mapper);
		output.Permission = mapper.Map<Permission>(input.Permission);
		output.Role = mapper.Map<Role>(input.Role);
		return output;
	}

	internal static RolePermission_DTO Map(RolePermission input, RolePermission_DTO output, IMapper mapper)
	{
		EntityWithIdMapper.Map(input, output, mapper);
		output.Permission = mapper.Map<Permission_DTO>(input.Permission);
		output.Role = mapper.Map<Role_DTO>(input.Role);
		return output;
	}
}
