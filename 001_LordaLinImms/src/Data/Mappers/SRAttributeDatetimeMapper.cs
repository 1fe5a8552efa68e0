/*
 * Maps SR datetime attribute values in both directions. Each direction delegates to the shared
 * datetime attribute mapping and then maps the linked SR into the form that matches the output.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class SRAttributeDatetimeMapper
{
	internal static SRAttributeDatetime Map(SRAttributeDatetime_DTO input, SRAttributeDatetime output, IMapper mapper)
	{
		EavDatetimeMapper.Map(input, output, mapper);
		output.Sr = mapper.Map<SR>(input.Sr);
		return output;
	}

	internal static SRAttributeDatetime_DTO Map(SRAttributeDatetime input, SRAttributeDatetime_DTO output, IMapper mapper)
	{
		EavDatetimeMapper.Map(input, output, mapper);
		output.Sr = mapper.Map<SR_DTO>(input.Sr);
		return output;
	}
}
