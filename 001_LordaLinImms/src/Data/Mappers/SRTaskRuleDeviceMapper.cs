/*
 * Maps an SR task rule's device entry between its DTO and entity forms. EntityWithIdMapper fills
 * the base fields. The IMapper converts the device and the owning rule, and the template
 * collection is converted item by item.
 */
using System.Linq;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class SRTaskRuleDeviceMapper
{
    internal static SRTaskRuleDevice Map(
        SRTaskRuleDevice_DTO input,
        SRTaskRuleDevice output,
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Device = mapper.Map<Device>(input.Device);
        // A null collection stays null. Otherwise the converted items are gathered into an
        // observable hash set, whereas the DTO direction builds an array.
        output.DeviceTaskSetTemplates = input.DeviceTaskSetTemplates?.Map<SRTaskRuleDeviceTaskSetTemplate>(mapper).ToObservableHashSet();
        output.SrTaskRule = mapper.Map<SRTaskRule>(input.SrTaskRule);

        return output;
    }

    internal static SRTaskRuleDevice_DTO Map(
        SRTaskRuleDevice input,
        SRTaskRuleDevice_DTO output,
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Device = mapper.Map<Device_DTO>(input.Device);
        output.DeviceTaskSetTemplates = input.DeviceTaskSetTemplates?.Map<SRTaskRuleDeviceTaskSetTemplate_DTO>(mapper).ToArray();
        output.SrTaskRule = mapper.Map<SRTaskRule_DTO>(input.SrTaskRule);

        return output;
    }
}
