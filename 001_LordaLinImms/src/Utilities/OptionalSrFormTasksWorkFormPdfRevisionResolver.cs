/*
 * Resolves an id set for the SR form tasks of the given contracts by gathering the SR form tasks
 * and the SR form task set template ids in use, then handing both to the inherited
 * GetOptionalTasksAsync, whose result is returned. Template ids come first from task sets
 * referenced by SR form tasks of SRs in those contracts. Only when that finds none does it fall
 * back to enabled templates of those contracts whose state machine is linked to an SR's category
 * and contract. Each step's elapsed time is logged.
 */
using System.Diagnostics;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities;

public sealed class OptionalSrFormTasksWorkFormPdfRevisionResolver : BaseOptionalTasksWorkFormPdfRevisionResolver
{
	public OptionalSrFormTasksWorkFormPdfRevisionResolver(HashSet<long> contractIds) : base(contractIds)
	{
	}

	public async Task<HashSet<long>> ResolveAsync(DbContext dc, CancellationToken ct = default)
	{
		// An empty contract set returns an empty set before any query or timing runs.
		if (ContractIds.Count == 0)
		{
			return [];
		}

		// totalWatch spans the whole call, while stepWatch is restarted after each step so each
		// log line shows only that step's time.
		var totalWatch = Stopwatch.StartNew();
		var stepWatch = Stopwatch.StartNew();

		var srFormTasks = await DoGetSrFormTasksAsync(dc, ct);
		Logger.LogInformation("{TypeName} resolved sr form tasks in contract(s). Elapsed: {Elapsed}", GetType().Name, stepWatch.Elapsed);
		stepWatch.Restart();

		var taskSetTemplateIds = await GetFormTaskSetTemplateIdsAsync(dc, ct);
		Logger.LogInformation("{TypeName} resolved sr form task set templates in contract(s). Elapsed: {Elapsed}", GetType().Name, stepWatch.Elapsed);
		stepWatch.Restart();

		// Both earlier results feed this inherited call, and its set is what the method returns.
		var optionalTaskIds = await GetOptionalTasksAsync(dc, srFormTasks, taskSetTemplateIds, ct);
		Logger.LogInformation("{TypeName} resolved sr form optional task ids. Elapsed: {Elapsed}", GetType().Name, stepWatch.Elapsed);
		Logger.LogInformation("{TypeName} resolved sr form tasks work form pdf revision ids. Elapsed: {Elapsed}", GetType().Name, totalWatch.Elapsed);

		return optionalTaskIds;
	}

	/// <summary>
	/// Joins state machine links to SRs on the (CategoryId, ContractId) pair, keeps pairs where
	/// every compared value and MachineId are present and the SR's contract is requested, and
	/// returns the distinct machine ids.
	/// </summary>
	private Task<HashSet<long>> DoGetSrStateMachineIdsAsync(DbContext dc, CancellationToken ct)
	{
		var srStateMachineLinks = dc.Set<SRStateMachineLink>();
		var srs = dc.Set<SR>();

		return srStateMachineLinks
			.Join(
				srs,
				link => new
				{
					link.CategoryId,
					link.ContractId,
				},
				sr => new
				{
					sr.CategoryId,
					sr.ContractId,
				},
				(link, sr) => new
				{
					link,
					sr,
				})
			.Where(it =>
				it.link.CategoryId.HasValue &&
				it.link.MachineId.HasValue &&
				it.link.ContractId.HasValue &&
				it.sr.CategoryId.HasValue &&
				it.sr.ContractId.HasValue &&
				ContractIds.Contains(it.sr.ContractId.Value))
			.Select(it => it.link.MachineId!.Value)
			.ToHashSetAsync(ct);
	}

	/// <summary>
	/// Uses the template ids of task sets reached through SR form tasks as a filter on
	/// SRFormTaskSetTemplate, so ids without a matching template row are dropped.
	/// </summary>
	private async Task<HashSet<long>> GetFormTaskSetTemplateIdsAsync(DbContext dc, CancellationToken ct)
	{
		var taskSetTemplateIds = await dc
			.Set<SRFormTask>()
			.Join(
				dc.Set<SR>()
					.Where(it => it.CategoryId.HasValue && it.ContractId.HasValue && ContractIds.Contains(it.ContractId.Value)),
				srFormTask => srFormTask.SrId,
				sr => sr.Id,
				(srFormTask, sr) => srFormTask.TaskSetId)
			.Join(
				dc.Set<TaskSet>()
					.Where(it => it.TaskSetTemplateId.HasValue),
				taskSetId => taskSetId,
				taskSet => taskSet.Id,
				(srFormTask, taskSet) => taskSet.TaskSetTemplateId!.Value)
			.ToHashSetAsync(ct);

		var taskSetTemplateQuery = dc.Set<SRFormTaskSetTemplate>().AsQueryable();

		// For example, found ids {5, 9} yield only templates 5 and 9 that exist, and state
		// machines are never queried.
		if (taskSetTemplateIds.Count != 0)
		{
			taskSetTemplateQuery = taskSetTemplateQuery
				.Where(it => taskSetTemplateIds.Contains(it.Id));
		}
		else
		{
			// The fallback runs the extra state machine query only when the first pass found
			// nothing.
			var stateMachineWatch = Stopwatch.StartNew();
			var stateMachineIds = await DoGetSrStateMachineIdsAsync(dc, ct);
			Logger.LogInformation("{TypeName} resolved sr state machine ids in contract(s). Elapsed: {Elapsed}", GetType().Name, stateMachineWatch.Elapsed);

			taskSetTemplateQuery = taskSetTemplateQuery
				.Where(it =>
					it.StateMachineId.HasValue &&
					stateMachineIds.Contains(it.StateMachineId.Value) &&
					it.ContractId.HasValue &&
					ContractIds.Contains(it.ContractId.Value) &&
					it.Disabled != true);
		}

		return await taskSetTemplateQuery
			.Select(it => it.Id)
			.ToHashSetAsync(ct);
	}
}
