/*
 * Maps the per-device-type settings of a device task template in both directions. After
 * EntityWithIdMapper copies identity members, the template, device type and work form are
 * converted through the IMapper, while Formula, FormulaHours and UnitOfMeasure are assigned
 * directly with no conversion.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class DeviceTaskTemplateDeviceTypeMapper
{
    internal static DeviceTaskTemplateDeviceType Map(DeviceTaskTemplateDeviceType_DTO input, DeviceTaskTemplateDeviceType output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.DeviceTaskTemplate = mapper.Map<DeviceTaskTemplate>(input.DeviceTaskTemplate);
        output.DeviceType = mapper.Map<DeviceType>(input.DeviceType);
        output.Form = mapper.Map<WorkForm>(input.Form);
        // These three values pass through unchanged, so the DTO and entity must keep matching
        // property types for them.
        output.Formula = input.Formula;
        output.FormulaHours = input.FormulaHours;
        output.UnitOfMeasure = input.UnitOfMeasure;
        return output;
    }

    internal static DeviceTaskTemplateDeviceType_DTO Map(DeviceTaskTemplateDeviceType input, DeviceTaskTemplateDeviceType_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.DeviceTaskTemplate = mapper.Map<DeviceTaskTemplate_DTO>(input.DeviceTaskTemplate);
        output.DeviceType = mapper.Map<DeviceType_DTO>(input.DeviceType);
        output.Form = mapper.Map<WorkForm_DTO>(input.Form);
        output.Formula = input.Formula;
        output.FormulaHours = input.FormulaHours;
        output.UnitOfMeasure = input.UnitOfMeasure;
        return output;
    }
}
