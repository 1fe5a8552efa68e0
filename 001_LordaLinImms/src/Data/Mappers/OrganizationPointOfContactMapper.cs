/*
 * Maps the link between an organization and a point of contact in both directions, copying base
 * fields and then mapping each side of the link through the IMapper.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class OrganizationPointOfContactMapper
{
    internal static OrganizationPointOfContact Map(OrganizationPointOfContact_DTO input, OrganizationPointOfContact output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        // Both ends are mapped by target type only, so the entity's current Organization and
        // PointOfContact are not offered as destinations.
        output.Organization = mapper.Map<Organization>(input.Organization);
        output.PointOfContact = mapper.Map<PointOfContact>(input.PointOfContact);

        return output;
    }

    internal static OrganizationPointOfContact_DTO Map(OrganizationPointOfContact input, OrganizationPointOfContact_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Organization = mapper.Map<Organization_DTO>(input.Organization);
        output.PointOfContact = mapper.Map<PointOfContact_DTO>(input.PointOfContact);

        return output;
    }
}
