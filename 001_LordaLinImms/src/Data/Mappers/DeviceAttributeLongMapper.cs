/*
 * Maps device long-integer attributes between the client DTO and the entity. Each direction copies
 * the shared value fields through the long mapper, then attaches a mapped copy of the owning
 * device of the target side's type. It returns the same output it was given.
 */
namespace LordaLin.Imms.Data.Mappers;

using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

internal static class DeviceAttributeLongMapper
{
    internal static LordaLin.Imms.Data.Entities.DeviceAttributeLong Map(
        LordaLin.Imms.Client.DeviceAttributeLong_DTO input,
        LordaLin.Imms.Data.Entities.DeviceAttributeLong output,
        IMapper mapper)
    {
        EavLongMapper.Map(input, output, mapper);
        // The device is converted by the IMapper into an entity device rather than assigned from
        // the DTO directly.
        output.Device = mapper.Map<LordaLin.Imms.Data.Entities.Device>(input.Device);
        return output;
    }

    internal static LordaLin.Imms.Client.DeviceAttributeLong_DTO Map(
        LordaLin.Imms.Data.Entities.DeviceAttributeLong input,
        LordaLin.Imms.Client.DeviceAttributeLong_DTO output,
        IMapper mapper)
    {
        EavLongMapper.Map(input, output, mapper);
        output.Device = mapper.Map<LordaLin.Imms.Client.Device_DTO>(input.Device);
        return output;
    }
}
