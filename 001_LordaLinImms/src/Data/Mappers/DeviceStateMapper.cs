/*
 * Maps device states both ways by deferring to EntityStateMapper, and builds composite keys for
 * child records nested under a device state.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class DeviceStateMapper
{
    internal static DeviceState Map(DeviceState_DTO input, DeviceState output, IMapper mapper)
    {
        EntityStateMapper.Map(input, output, mapper);
        return output;
    }

    internal static DeviceState_DTO Map(DeviceState input, DeviceState_DTO output, IMapper mapper)
    {
        EntityStateMapper.Map(input, output, mapper);
        return output;
    }

    /// <summary>
    /// Needs context.Parent set with a DeviceState output; otherwise the null-forgiving access or
    /// the cast throws.
    /// </summary>
    internal static object MapCompositeKey(AssetState_DTO input, MappingContext context) =>
        UniqueKey.CompositeOf(
            UniqueKey.Of((DeviceState)context.Parent!.Output),
            UniqueKey.Of(input));
}
