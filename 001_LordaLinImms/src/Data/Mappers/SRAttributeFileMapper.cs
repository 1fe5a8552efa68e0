/*
 * Maps SR file attribute values in both directions. Each direction calls the shared file attribute
 * mapping and then maps the linked SR through the mapper into the matching form.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class SRAttributeFileMapper
{
	internal static SRAttributeFile Map(SRAttributeFile_DTO input, SRAttributeFile output, IMapper mapper)
	{
		EavFileMapper.Map(input, output, mapper);
		output.Sr = mapper.Map<SR>(input.Sr);
		return output;
	}

	internal static SRAttributeFile_DTO Map(SRAttributeFile input, SRAttributeFile_DTO output, IMapper mapper)
	{
		EavFileMapper.Map(input, output, mapper);
		output.Sr = mapper.Map<SR_DTO>(input.Sr);
		return output;
	}
}
