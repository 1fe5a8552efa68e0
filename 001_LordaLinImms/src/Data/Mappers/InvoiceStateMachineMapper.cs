/*
 * Converts invoice state machines between their DTO and entity forms. EntityStateMachineMapper
 * handles the shared members, and then the linked contracts are mapped as a collection.
 */
namespace LordaLin.Imms.Data.Mappers;

using System.Linq;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

internal static class InvoiceStateMachineMapper
{
	internal static InvoiceStateMachine Map( InvoiceStateMachine_DTO input, InvoiceStateMachine output, IMapper mapper )
	{
		EntityStateMachineMapper.Map( input, output, mapper );

		// A null contract list sets the output's Contracts to null. Otherwise the contracts are
		// collected into an observable hash set inbound and into an array outbound.
		output.Contracts = input.Contracts?.Map<Contract>( mapper ).ToObservableHashSet();

		return output;
	}

	internal static InvoiceStateMachine_DTO Map( InvoiceStateMachine input, InvoiceStateMachine_DTO output, IMapper mapper )
	{
		EntityStateMachineMapper.Map( input, output, mapper );

		output.Contracts = input.Contracts?.Map<Contract_DTO>( mapper ).ToArray();

		return output;
	}
}
