/*
 * Maps device-contract links between the client DTO and the entity. Each direction copies the
 * data-entity fields, then converts the contract and device references. It also supplies a
 * composite key built from the two references for a DTO.
 */
namespace LordaLin.Imms.Data.Mappers;

using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Client;

internal static class DeviceContractMapper
{
    internal static DeviceContract Map(DeviceContract_DTO input, DeviceContract output, IMapper mapper)
    {
        DataEntityMapper.Map(input, output, mapper);
        output.Contract = mapper.Map<Contract>(input.Contract);
        output.Device = mapper.Map<Device>(input.Device);
        return output;
    }

    internal static DeviceContract_DTO Map(DeviceContract input, DeviceContract_DTO output, IMapper mapper)
    {
        DataEntityMapper.Map(input, output, mapper);
        output.Contract = mapper.Map<Contract_DTO>(input.Contract);
        output.Device = mapper.Map<Device_DTO>(input.Device);
        return output;
    }

    internal static object? MapCompositeKey(DeviceContract_DTO input, MappingContext context)
    {
        // The key combines the device's key first and the contract's key second, so two links to
        // the same device and contract produce the same composite key.
        return UniqueKey.CompositeOf(UniqueKey.Of(input.Device), UniqueKey.Of(input.Contract));
    }
}
