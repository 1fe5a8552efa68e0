/*
 * Maps device bulk state-transition jobs between the client DTO and the entity. Each direction
 * first copies the common job-state fields through the job-state mapper. It then copies the job
 * settings directly, maps the target state through the IMapper, and returns the supplied output.
 */
namespace LordaLin.Imms.Data.Mappers;

using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Client;

internal static class DeviceBulkTransitionJobMapper
{
    internal static DeviceBulkTransitionJob Map(DeviceBulkTransitionJob_DTO input, DeviceBulkTransitionJob output, IMapper mapper)
    {
        JobStateMapper.Map(input, output, mapper);
        output.Comment = input.Comment;
        // The device id collection is assigned as it stands rather than going through the mapper,
        // unlike TargetState below.
        output.DeviceIds = input.DeviceIds;
        output.EffectiveTime = input.EffectiveTime;
        output.EnforceDependencyTransition = input.EnforceDependencyTransition;
        // TargetState is the only field in this job that needs a type conversion, because state
        // objects differ between entity and DTO.
        output.TargetState = mapper.Map<DeviceState>(input.TargetState);
        output.Undo = input.Undo;
        return output;
    }

    internal static DeviceBulkTransitionJob_DTO Map(DeviceBulkTransitionJob input, DeviceBulkTransitionJob_DTO output, IMapper mapper)
    {
        JobStateMapper.Map(input, output, mapper);
        output.Comment = input.Comment;
        output.DeviceIds = input.DeviceIds;
        output.EffectiveTime = input.EffectiveTime;
        output.EnforceDependencyTransition = input.EnforceDependencyTransition;
        output.TargetState = mapper.Map<DeviceState_DTO>(input.TargetState);
        output.Undo = input.Undo;
        return output;
    }
}
