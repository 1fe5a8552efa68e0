/*
 * Maps the link between an SR task rule's device entry and a device task-set template, in both
 * directions between DTO and entity. EntityWithIdMapper fills the base fields first. The parent
 * SrTaskRuleDevice and the TaskSetTemplate are then each converted by the IMapper into the target
 * side's type, and the passed-in output is returned.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class SRTaskRuleDeviceTaskSetTemplateMapper
{
    internal static SRTaskRuleDeviceTaskSetTemplate Map(
        SRTaskRuleDeviceTaskSetTemplate_DTO input,
        SRTaskRuleDeviceTaskSetTemplate output,
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        output.SrTaskRuleDevice = mapper.Map<SRTaskRuleDevice>(input.SrTaskRuleDevice);
        output.TaskSetTemplate = mapper.Map<DeviceTaskSetTemplate>(input.TaskSetTemplate);

        return output;
    }

    internal static SRTaskRuleDeviceTaskSetTemplate_DTO Map(
        SRTaskRuleDeviceTaskSetTemplate input,
        SRTaskRuleDeviceTaskSetTemplate_DTO output,
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        output.SrTaskRuleDevice = mapper.Map<SRTaskRuleDevice_DTO>(input.SrTaskRuleDevice);
        output.TaskSetTemplate = mapper.Map<DeviceTaskSetTemplate_DTO>(input.TaskSetTemplate);

        return output;
    }
}
