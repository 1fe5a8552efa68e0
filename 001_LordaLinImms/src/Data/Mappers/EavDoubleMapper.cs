/*
 * Maps double EAV values after EavValueMapper has set the shared fields. A null DTO Value becomes
 * 0 on the entity and returns to the DTO as 0, so after a round trip an unset value looks the same
 * as a stored zero.
 */
using LordaLin.Imms.Client;

// ReSharper disable once CheckNamespace
namespace LordaLin.Imms.Data.Mappers
{
    internal static class EavDoubleMapper
    {
        internal static Data.Entities.EavDouble Map(EavDouble_DTO input, Data.Entities.EavDouble output, IMapper mapper)
        {
            EavValueMapper.Map(input, output, mapper);
            output.Value = input.Value ?? default;
            return output;
        }

        internal static EavDouble_DTO Map(Data.Entities.EavDouble input, EavDouble_DTO output, IMapper mapper)
        {
            EavValueMapper.Map(input, output, mapper);
            output.Value = input.Value;
            return output;
        }
    }
}
