/*
 * Extends entity update mapping with one extra field. Each Map first runs EntityUpdateMapper on
 * the same input and output, which accepts the with-state types as update types. It then converts
 * StateUpdate through the mapper. File back-references set by the base step point at the
 * with-state object passed in.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

static class EntityUpdateWithStateMapper
{
    internal static EntityUpdateWithState Map(EntityUpdateWithState_DTO input, EntityUpdateWithState output, IMapper mapper)
    {
        EntityUpdateMapper.Map(input, output, mapper);
        output.StateUpdate = mapper.Map<StateUpdateRecord>(input.StateUpdate);
        return output;
    }

    internal static EntityUpdateWithState_DTO Map(EntityUpdateWithState input, EntityUpdateWithState_DTO output, IMapper mapper)
    {
        EntityUpdateMapper.Map(input, output, mapper);
        output.StateUpdate = mapper.Map<StateUpdateRecord_DTO>(input.StateUpdate);
        return output;
    }
}
