/*
 * Converts device attribute condition choices between the client DTO and the data entity. Both
 * directions pass all of the copying to the generic condition-choice mapper and then return the
 * caller's output object, so this type only fixes the concrete device types.
 */
namespace LordaLin.Imms.Data.Mappers;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
internal static class DeviceAttributeConditionChoiceMapper
{
    internal static LordaLin.Imms.Data.Entities.DeviceAttributeConditionChoice Map(LordaLin.Imms.Client.DeviceAttributeConditionChoice_DTO input, LordaLin.Imms.Data.Entities.DeviceAttributeConditionChoice output, IMapper mapper)
    {
        EavAttributeConditionChoiceMapper.Map(input, output, mapper);
        return output;
    }
    internal static LordaLin.Imms.Client.DeviceAttributeConditionChoice_DTO Map(LordaLin.Imms.Data.Entities.DeviceAttributeConditionChoice input, LordaLin.Imms.Client.DeviceAttributeConditionChoice_DTO output, IMapper mapper)
    {
        EavAttributeConditionChoiceMapper.Map(input, output, mapper);
        return output;
    }
}
