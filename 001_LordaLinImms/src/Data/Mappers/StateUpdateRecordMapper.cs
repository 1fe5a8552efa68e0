/*
 * Converts a StateUpdateRecord between its DTO and entity forms. EntityWithIdMapper copies the
 * base members first, then plain values such as EffectiveEnd, ElapsedWorkTime, ExpectedRelease and
 * Undone are copied directly. Reason, State, Transition, Update and the two linked records are
 * converted through mapper. The two directions mirror each other field for field.
 */
namespace LordaLin.Imms.Data.Mappers {
    internal static class StateUpdateRecordMapper {
        internal static Entities.StateUpdateRecord Map(Client.StateUpdateRecord_DTO input, Entities.StateUpdateRecord output, IMapper mapper) {
            EntityWithIdMapper.Map(input, output, mapper);
            output.EffectiveEnd = input.EffectiveEnd;
            output.ElapsedWorkTime = input.ElapsedWorkTime;
            output.ExpectedRelease = input.ExpectedRelease;
            output.Reason = mapper.Map<Entities.StateReason>(input.Reason);
            output.State = mapper.Map<Entities.EntityState>(input.State);
            output.Transition = mapper.Map<Entities.MachineTransition>(input.Transition);
            // TransitionedFrom and UndoneRecord have the same type as the record being mapped.
            // Each is handed back to mapper, so a chain of linked records is converted one link at
            // a time.
            output.TransitionedFrom = mapper.Map<Entities.StateUpdateRecord>(input.TransitionedFrom);
            output.Undone = input.Undone;
            output.UndoneRecord = mapper.Map<Entities.StateUpdateRecord>(input.UndoneRecord);
            output.Update = mapper.Map<Entities.EntityUpdateWithState>(input.Update);
            return output;
        }
        internal static Client.StateUpdateRecord_DTO Map(Entities.StateUpdateRecord input, Client.StateUpdateRecord_DTO output, IMapper mapper) {
            EntityWithIdMapper.Map(input, output, mapper);
            output.EffectiveEnd = input.EffectiveEnd;
            output.ElapsedWorkTime = input.ElapsedWorkTime;
            output.ExpectedRelease = input.ExpectedRelease;
            output.Reason = mapper.Map<Client.StateReason_DTO>(input.Reason);
            output.State = mapper.Map<Client.EntityState_DTO>(input.State);
            output.Transition = mapper.Map<Client.MachineTransition_DTO>(input.Transition);
            output.TransitionedFrom = mapper.Map<Client.StateUpdateRecord_DTO>(input.TransitionedFrom);
            output.Undone = input.Undone;
            output.UndoneRecord = mapper.Map<Client.StateUpdateRecord_DTO>(input.UndoneRecord);
            output.Update = mapper.Map<Client.EntityUpdateWithState_DTO>(input.Update);
            return output;
        }
    }
}
