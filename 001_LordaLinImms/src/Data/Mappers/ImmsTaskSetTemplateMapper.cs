/*
 * Extends the task-set template mapping in both directions. TaskSetTemplateMapper copies the
 * inherited fields into the given output, then the contract is added here, converted through the
 * shared mapper into the target side's type.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class ImmsTaskSetTemplateMapper
{
	internal static ImmsTaskSetTemplate Map(ImmsTaskSetTemplate_DTO input, ImmsTaskSetTemplate output, IMapper mapper)
	{
		TaskSetTemplateMapper.Map(input, output, mapper);

		output.Contract = mapper.Map<Contract>(input.Contract);

		return output;
	}

	internal static ImmsTaskSetTemplate_DTO Map(ImmsTaskSetTemplate input, ImmsTaskSetTemplate_DTO output, IMapper mapper)
	{
		TaskSetTemplateMapper.Map(input, output, mapper);

		output.Contract = mapper.Map<Contract_DTO>(input.Contract);

		return output;
	}
}
