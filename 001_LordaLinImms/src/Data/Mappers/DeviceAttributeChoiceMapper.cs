/*
 * Converts a device attribute choice between DTO and entity. EavChoiceValueMapper handles the
 * choice value itself, and this mapper adds only the Device reference, mapped through IMapper.
 */
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore.ChangeTracking;
namespace LordaLin.Imms.Data.Mappers;

internal static class DeviceAttributeChoiceMapper
{
    internal static LordaLin.Imms.Data.Entities.DeviceAttributeChoice Map(LordaLin.Imms.Client.DeviceAttributeChoice_DTO input, LordaLin.Imms.Data.Entities.DeviceAttributeChoice output, LordaLin.Imms.Data.IMapper mapper)
    {
        // The base step gets the objects cast to EavChoiceValue_DTO and EavChoiceValue, so it
        // works on the choice fields without seeing the device.
        LordaLin.Imms.Data.Mappers.EavChoiceValueMapper.Map((LordaLin.Imms.Client.EavChoiceValue_DTO)input, (LordaLin.Imms.Data.Entities.EavChoiceValue)output, mapper);
        output.Device = mapper.Map<LordaLin.Imms.Data.Entities.Device>(input.Device);
        return output;
    }

    internal static LordaLin.Imms.Client.DeviceAttributeChoice_DTO Map(LordaLin.Imms.Data.Entities.DeviceAttributeChoice input, LordaLin.Imms.Client.DeviceAttributeChoice_DTO output, LordaLin.Imms.Data.IMapper mapper)
    {
        LordaLin.Imms.Data.Mappers.EavChoiceValueMapper.Map((LordaLin.Imms.Data.Entities.EavChoiceValue)input, (LordaLin.Imms.Client.EavChoiceValue_DTO)output, mapper);
        output.Device = mapper.Map<LordaLin.Imms.Client.Device_DTO>(input.Device);
        return output;
    }
}
