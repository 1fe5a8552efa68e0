/*
 * Copies form task template data between the client DTO and the entity in both directions.
 * ImmsTaskTemplateMapper first fills the inherited template fields, then the attached form is
 * converted through the shared mapper.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class FormTaskTemplateMapper
{
	internal static FormTaskTemplate Map(FormTaskTemplate_DTO input, FormTaskTemplate output, IMapper mapper)
	{
		ImmsTaskTemplateMapper.Map(input, output, mapper);

		output.Form = mapper.Map<WorkForm>(input.Form);

		return output;
	}

	internal static FormTaskTemplate_DTO Map(FormTaskTemplate input, FormTaskTemplate_DTO output, IMapper mapper)
	{
		ImmsTaskTemplateMapper.Map(input, output, mapper);

		output.Form = mapper.Map<WorkForm_DTO>(input.Form);

		return output;
	}
}
