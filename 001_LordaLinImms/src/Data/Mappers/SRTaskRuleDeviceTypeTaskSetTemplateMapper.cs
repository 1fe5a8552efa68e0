/*
 * Maps the link between an SR task rule's device-type entry and a device task-set template, both
 * ways between DTO and entity. After EntityWithIdMapper fills the base fields, the IMapper
 * converts the parent SrTaskRuleDeviceType and the TaskSetTemplate to the target side's types. The
 * supplied output is returned filled.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class SRTaskRuleDeviceTypeTaskSetTemplateMapper
{
    internal static SRTaskRuleDeviceTypeTaskSetTemplate Map(
        SRTaskRuleDeviceTypeTaskSetTemplate_DTO input,
        SRTaskRuleDeviceTypeTaskSetTemplate output,
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        output.SrTaskRuleDeviceType = mapper.Map<SRTaskRuleDeviceType>(input.SrTaskRuleDeviceType);
        output.TaskSetTemplate = mapper.Map<DeviceTaskSetTemplate>(input.TaskSetTemplate);

        return output;
    }

    internal static SRTaskRuleDeviceTypeTaskSetTemplate_DTO Map(
        SRTaskRuleDeviceTypeTaskSetTemplate input,
        SRTaskRuleDeviceTypeTaskSetTemplate_DTO output,
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        output.SrTaskRuleDeviceType = mapper.Map<SRTaskRuleDeviceType_DTO>(input.SrTaskRuleDeviceType);
        output.TaskSetTemplate = mapper.Map<DeviceTaskSetTemplate_DTO>(input.TaskSetTemplate);

        return output;
    }
}
