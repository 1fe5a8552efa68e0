/*
 * Copies the fields every EAV value shares, for any value type T: the identity fields through
 * EntityWithIdMapper, plus Attribute and Uuid. Value itself is left to the typed mappers such as
 * EavLongMapper and EavFileMapper, which call this first.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Mappers
{
    internal static class EavValueMapper
    {
        internal static Data.Entities.EavValue<T> Map<T>(EavValue_DTO input, Data.Entities.EavValue<T> output, IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            output.Attribute        = mapper.Map<Data.Entities.EavAttribute>(input.Attribute);
            output.Uuid             = input.Uuid;
            return output;
        }

        internal static EavValue_DTO Map<T>(Data.Entities.EavValue<T> input, EavValue_DTO output, IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            output.Attribute = mapper.Map<EavAttribute_DTO>(input.Attribute);
            output.Uuid = input.Uuid;
            return output;
        }
    }
}
