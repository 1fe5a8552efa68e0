/*
 * Maps device attribute choice sets between the client DTO and the data entity in both directions.
 * Each overload fills the supplied output through the shared choice-set mapper, adds no
 * device-specific fields, and returns that same output instance.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
namespace LordaLin.Imms.Data.Mappers;
internal static class DeviceAttributeChoiceSetMapper
{
    internal static LordaLin.Imms.Data.Entities.DeviceAttributeChoiceSet Map(LordaLin.Imms.Client.DeviceAttributeChoiceSet_DTO input, LordaLin.Imms.Data.Entities.DeviceAttributeChoiceSet output, IMapper mapper)
    {
        ChoiceSetMapper.Map(input, output, mapper);
        return output;
    }
    internal static LordaLin.Imms.Client.DeviceAttributeChoiceSet_DTO Map(LordaLin.Imms.Data.Entities.DeviceAttributeChoiceSet input, LordaLin.Imms.Client.DeviceAttributeChoiceSet_DTO output, IMapper mapper)
    {
        ChoiceSetMapper.Map(input, output, mapper);
        return output;
    }
}
