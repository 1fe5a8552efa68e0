/*
 * Maps SR attributes in both directions by handing each pair to the shared attribute mapping and
 * returning the output object that was passed in.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class SRAttributeMapper
{
	internal static SRAttribute Map(SRAttribute_DTO input, SRAttribute output, IMapper mapper)
	{
		EavAttributeMapper.Map(input, output, mapper);
		return output;
	}

	internal static SRAttribute_DTO Map(SRAttribute input, SRAttribute_DTO output, IMapper mapper)
	{
		EavAttributeMapper.Map(input, output, mapper);
		return output;
	}
}
