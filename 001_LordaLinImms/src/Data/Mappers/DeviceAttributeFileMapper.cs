/*
 * Maps device file attributes between the client DTO and the entity. The shared file mapper copies
 * the common file-attribute fields. The device reference is then converted through the IMapper
 * into the target side's device type, and the caller's output instance is returned.
 */
namespace LordaLin.Imms.Data.Mappers;

using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

internal static class DeviceAttributeFileMapper
{
    internal static LordaLin.Imms.Data.Entities.DeviceAttributeFile Map(
        LordaLin.Imms.Client.DeviceAttributeFile_DTO input,
        LordaLin.Imms.Data.Entities.DeviceAttributeFile output,
        IMapper mapper)
    {
        EavFileMapper.Map(input, output, mapper);
        // Converts the DTO device into an entity device; the input's device object itself is not
        // assigned to the entity.
        output.Device = mapper.Map<LordaLin.Imms.Data.Entities.Device>(input.Device);
        return output;
    }

    internal static LordaLin.Imms.Client.DeviceAttributeFile_DTO Map(
        LordaLin.Imms.Data.Entities.DeviceAttributeFile input,
        LordaLin.Imms.Client.DeviceAttributeFile_DTO output,
        IMapper mapper)
    {
        EavFileMapper.Map(input, output, mapper);
        output.Device = mapper.Map<LordaLin.Imms.Client.Device_DTO>(input.Device);
        return output;
    }
}
