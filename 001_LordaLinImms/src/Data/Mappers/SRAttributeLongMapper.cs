/*
 * Maps SR long attribute values in both directions. The shared long attribute mapping runs first,
 * and then the linked SR is mapped through the mapper into the matching type.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class SRAttributeLongMapper
{
	internal static SRAttributeLong Map(SRAttributeLong_DTO input, SRAttributeLong output, IMapper mapper)
	{
		EavLongMapper.Map(input, output, mapper);
		output.Sr = mapper.Map<SR>(input.Sr);
		return output;
	}

	internal static SRAttributeLong_DTO Map(SRAttributeLong input, SRAttributeLong_DTO output, IMapper mapper)
	{
		EavLongMapper.Map(input, output, mapper);
		output.Sr = mapper.Map<SR_DTO>(input.Sr);
		return output;
	}
}
