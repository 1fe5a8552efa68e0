/*
 * Maps attribute choice filters in both directions. After EntityWithIdMapper fills its members,
 * the two choice references, FilterBy and Filtered, are each converted through the shared IMapper
 * to the matching AttributeChoice type. Because they are mapped independently, a choice that
 * appears in both slots is passed to the mapper twice.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers
{
    internal static class AttributeChoiceFilterMapper
    {
        internal static LordaLin.Imms.Data.Entities.AttributeChoiceFilter Map(AttributeChoiceFilter_DTO input, LordaLin.Imms.Data.Entities.AttributeChoiceFilter output, IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            output.FilterBy = mapper.Map<AttributeChoice>(input.FilterBy);
            output.Filtered = mapper.Map<AttributeChoice>(input.Filtered);
            return output;
        }

        internal static AttributeChoiceFilter_DTO Map(LordaLin.Imms.Data.Entities.AttributeChoiceFilter input, AttributeChoiceFilter_DTO output, IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            output.FilterBy = mapper.Map<AttributeChoice_DTO>(input.FilterBy);
            output.Filtered = mapper.Map<AttributeChoice_DTO>(input.Filtered);
            return output;
        }
    }
}
