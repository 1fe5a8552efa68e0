/*
 * Maps SR choice attribute values in both directions. Each direction reuses the choice-value
 * mapping and then maps the owning SR through the mapper to the matching entity or DTO type.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class SRAttributeChoiceMapper
{
	internal static SRAttributeChoice Map(SRAttributeChoice_DTO input, SRAttributeChoice output, IMapper mapper)
	{
		EavChoiceValueMapper.Map(input, output, mapper);
		output.Sr = mapper.Map<SR>(input.Sr);
		return output;
	}

	internal static SRAttributeChoice_DTO Map(SRAttributeChoice input, SRAttributeChoice_DTO output, IMapper mapper)
	{
		EavChoiceValueMapper.Map(input, output, mapper);
		output.Sr = mapper.Map<SR_DTO>(input.Sr);
		return output;
	}
}
