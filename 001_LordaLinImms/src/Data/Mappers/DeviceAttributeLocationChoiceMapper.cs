/*
 * Maps device attribute location choices between the client DTO and the entity. Both overloads
 * reuse the generic condition-choice mapper that DeviceAttributeConditionChoiceMapper also calls.
 * Location choices and condition choices are therefore copied by the same rules and differ only in
 * their concrete types.
 */
namespace LordaLin.Imms.Data.Mappers;

using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

internal static class DeviceAttributeLocationChoiceMapper
{
    internal static LordaLin.Imms.Data.Entities.DeviceAttributeLocationChoice Map(
        LordaLin.Imms.Client.DeviceAttributeLocationChoice_DTO input,
        LordaLin.Imms.Data.Entities.DeviceAttributeLocationChoice output,
        IMapper mapper)
    {
        EavAttributeConditionChoiceMapper.Map(input, output, mapper);
        return output;
    }

    internal static LordaLin.Imms.Client.DeviceAttributeLocationChoice_DTO Map(
        LordaLin.Imms.Data.Entities.DeviceAttributeLocationChoice input,
        LordaLin.Imms.Client.DeviceAttributeLocationChoice_DTO output,
        IMapper mapper)
    {
        EavAttributeConditionChoiceMapper.Map(input, output, mapper);
        return output;
    }
}
