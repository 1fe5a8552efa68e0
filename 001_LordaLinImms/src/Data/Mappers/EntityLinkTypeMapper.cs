/*
 * Copies link-type definitions between their stored and DTO forms in both directions. Each Map
 * starts with EntityWithIdMapper for the shared base fields and routes the creator and updater
 * through the mapper as User or User_DTO. Every other field, including the direction flag and both
 * endpoint labels, is copied unchanged before the filled output is returned.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

static class EntityLinkTypeMapper
{
    internal static EntityLinkType Map(EntityLinkType_DTO input, EntityLinkType output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<User>(input.CreatedBy);
        output.Description = input.Description;
        // Directed, FromLabel and ToLabel are copied with no conversion. A field left out of
        // either method would be lost on a round trip.
        output.Directed = input.Directed;
        output.Disabled = input.Disabled;
        output.FromLabel = input.FromLabel;
        output.LastModified = input.LastModified;
        output.Name = input.Name;
        output.ToLabel = input.ToLabel;
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<User>(input.UpdatedBy);
        output.Uuid = input.Uuid;
        return output;
    }

    /// <summary>
    /// Reverse of the method above. Keep its field list identical so a stored link type survives a
    /// round trip.
    /// </summary>
    internal static EntityLinkType_DTO Map(EntityLinkType input, EntityLinkType_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<User_DTO>(input.CreatedBy);
        output.Description = input.Description;
        output.Directed = input.Directed;
        output.Disabled = input.Disabled;
        output.FromLabel = input.FromLabel;
        output.LastModified = input.LastModified;
        output.Name = input.Name;
        output.ToLabel = input.ToLabel;
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<User_DTO>(input.UpdatedBy);
        output.Uuid = input.Uuid;
        return output;
    }
}
