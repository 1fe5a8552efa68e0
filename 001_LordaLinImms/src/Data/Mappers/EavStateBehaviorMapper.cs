/*
 * Maps a state behavior between DTO and entity after EntityWithIdMapper has set the identity
 * fields. A state behavior pairs an EAV association with an entity state and a Behavior value.
 */
using LordaLin.Imms.Client;

// ReSharper disable once CheckNamespace
namespace LordaLin.Imms.Data.Mappers
{
    internal static class EavStateBehaviorMapper
    {
        internal static Data.Entities.EavStateBehavior<TEavAssociation, TEntityState> Map<TEavAssociation, TEntityState>(EavStateBehavior_DTO input, Data.Entities.EavStateBehavior<TEavAssociation, TEntityState> output, IMapper mapper)
        where TEavAssociation : Data.Entities.EavAssociation
        where TEntityState : Data.Entities.EntityState
        {
            EntityWithIdMapper.Map(input, output, mapper);
            // Both references are requested as the generic arguments, so the caller picks which
            // association and state subtypes the mapper must produce. The DTO direction asks for
            // the base EavAssociation_DTO and EntityState_DTO instead.
            output.Association      = mapper.Map<TEavAssociation>(input.Association);
            output.Behavior         = input.Behavior;
            // LastModified is copied unchanged, so the entity keeps the DTO's timestamp rather
            // than the time of mapping.
            output.LastModified     = input.LastModified;
            output.State            = mapper.Map<TEntityState>(input.State);
            return output;
        }

        internal static EavStateBehavior_DTO Map<TEavAssociation, TEntityState>(Data.Entities.EavStateBehavior<TEavAssociation, TEntityState> input, EavStateBehavior_DTO output, IMapper mapper)
        where TEavAssociation : Data.Entities.EavAssociation
        where TEntityState : Data.Entities.EntityState
        {
            EntityWithIdMapper.Map(input, output, mapper);
            output.Association      = mapper.Map<EavAssociation_DTO>(input.Association);
            output.Behavior         = input.Behavior;
            output.LastModified     = input.LastModified;
            output.State            = mapper.Map<EntityState_DTO>(input.State);
            return output;
        }
    }
}
