/*
 * Maps an SR task rule's device-type entry between its DTO and entity forms. Base fields come from
 * EntityWithIdMapper. The device type and the owning rule go through the IMapper, and the task-set
 * templates are converted as a collection.
 */
using System.Linq;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class SRTaskRuleDeviceTypeMapper
{
    internal static SRTaskRuleDeviceType Map(
        SRTaskRuleDeviceType_DTO input,
        SRTaskRuleDeviceType output,
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        // A null template collection stays null. A non-null one becomes an observable hash set
        // here and an array in the DTO direction.
        output.DeviceTaskSetTemplates = input.DeviceTaskSetTemplates?.Map<SRTaskRuleDeviceTypeTaskSetTemplate>(mapper).ToObservableHashSet();
        output.DeviceType = mapper.Map<DeviceType>(input.DeviceType);
        output.SrTaskRule = mapper.Map<SRTaskRule>(input.SrTaskRule);

        return output;
    }

    internal static SRTaskRuleDeviceType_DTO Map(
        SRTaskRuleDeviceType input,
        SRTaskRuleDeviceType_DTO output,
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        output.DeviceTaskSetTemplates = input.DeviceTaskSetTemplates?.Map<SRTaskRuleDeviceTypeTaskSetTemplate_DTO>(mapper).ToArray();
        output.DeviceType = mapper.Map<DeviceType_DTO>(input.DeviceType);
        output.SrTaskRule = mapper.Map<SRTaskRule_DTO>(input.SrTaskRule);

        return output;
    }
}
