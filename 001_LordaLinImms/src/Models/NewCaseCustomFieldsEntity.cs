/*
 * Supplies custom-field data for a case form before the case has any stored field values. Type
 * attributes and state behaviors come from the base class helpers keyed by the contract and
 * category pair. The starting state is the default initial state of the state machine linked to
 * that pair. When no such state exists, the miss is logged and reported with the contract and
 * category sync ids, and null is returned. The value and not-permitted lists are empty.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;


using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;


namespace LordaLin.Imms.Models;


public sealed class NewCaseCustomFieldsEntity(long contractId, long categoryId)
	: CaseBaseCustomFieldsEntity
{
	readonly ILogger logger = Logging.GetLogger<NewCaseCustomFieldsEntity>();

	public override Task<EntityDetailsModel> GetEntityDetailsAsync(
		DataContext dc, CancellationToken ct = default)
	{
		return Task.FromResult(
			new EntityDetailsModel(null, AppResources.NewCase, CustomFieldEntityType.Sr, null, null));
	}

	public override async Task<EntityState?> GetCurrentStateAsync(
		DataContext dc, CancellationToken ct = default)
	{
		// Matches machine links on both contract and category and takes the first with a default
		// initial state. Its Logicals are included so they are loaded along with the returned
		// state.
		var state = await dc.Set<SRStateMachineLink>()
			.Include(it => it.Machine.DefaultInitialState.Logicals)
			.Where(it => it.ContractId == contractId && it.CategoryId == categoryId && it.Machine.DefaultInitialState != null!)
			.Select(it => it.Machine.DefaultInitialState!)
			.OfType<EntityState>()
			.FirstOrDefaultAsync(ct);

		if (state != null)
			return state;

		// Reached only when no state was found, and used only to label the diagnostics. A missing
		// contract or category yields sync id 0, so a lost contract logs ContractId 0.
		var contract = await dc.Set<Contract>().FirstOrDefaultAsync(it => it.Id == contractId, ct);
		var contractSyncId = (contract?.SyncId).GetValueOrDefault();

		var category = await dc.Set<SRCategory>().FirstOrDefaultAsync(it => it.Id == categoryId, ct);
		var categorySyncId = (category?.SyncId).GetValueOrDefault();

		logger.LogWarning(
			"Machine.DefaultInitialState == null [ContractId: {ContractId}, CategoryId: {CategoryId}]",
			contractSyncId, categorySyncId);

		// The error is reported rather than thrown, so the method still returns null to its
		// caller.
		CrashHelper.TrackError(
			new InvalidOperationException("Machine.DefaultInitialState == null"),
			new Dictionary<string, string>
			{
				{ "ContractId", contractSyncId.ToString() },
				{ "CategoryId", categorySyncId.ToString() }
			},
			null,
			true);

		return null;
	}

	public override Task<ICollection<EavAssociation>> GetTypeAttributesAsync(DataContext dc, CancellationToken ct = default)
	{
		return GetTypeAttributesAsync(dc, contractId, categoryId, ct);
	}

	public override Task<ICollection<EavStateBehavior>> GetTypeStateBehaviorsAsync(DataContext dc, CancellationToken ct = default)
	{
		return GetTypeStateBehaviorsAsync(dc, contractId, categoryId, ct);
	}

	public override Task<ICollection<IEavValue>> GetCustomFieldValuesAsync(
		DataContext dc, CancellationToken ct = default)
	{
		return Task.FromResult(
			(ICollection<IEavValue>)new List<IEavValue>());
	}

	public override async Task<ICollection<long>> GetNotPermittedAttributesWithValuesAsync(
		DataContext dc, CancellationToken ct = default)
	{
		return await Task.FromResult(
			(ICollection<long>)new List<long>());
	}
}
