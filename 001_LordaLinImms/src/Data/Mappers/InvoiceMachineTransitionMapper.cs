/*
 * Converts invoice state-machine transitions between their DTO and entity forms. Each direction
 * delegates every member to MachineTransitionMapper and returns the output object it was given.
 */
namespace LordaLin.Imms.Data.Mappers;

using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

internal static class InvoiceMachineTransitionMapper
{
	internal static InvoiceMachineTransition Map( InvoiceMachineTransition_DTO input, InvoiceMachineTransition output, IMapper mapper )
	{
		MachineTransitionMapper.Map( input, output, mapper );

		return output;
	}

	internal static InvoiceMachineTransition_DTO Map( InvoiceMachineTransition input, InvoiceMachineTransition_DTO output, IMapper mapper )
	{
		MachineTransitionMapper.Map( input, output, mapper );

		return output;
	}
}
