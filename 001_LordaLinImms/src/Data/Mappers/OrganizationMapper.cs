/*
 * Copies an organization between its client DTO and its data entity in both directions, starting
 * each pass with the shared base mapping and then assigning every organization member. Nested
 * single objects and child collections are handed to the IMapper, so each child type's own mapper
 * runs as part of this call. Toward the entity, collections become EF Core ObservableHashSet
 * instances; toward the DTO they become arrays.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace LordaLin.Imms.Data.Mappers;

internal static class OrganizationMapper
{
    internal static Organization Map(Organization_DTO input, Organization output, IMapper mapper)
    {
        // Runs first, so any member it sets that is also assigned below ends up with the value
        // from below.
        EntityWithIdMapper.Map(input, output, mapper);

        output.Abbreviation = input.Abbreviation;
        // Passes the entity's current Address as the destination, letting the mapper fill that
        // object instead of building one from the DTO alone; the DTO direction does not do this.
        output.Address = mapper.Map(input.Address, output.Address);
        // The null-conditional means a null DTO collection sets the entity collection to null
        // rather than keeping the old one, and a non-null one always replaces it with a newly
        // built set.
        output.AssetModels = input.AssetModels?.Map<AssetModel>(mapper).ToObservableHashSet();
        output.ContractingAgentContracts = input.ContractingAgentContracts?.Map<Contract>(mapper).ToObservableHashSet();
        output.ContractorContracts = input.ContractorContracts?.Map<Contract>(mapper).ToObservableHashSet();
        output.CustomerContracts = input.CustomerContracts?.Map<Contract>(mapper).ToObservableHashSet();
        output.Description = input.Description;
        output.Disabled = input.Disabled;
        output.Employees = input.Employees?.Map<OrganizationUser>(mapper).ToObservableHashSet();
        output.ExternalStatus = input.ExternalStatus;
        output.LastModified = input.LastModified;
        output.Name = input.Name;
        output.OrganizationStructure = mapper.Map(input.OrganizationStructure, output.OrganizationStructure);
        output.PointsOfContact = input.PointsOfContact?.Map<OrganizationPointOfContact>(mapper).ToObservableHashSet();
        output.Roles = input.Roles?.Map<OrganizationRole>(mapper).ToObservableHashSet();
        output.Type = input.Type;
        output.Uuid = input.Uuid;

        return output;
    }

    internal static Organization_DTO Map(Organization input, Organization_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Abbreviation = input.Abbreviation;
        // Builds the DTO address from the entity alone, since there is no existing DTO object to
        // reuse.
        output.Address = mapper.Map<Address_DTO>(input.Address);
        output.AssetModels = input.AssetModels?.Map<AssetModel_DTO>(mapper).ToArray();
        output.ContractingAgentContracts = input.ContractingAgentContracts?.Map<Contract_DTO>(mapper).ToArray();
        output.ContractorContracts = input.ContractorContracts?.Map<Contract_DTO>(mapper).ToArray();
        output.CustomerContracts = input.CustomerContracts?.Map<Contract_DTO>(mapper).ToArray();
        output.Description = input.Description;
        output.Disabled = input.Disabled;
        output.Employees = input.Employees?.Map<OrganizationUser_DTO>(mapper).ToArray();
        output.ExternalStatus = input.ExternalStatus;
        output.LastModified = input.LastModified;
        output.Name = input.Name;
        output.OrganizationStructure = mapper.Map<OrganizationStructure_DTO>(input.OrganizationStructure);
        output.PointsOfContact = input.PointsOfContact?.Map<OrganizationPointOfContact_DTO>(mapper).ToArray();
        output.Roles = input.Roles?.Map<OrganizationRole_DTO>(mapper).ToArray();
        output.Type = input.Type;
        output.Uuid = input.Uuid;

        return output;
    }
}
