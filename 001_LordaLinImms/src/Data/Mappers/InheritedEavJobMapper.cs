/*
 * Copies InheritedEavJob records between the DTO and the entity both ways. JobStateMapper fills
 * the job-state fields, then Flags is assigned directly without conversion.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using System;

namespace LordaLin.Imms.Data.Mappers;

internal static class InheritedEavJobMapper
{
	internal static InheritedEavJob Map(InheritedEavJob_DTO input, InheritedEavJob output, IMapper mapper)
	{
		JobStateMapper.Map(input, output, mapper);

		output.Flags = input.Flags;

		return output;
	}

	internal static InheritedEavJob_DTO Map(InheritedEavJob input, InheritedEavJob_DTO output, IMapper mapper)
	{
		JobStateMapper.Map(input, output, mapper);

		output.Flags = input.Flags;

		return output;
	}
}
