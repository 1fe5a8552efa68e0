/*
 * Maps SR double attribute values in both directions. The shared double attribute mapping runs
 * first, and then the linked SR is converted through the mapper into the type matching the output.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class SRAttributeDoubleMapper
{
	internal static SRAttributeDouble Map(SRAttributeDouble_DTO input, SRAttributeDouble output, IMapper mapper)
	{
		EavDoubleMapper.Map(input, output, mapper);
		output.Sr = mapper.Map<SR>(input.Sr);
		return output;
	}

	internal static SRAttributeDouble_DTO Map(SRAttributeDouble input, SRAttributeDouble_DTO output, IMapper mapper)
	{
		EavDoubleMapper.Map(input, output, mapper);
		output.Sr = mapper.Map<SR_DTO>(input.Sr);
		return output;
	}
}
