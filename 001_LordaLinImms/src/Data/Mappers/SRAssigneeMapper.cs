/*
 * Maps SR assignees in both directions. The shared assignee mapping runs first, and then the
 * linked SR is mapped through the mapper into the form that matches the output.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class SRAssigneeMapper
{
	internal static SRAssignee Map(SRAssignee_DTO input, SRAssignee output, IMapper mapper)
	{
		AssigneeMapper.Map(input, output, mapper);
		output.Sr = mapper.Map<SR>(input.Sr);
		return output;
	}

	internal static SRAssignee_DTO Map(SRAssignee input, SRAssignee_DTO output, IMapper mapper)
	{
		AssigneeMapper.Map(input, output, mapper);
		output.Sr = mapper.Map<SR_DTO>(input.Sr);
		return output;
	}
}
