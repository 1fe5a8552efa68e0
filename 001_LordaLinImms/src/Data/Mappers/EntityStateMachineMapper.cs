/*
 * Converts state machine definitions between stored and DTO forms. Besides the shared base fields,
 * user references and plain text, each direction passes the default initial state to the mapper as
 * a single object. It maps the transition collection element by element through the mapper. The
 * stored side keeps transitions in an observable hash set, while the DTO side holds an array.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using System.Linq;

namespace LordaLin.Imms.Data.Mappers;

static class EntityStateMachineMapper
{
    internal static EntityStateMachine Map(EntityStateMachine_DTO input, EntityStateMachine output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<User>(input.CreatedBy);
        output.DefaultInitialState = mapper.Map<EntityState>(input.DefaultInitialState);
        output.Description = input.Description;
        output.Name = input.Name;
        // The null-conditional keeps a missing transition list null in the output rather than
        // turning it into an empty set. A list that exists but is empty still yields an empty set.
        output.Transitions = input.Transitions?.Map<MachineTransition>(mapper).ToObservableHashSet();
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<User>(input.UpdatedBy);
        return output;
    }

    internal static EntityStateMachine_DTO Map(EntityStateMachine input, EntityStateMachine_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<User_DTO>(input.CreatedBy);
        output.DefaultInitialState = mapper.Map<EntityState_DTO>(input.DefaultInitialState);
        output.Description = input.Description;
        output.Name = input.Name;
        // Same null rule as above; entity transitions become a DTO array.
        output.Transitions = input.Transitions?.Map<MachineTransition_DTO>(mapper).ToArray();
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<User_DTO>(input.UpdatedBy);
        return output;
    }
}
