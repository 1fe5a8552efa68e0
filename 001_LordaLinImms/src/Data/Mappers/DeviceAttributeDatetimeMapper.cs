/*
 * Maps device date-time attribute values between the client DTO and the entity. Each direction
 * first copies the common value fields through the shared date-time mapper. It then sets the
 * owning device from a mapped copy of the input's device and returns the caller's output.
 */
namespace LordaLin.Imms.Data.Mappers;

using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

internal static class DeviceAttributeDatetimeMapper
{
    internal static LordaLin.Imms.Data.Entities.DeviceAttributeDatetime Map(
        LordaLin.Imms.Client.DeviceAttributeDatetime_DTO input,
        LordaLin.Imms.Data.Entities.DeviceAttributeDatetime output,
        IMapper mapper)
    {
        EavDatetimeMapper.Map(input, output, mapper);
        // The device goes through the IMapper rather than being assigned directly, because the DTO
        // and entity device types differ.
        output.Device = mapper.Map<LordaLin.Imms.Data.Entities.Device>(input.Device);
        return output;
    }

    internal static LordaLin.Imms.Client.DeviceAttributeDatetime_DTO Map(
        LordaLin.Imms.Data.Entities.DeviceAttributeDatetime input,
        LordaLin.Imms.Client.DeviceAttributeDatetime_DTO output,
        IMapper mapper)
    {
        EavDatetimeMapper.Map(input, output, mapper);
        output.Device = mapper.Map<LordaLin.Imms.Client.Device_DTO>(input.Device);
        return output;
    }
}
