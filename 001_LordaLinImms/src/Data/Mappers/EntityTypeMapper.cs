/*
 * Copies entity type definitions between stored and DTO forms. Both Map methods follow the same
 * sequence: EntityWithIdMapper fills the shared base fields, and the creator and updater go
 * through the mapper. The description, disabled flag, timestamps, name and Uuid are copied
 * unchanged into the supplied output, which is then returned.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

static class EntityTypeMapper
{
    internal static EntityType Map(EntityType_DTO input, EntityType output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<User>(input.CreatedBy);
        output.Description = input.Description;
        output.Disabled = input.Disabled;
        output.LastModified = input.LastModified;
        output.Name = input.Name;
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<User>(input.UpdatedBy);
        output.Uuid = input.Uuid;
        return output;
    }

    /// <summary>
    /// Same field list in reverse, with user references converted to User_DTO.
    /// </summary>
    internal static EntityType_DTO Map(EntityType input, EntityType_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<User_DTO>(input.CreatedBy);
        output.Description = input.Description;
        output.Disabled = input.Disabled;
        output.LastModified = input.LastModified;
        output.Name = input.Name;
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<User_DTO>(input.UpdatedBy);
        output.Uuid = input.Uuid;
        return output;
    }
}
