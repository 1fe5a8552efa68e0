/*
 * Maps the organization-user link in both directions, using DataEntityMapper for the shared
 * members, and builds the link's composite key from its two ends.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class OrganizationUserMapper
{
    internal static OrganizationUser Map(OrganizationUser_DTO input, OrganizationUser output, IMapper mapper)
    {
        DataEntityMapper.Map(input, output, mapper);

        output.Organization = mapper.Map<Organization>(input.Organization);
        output.User = mapper.Map<User>(input.User);

        return output;
    }

    internal static OrganizationUser_DTO Map(OrganizationUser input, OrganizationUser_DTO output, IMapper mapper)
    {
        DataEntityMapper.Map(input, output, mapper);

        output.Organization = mapper.Map<Organization_DTO>(input.Organization);
        output.User = mapper.Map<User_DTO>(input.User);

        return output;
    }

    internal static object MapCompositeKey(OrganizationUser_DTO input, MappingContext context)
    {
        // The key depends only on the Organization and User references, so two DTOs naming the
        // same pair yield equal keys; the context argument is not read.
        return UniqueKey.CompositeOf(UniqueKey.Of(input.Organization), UniqueKey.Of(input.User));
    }
}
