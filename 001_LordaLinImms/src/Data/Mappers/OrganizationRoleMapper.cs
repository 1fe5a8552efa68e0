/*
 * Maps an organization role in both directions: base fields, the owning organization through the
 * IMapper, and the Role value copied as is.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
namespace LordaLin.Imms.Data.Mappers;

internal static class OrganizationRoleMapper
{
    internal static OrganizationRole Map(OrganizationRole_DTO input, OrganizationRole output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        // Mapped by target type only, so the existing Organization on the entity is not reused as
        // the destination.
        output.Organization = mapper.Map<Organization>(input.Organization);
        output.Role = input.Role;

        return output;
    }

    internal static OrganizationRole_DTO Map(OrganizationRole input, OrganizationRole_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Organization = mapper.Map<Organization_DTO>(input.Organization);
        output.Role = input.Role;

        return output;
    }
}
