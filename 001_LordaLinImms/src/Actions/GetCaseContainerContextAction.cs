using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using System.Collections.ObjectModel;

namespace LordaLin.Imms.Actions;

public sealed partial class GetCaseContainerContextAction(long caseId)
	: IDataAction<SR>
{
	public async Task<SR> Execute(
		DataContext dc,
		CancellationToken ct = default)
	{
		// Loads the case with its contract and category, state and contract looked up by id in the
		// projection; yields null when no row matches caseId, and null is then returned.
		var @case = await dc.Set<SR>()
			.AsNoTrackingWithIdentityResolution()
			.Select(it => new
			{
				// Return base case
				Case = it,

				// Return base contract
				Contract = dc.Set<Contract>()
					.Where(itt => itt.Id == it.ContractId)
					.AsNoTrackingWithIdentityResolution()
					.FirstOrDefault()
			})
			.Select(it => new
			{
				// Return previous case state
				State = dc.Set<SRState>()
					.Where(state => state.Id == it.Case.StateId)
					.AsNoTrackingWithIdentityResolution()
					.FirstOrDefault(),

				// Return case category
				Category = dc.Set<SRCategory>()
					.Where(category => category.Id == it.Case.CategoryId)
					.AsNoTrackingWithIdentityResolution()
					.FirstOrDefault(),

				// Return base instance with container if applicable
				it.Case,

				// Return base contract
				it.Contract,
			})
			.FirstOrDefaultAsync(w => w.Case.Id == caseId, ct);

		// A null result means the case no longer exists; the caller then closes its screen.
		if (@case is null) return null;

#if CASE_CONTAINER_COPY // other version: its SRLogicalState has CategoryId/Ordinal/PreviousLogicalStateId, and its SR has a 12-argument container constructor with WT lifecycles and a backlog entry; this data model has none of these (the #else part attaches the loaded parts to the case, as WorkTicketContainerViewModel does for a work ticket)
		// Return entry logical states
		var entryLogicalState = await dc
			.Set<SRLogicalState>()
			.Where(it => it.CategoryId == @case.Case.CategoryId)
			.Select(it => new SRLogicalState
			{
				Id = it.Id,
				CategoryId = it.CategoryId,
				Ordinal = it.Ordinal,
				PreviousLogicalStateId = it.PreviousLogicalStateId
			})
			.AsNoTrackingWithIdentityResolution()
			.ToListAsync(ct);

		// Return all available lifecycles for the corresponding container.
		var sr_lifecycles = await GetSrStateMachineLinks(
			dc,
			@case!.Case,
			ct);

		// Returns link and machine pairs; the links feed one collection and the machines feed the
		// final constructor argument, both taken from the same list so they stay in the same
		// order.
		var wt_lifecycles = await GetSrWtStateMachineLinks(
			dc,
			@case.Case,
			ct);

		// Return all devices associated with SR
		var sr_devices = await GetSrDevices(
			dc,
			@case.Case,
			ct);

		return new SR(
			@case.Contract,
			@case.Category,
			@case.State,
			null,
			null,
			null,
			new([.. sr_lifecycles.Select(it => it.Link)]),
			new([.. wt_lifecycles.Select(it => it.Link)]),
			[.. sr_devices],
			@case.Case,
			MapSrBacklogEntry(@case.Case),
			[.. wt_lifecycles.Select(it => it.Machine)]);
#else
		// The contract, category, state and devices are attached to the no-tracking copy of the
		// case, and the category's machine links to the no-tracking category.
		var result = @case.Case;
		result.Contract = @case.Contract;
		result.Category = @case.Category;
		result.State = @case.State;
		if (result.Category is not null)
		{
			result.Category.SrMachines = await GetSrStateMachineLinks(dc, result, ct);
			// The work-ticket machine links and the state's logicals, which decide whether a ticket can be created.
			result.Category.WtMachines = await dc.Set<WTStateMachineLink>()
				.Include(it => it.Machine.DefaultInitialState)
				.Where(it => it.CategoryId == result.CategoryId && it.ContractId == result.ContractId)
				.AsNoTrackingWithIdentityResolution()
				.ToObservableHashSetAsync(ct);
		}
		if (result.State is not null)
			result.State.Logicals = await dc.Set<LogicalState>()
				.Where(it => it.StateId == result.State.Id)
				.AsNoTrackingWithIdentityResolution()
				.ToObservableHashSetAsync(ct);
		result.Devices = await GetSrDevices(dc, result, ct);
		return result;
#endif
	}

	private static async Task<ICollection<SRStateMachineLink>> GetSrStateMachineLinks(
		DataContext dc,
		SR @case,
		CancellationToken ct)
	{
		// Inner joins drop any link whose contract, machine or the machine's default initial state
		// row is missing, so only links with a resolvable initial state are returned.
		var machineLink_asset_pairs = await dc
			.Set<SRStateMachineLink>()
			.Where(it => it.CategoryId == @case.CategoryId && it.ContractId == @case.ContractId)
			.Join(dc.Set<Contract>(),
				machineLink => machineLink.ContractId,
				contract => contract.Id,
				(machineLink, contract) => new
				{
					MachineLink = machineLink,
					Contract = contract,
				})
			.Join(dc.Set<SRStateMachine>(),
				data => data.MachineLink.MachineId,
				machine => machine.Id,
				(data, machine) => new
				{
					data.MachineLink,
					data.Contract,
					Machine = machine
				})
			.Join(dc.Set<SRState>(),
				data => data.Machine.DefaultInitialStateId,
				state => state.Id,
				(data, state) => new
				{
					data.MachineLink,
					data.Contract,
					data.Machine,
					State = state,
				})
			.AsNoTrackingWithIdentityResolution()
			.ToListAsync(ct);

		// Only the links are kept; the joined contract, machine and state are read to filter rows
		// and are then discarded.
		return machineLink_asset_pairs
			.Select(it => it.MachineLink)
			.ToObservableHashSet();
	}

	private static async Task<ObservableCollection<DeviceIssue>> GetSrDevices(
		DataContext dc,
		SR @case,
		CancellationToken ct)
	{
		// Devices are matched on the case id alone, so an empty list means no devices were
		// reported.
		var sr_devices = await dc.Set<DeviceIssue>()
			.Where(it => it.SrId == @case.Id)
			.AsNoTrackingWithIdentityResolution()
			.ToListAsync(ct);

		return new ObservableCollection<DeviceIssue>(sr_devices);
	}
}
