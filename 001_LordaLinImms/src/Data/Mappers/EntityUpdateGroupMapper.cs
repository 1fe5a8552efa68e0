/*
 * Maps an update group between stored and DTO forms. Beyond the shared base fields filled by
 * EntityWithIdMapper, Kind is the only field carried in each direction, and the filled output is
 * returned.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

static class EntityUpdateGroupMapper
{
    internal static EntityUpdateGroup Map(EntityUpdateGroup_DTO input, EntityUpdateGroup output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Kind = input.Kind;
        return output;
    }

    internal static EntityUpdateGroup_DTO Map(EntityUpdateGroup input, EntityUpdateGroup_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Kind = input.Kind;
        return output;
    }
}
