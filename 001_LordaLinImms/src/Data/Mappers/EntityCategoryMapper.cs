/*
 * Copies an entity category between its stored form and its DTO in both directions. Each Map has
 * EntityWithIdMapper fill the shared base fields first. It then converts the creator and updater
 * through the mapper and copies the timestamps, name and description unchanged. It returns the
 * same output object it was given.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

static class EntityCategoryMapper
{
    internal static EntityCategory Map(EntityCategory_DTO input, EntityCategory output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<User>(input.CreatedBy);
        output.Description = input.Description;
        output.Name = input.Name;
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<User>(input.UpdatedBy);
        return output;
    }

    /// <summary>
    /// Mirror of the method above, with user references converted to User_DTO instead of User.
    /// </summary>
    internal static EntityCategory_DTO Map(EntityCategory input, EntityCategory_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<User_DTO>(input.CreatedBy);
        output.Description = input.Description;
        output.Name = input.Name;
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<User_DTO>(input.UpdatedBy);
        return output;
    }
}
