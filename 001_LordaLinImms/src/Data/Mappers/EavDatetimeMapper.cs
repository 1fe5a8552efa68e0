/*
 * Maps date-time EAV values after EavValueMapper has set the shared fields. A null DTO Value is
 * stored on the entity as the value type's default. That default then travels back to the DTO as a
 * real value, not as null.
 */
using LordaLin.Imms.Client;

// ReSharper disable once CheckNamespace
namespace LordaLin.Imms.Data.Mappers
{
    internal static class EavDatetimeMapper
    {
        internal static Data.Entities.EavDatetime Map(EavDatetime_DTO input, Data.Entities.EavDatetime output, IMapper mapper)
        {
            EavValueMapper.Map(input, output, mapper);
            output.Value = input.Value ?? default;
            return output;
        }

        internal static EavDatetime_DTO Map(Data.Entities.EavDatetime input, EavDatetime_DTO output, IMapper mapper)
        {
            EavValueMapper.Map(input, output, mapper);
            output.Value = input.Value;
            return output;
        }
    }
}
