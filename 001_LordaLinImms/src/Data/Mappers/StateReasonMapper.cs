/*
 * Copies StateReason data both ways between StateReason_DTO and the entity, after
 * EntityWithIdMapper fills the shared base members. The nested State goes through mapper as
 * EntityState or EntityState_DTO.
 */
namespace LordaLin.Imms.Data.Mappers {
    internal static class StateReasonMapper {
        internal static Entities.StateReason Map(Client.StateReason_DTO input, Entities.StateReason output, IMapper mapper) {
            EntityWithIdMapper.Map(input, output, mapper);
            output.Disabled = input.Disabled;
            output.Name = input.Name;
            output.State = mapper.Map<Entities.EntityState>(input.State);
            return output;
        }
        internal static Client.StateReason_DTO Map(Entities.StateReason input, Client.StateReason_DTO output, IMapper mapper) {
            EntityWithIdMapper.Map(input, output, mapper);
            output.Disabled = input.Disabled;
            output.Name = input.Name;
            output.State = mapper.Map<Client.EntityState_DTO>(input.State);
            return output;
        }
    }
}
