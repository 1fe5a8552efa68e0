/*
 * Copies the Company, Division and Number values of an organization structure in both directions
 * after DataComponentMapper handles the shared members. It links to no other objects, so apart
 * from the base call nothing here goes through the IMapper.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
namespace LordaLin.Imms.Data.Mappers;

internal static class OrganizationStructureMapper
{
    internal static OrganizationStructure Map(OrganizationStructure_DTO input, OrganizationStructure output, IMapper mapper)
    {
        DataComponentMapper.Map(input, output, mapper);

        output.Company = input.Company;
        output.Division = input.Division;
        output.Number = input.Number;

        return output;
    }

    internal static OrganizationStructure_DTO Map(OrganizationStructure input, OrganizationStructure_DTO output, IMapper mapper)
    {
        DataComponentMapper.Map(input, output, mapper);

        output.Company = input.Company;
        output.Division = input.Division;
        output.Number = input.Number;

        return output;
    }
}
