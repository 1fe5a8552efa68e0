/*
 * Maps SR attribute choice sets in both directions. The choice-set base mapping does all the work,
 * and no other field is copied here before the given output is returned.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class SRAttributeChoiceSetMapper
{
	internal static SRAttributeChoiceSet Map(SRAttributeChoiceSet_DTO input, SRAttributeChoiceSet output, IMapper mapper)
	{
		ChoiceSetMapper.Map(input, output, mapper);
		return output;
	}

	internal static SRAttributeChoiceSet_DTO Map(SRAttributeChoiceSet input, SRAttributeChoiceSet_DTO output, IMapper mapper)
	{
		ChoiceSetMapper.Map(input, output, mapper);
		return output;
	}
}
