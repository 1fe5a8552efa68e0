/*
 * Maps device attribute contracts between the client DTO and the data entity. Both directions
 * delegate to the shared contract mapper and return the output that was passed in.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
 namespace LordaLin.Imms.Data.Mappers;

internal static class DeviceAttributeContractMapper
{
    internal static LordaLin.Imms.Data.Entities.DeviceAttributeContract Map(LordaLin.Imms.Client.DeviceAttributeContract_DTO input, LordaLin.Imms.Data.Entities.DeviceAttributeContract output, IMapper mapper)
    {
        // The type argument binds the shared mapper to the device attribute entity. The reverse
        // overload passes the same entity type even though its output is a DTO.
        EavAttributeContractMapper.Map<LordaLin.Imms.Data.Entities.DeviceAttribute>(input, output, mapper);
        return output;
    }
    internal static LordaLin.Imms.Client.DeviceAttributeContract_DTO Map(LordaLin.Imms.Data.Entities.DeviceAttributeContract input, LordaLin.Imms.Client.DeviceAttributeContract_DTO output, IMapper mapper)
    {
        EavAttributeContractMapper.Map<LordaLin.Imms.Data.Entities.DeviceAttribute>(input, output, mapper);
        return output;
    }
}
