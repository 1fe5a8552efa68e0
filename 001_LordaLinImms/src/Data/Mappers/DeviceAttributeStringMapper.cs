namespace LordaLin.Imms.Data.Mappers;

using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

internal static class DeviceAttributeStringMapper
{
    internal static LordaLin.Imms.Data.Entities.DeviceAttributeString Map(
        LordaLin.Imms.Client.DeviceAttributeString_DTO input,
        LordaLin.Imms.Data.Entities.DeviceAttributeString output,
        IMapper mapper)
    {
        EavStringMapper.Map(input, output, mapper);
        output.Device = mapper.Map<LordaLin.Imms.Data.Entities.Device>(input.Device);
        return output;
    }

    internal static LordaLin.Imms.Client.DeviceAttributeString_DTO Map(
        LordaLin.Imms.Data.Entities.DeviceAttributeString input,
        LordaLin.Imms.Client.DeviceAttributeString_DTO output,
        IMapper mapper)
    {
        EavStringMapper.Map(input, output, mapper);
        output.Device = mapper.Map<LordaLin.Imms.Client.Device_DTO>(input.Device);
        return output;
    }
}
