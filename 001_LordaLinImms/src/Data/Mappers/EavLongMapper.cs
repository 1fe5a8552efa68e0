/*
 * Maps long EAV values after EavValueMapper has set the shared fields. A null DTO Value becomes 0
 * on the entity and returns as 0, so after a round trip an unset value looks the same as a stored
 * zero.
 */
using LordaLin.Imms.Client;

// ReSharper disable once CheckNamespace
namespace LordaLin.Imms.Data.Mappers
{
    internal static class EavLongMapper
    {
        internal static Data.Entities.EavLong Map(EavLong_DTO input, Data.Entities.EavLong output, IMapper mapper)
        {
            EavValueMapper.Map(input, output, mapper);
            output.Value = input.Value ?? default;
            return output;
        }

        internal static EavLong_DTO Map(Data.Entities.EavLong input, EavLong_DTO output, IMapper mapper)
        {
            EavValueMapper.Map(input, output, mapper);
            output.Value = input.Value;
            return output;
        }
    }
}
