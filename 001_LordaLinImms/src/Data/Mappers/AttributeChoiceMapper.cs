/*
 * Converts attribute choices between entity and DTO. ChoiceMapper fills the shared choice members
 * first. The owning attribute is then mapped through IMapper and Disabled is copied. The FilterBy
 * collection is mapped element by element, into a new ObservableHashSet for the entity or into an
 * array for the DTO, and a null FilterBy stays null in either direction.
 */
using System.Linq;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace LordaLin.Imms.Data.Mappers
{
    internal static class AttributeChoiceMapper
    {
        internal static AttributeChoice Map(AttributeChoice_DTO input, AttributeChoice output, IMapper mapper)
        {
            ChoiceMapper.Map(input, output, mapper);
            output.Attribute = mapper.Map<EavAttribute>(input.Attribute);
            output.Disabled = input.Disabled;
            output.FilterBy = input.FilterBy?.Map<Entities.AttributeChoiceFilter>(mapper).ToObservableHashSet();
            return output;
        }

        internal static AttributeChoice_DTO Map(AttributeChoice input, AttributeChoice_DTO output, IMapper mapper)
        {
            ChoiceMapper.Map(input, output, mapper);
            output.Attribute = mapper.Map<EavAttribute_DTO>(input.Attribute);
            output.Disabled = input.Disabled;
            output.FilterBy = input.FilterBy?.Map<AttributeChoiceFilter_DTO>(mapper).ToArray();
            return output;
        }
    }
}
