/*
 * Maps string EAV values after EavValueMapper has set the shared fields. Value is copied as is in
 * both directions, so unlike the numeric mappers, a null string stays null.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Mappers
{
    internal static class EavStringMapper
    {
        internal static Data.Entities.EavString Map(EavString_DTO input, Data.Entities.EavString output, IMapper mapper)
        {
            EavValueMapper.Map(input, output, mapper);
            output.Value = input.Value;
            return output;
        }

        internal static EavString_DTO Map(Data.Entities.EavString input, EavString_DTO output, IMapper mapper)
        {
            EavValueMapper.Map(input, output, mapper);
            output.Value = input.Value;
            return output;
        }
    }
}
