/*
 * Maps device attribute location-type conditions between the client DTO and the entity. The shared
 * condition mapper copies the common condition fields. The location type is then converted through
 * the IMapper to the target side's type, and the supplied output is returned.
 */
namespace LordaLin.Imms.Data.Mappers;

using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

internal static class DeviceAttributeLocationTypeMapper
{
    internal static LordaLin.Imms.Data.Entities.DeviceAttributeLocationType Map(
        LordaLin.Imms.Client.DeviceAttributeLocationType_DTO input,
        LordaLin.Imms.Data.Entities.DeviceAttributeLocationType output,
        IMapper mapper)
    {
        EavAttributeConditionMapper.Map(input, output, mapper);
        // This runs after the condition fields are copied. It overwrites LocationType with the
        // mapped entity, so the result does not depend on whether the shared step set it.
        output.LocationType = mapper.Map<LordaLin.Imms.Data.Entities.LocationType>(input.LocationType);
        return output;
    }

    internal static LordaLin.Imms.Client.DeviceAttributeLocationType_DTO Map(
        LordaLin.Imms.Data.Entities.DeviceAttributeLocationType input,
        LordaLin.Imms.Client.DeviceAttributeLocationType_DTO output,
        IMapper mapper)
    {
        EavAttributeConditionMapper.Map(input, output, mapper);
        output.LocationType = mapper.Map<LordaLin.Imms.Client.LocationType_DTO>(input.LocationType);
        return output;
    }
}
