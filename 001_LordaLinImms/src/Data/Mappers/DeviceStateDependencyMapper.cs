/*
 * Maps device-state dependencies between DTO and entity. EntityWithIdMapper copies the identity
 * fields first. The parent and child life cycles and the two states are each converted through
 * IMapper into the target side's type, and Type is copied unchanged.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class DeviceStateDependencyMapper
{
    internal static Entities.DeviceStateDependency Map(Client.DeviceStateDependency_DTO input, Entities.DeviceStateDependency output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        // Each reference comes from mapper.Map of the source value, and the result replaces what
        // output held. Nested states and state machines are therefore converted by their own
        // mappings, not field by field here.
        output.ChildLifeCycle = mapper.Map<Entities.DeviceStateMachine>(input.ChildLifeCycle);
        output.ChildState = mapper.Map<Entities.DeviceState>(input.ChildState);
        output.ParentLifeCycle = mapper.Map<Entities.DeviceStateMachine>(input.ParentLifeCycle);
        output.State = mapper.Map<Entities.DeviceState>(input.State);
        output.Type = input.Type;
        return output;
    }

    internal static Client.DeviceStateDependency_DTO Map(Entities.DeviceStateDependency input, Client.DeviceStateDependency_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        // This mirrors the four conversions above in the entity-to-DTO direction.
        output.ChildLifeCycle = mapper.Map<Client.DeviceStateMachine_DTO>(input.ChildLifeCycle);
        output.ChildState = mapper.Map<Client.DeviceState_DTO>(input.ChildState);
        output.ParentLifeCycle = mapper.Map<Client.DeviceStateMachine_DTO>(input.ParentLifeCycle);
        output.State = mapper.Map<Client.DeviceState_DTO>(input.State);
        output.Type = input.Type;
        return output;
    }
}
