/*
 * Maps the link between an EAV attribute and a contract in both directions, after
 * EntityWithIdMapper has set the identity fields; the Contract reference is converted through the
 * IMapper.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Mappers
{
    internal static class EavAttributeContractMapper
    {
        internal static Data.Entities.EavAttributeContract<TEavAttribute> Map<TEavAttribute>(EavAttributeContract_DTO input, Data.Entities.EavAttributeContract<TEavAttribute> output, IMapper mapper)
        where TEavAttribute : Data.Entities.EavAttribute
        {
            EntityWithIdMapper.Map(input, output, mapper);
            // The attribute is requested as the generic argument TEavAttribute, so one method
            // serves every attribute subtype. The DTO direction asks for the base EavAttribute_DTO
            // instead.
            output.Attribute    = mapper.Map<TEavAttribute>(input.Attribute);
            output.Contract     = mapper.Map<Data.Entities.Contract>(input.Contract);
            return output;
        }

        internal static EavAttributeContract_DTO Map<TEavAttribute>(Data.Entities.EavAttributeContract<TEavAttribute> input, EavAttributeContract_DTO output, IMapper mapper)
        where TEavAttribute : Data.Entities.EavAttribute
        {
            EntityWithIdMapper.Map(input, output, mapper);
            output.Attribute    = mapper.Map<EavAttribute_DTO>(input.Attribute);
            output.Contract     = mapper.Map<Contract_DTO>(input.Contract);
            return output;
        }
    }
}
