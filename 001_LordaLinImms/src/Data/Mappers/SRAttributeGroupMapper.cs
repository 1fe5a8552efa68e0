/*
 * Maps SR attribute groups in both directions. Each direction only calls the attribute-group base
 * mapping and returns the same output object it was given.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class SRAttributeGroupMapper
{
	internal static SRAttributeGroup Map(SRAttributeGroup_DTO input, SRAttributeGroup output, IMapper mapper)
	{
		AttributeGroupMapper.Map(input, output, mapper);
		return output;
	}

	internal static SRAttributeGroup_DTO Map(SRAttributeGroup input, SRAttributeGroup_DTO output, IMapper mapper)
	{
		AttributeGroupMapper.Map(input, output, mapper);
		return output;
	}
}
