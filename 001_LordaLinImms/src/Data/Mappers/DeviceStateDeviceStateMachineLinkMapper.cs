/*
 * Maps links between a device state and a device state machine. EntityWithIdMapper copies the
 * identity first. The life cycle and the state are converted through IMapper, and the
 * IncludeWorkProgressReport flag is copied as is.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class DeviceStateDeviceStateMachineLinkMapper
{
    internal static Entities.DeviceStateDeviceStateMachineLink Map(Client.DeviceStateDeviceStateMachineLink_DTO input, Entities.DeviceStateDeviceStateMachineLink output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.IncludeWorkProgressReport = input.IncludeWorkProgressReport;
        // The results of mapper.Map replace whatever LifeCycle and State output already held.
        output.LifeCycle = mapper.Map<Entities.DeviceStateMachine>(input.LifeCycle);
        output.State = mapper.Map<Entities.DeviceState>(input.State);

        return output;
    }

    internal static Client.DeviceStateDeviceStateMachineLink_DTO Map(Entities.DeviceStateDeviceStateMachineLink input, Client.DeviceStateDeviceStateMachineLink_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.IncludeWorkProgressReport = input.IncludeWorkProgressReport;
        output.LifeCycle = mapper.Map<Client.DeviceStateMachine_DTO>(input.LifeCycle);
        output.State = mapper.Map<Client.DeviceState_DTO>(input.State);

        return output;
    }
}
