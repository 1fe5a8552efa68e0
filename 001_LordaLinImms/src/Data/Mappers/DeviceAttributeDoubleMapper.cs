/*
 * Maps device double-valued attributes between the client DTO and the entity. Each direction fills
 * the shared numeric value fields through the double mapper. It then sets the owning device by
 * mapping the input's device to the other side's type, and returns the supplied output object.
 */
namespace LordaLin.Imms.Data.Mappers;

using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

internal static class DeviceAttributeDoubleMapper
{
    internal static LordaLin.Imms.Data.Entities.DeviceAttributeDouble Map(
        LordaLin.Imms.Client.DeviceAttributeDouble_DTO input,
        LordaLin.Imms.Data.Entities.DeviceAttributeDouble output,
        IMapper mapper)
    {
        EavDoubleMapper.Map(input, output, mapper);
        // This assignment comes after the shared step, so whatever device that step may have set
        // is replaced by this mapped reference.
        output.Device = mapper.Map<LordaLin.Imms.Data.Entities.Device>(input.Device);
        return output;
    }

    internal static LordaLin.Imms.Client.DeviceAttributeDouble_DTO Map(
        LordaLin.Imms.Data.Entities.DeviceAttributeDouble input,
        LordaLin.Imms.Client.DeviceAttributeDouble_DTO output,
        IMapper mapper)
    {
        EavDoubleMapper.Map(input, output, mapper);
        output.Device = mapper.Map<LordaLin.Imms.Client.Device_DTO>(input.Device);
        return output;
    }
}
