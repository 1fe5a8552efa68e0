/*
 * Maps device attribute groups between the client DTO and the data entity. Both overloads hand the
 * whole copy to the general attribute-group mapper, add no device-specific fields, and return the
 * output instance supplied by the caller.
 */
namespace LordaLin.Imms.Data.Mappers;

using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

internal static class DeviceAttributeGroupMapper
{
    internal static LordaLin.Imms.Data.Entities.DeviceAttributeGroup Map(
        LordaLin.Imms.Client.DeviceAttributeGroup_DTO input,
        LordaLin.Imms.Data.Entities.DeviceAttributeGroup output,
        IMapper mapper)
    {
        AttributeGroupMapper.Map(input, output, mapper);
        return output;
    }

    internal static LordaLin.Imms.Client.DeviceAttributeGroup_DTO Map(
        LordaLin.Imms.Data.Entities.DeviceAttributeGroup input,
        LordaLin.Imms.Client.DeviceAttributeGroup_DTO output,
        IMapper mapper)
    {
        AttributeGroupMapper.Map(input, output, mapper);
        return output;
    }
}
