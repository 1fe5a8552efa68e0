/*
 * Converts task templates between the DTO and the entity in both directions. It builds on
 * TaskTemplateMapper and adds the contract and the task-set entity-state links.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using System.Linq;

namespace LordaLin.Imms.Data.Mappers;

internal static class ImmsTaskTemplateMapper
{
	internal static ImmsTaskTemplate Map(ImmsTaskTemplate_DTO input, ImmsTaskTemplate output, IMapper mapper)
	{
		TaskTemplateMapper.Map(input, output, mapper);

		output.Contract = mapper.Map<Contract>(input.Contract);
		// Links map one by one, and null stays null. The entity side collects them in an
		// observable hash set, while the DTO side uses an array.
		output.TaskSetEntityStateLinks = input.TaskSetEntityStateLinks?.Map<TaskSetEntityStateTaskTemplateLink>(mapper).ToObservableHashSet();

		return output;
	}

	internal static ImmsTaskTemplate_DTO Map(ImmsTaskTemplate input, ImmsTaskTemplate_DTO output, IMapper mapper)
	{
		TaskTemplateMapper.Map(input, output, mapper);

		output.Contract = mapper.Map<Contract_DTO>(input.Contract);
		output.TaskSetEntityStateLinks = input.TaskSetEntityStateLinks?.Map<TaskSetEntityStateTaskTemplateLink_DTO>(mapper).ToArray();

		return output;
	}
}
