/*
 * Builds per-device metadata for a case update: the state transitions the current user may apply
 * now, the later states a device still has to pass through, and a short text summary of its open
 * cases and PM tasks. The public overloads normalise their input and hand off to one private core.
 * The core removes duplicate devices and always runs the open-work count queries. It then loads
 * machine transitions and filters them by permission only when the case state allows device
 * actions. The resolve-before step reuses the transitions dictionary the core built and adds any
 * machines it still lacks. Database lookups split the id set into chunks so that each IN list
 * stays bounded.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Models;
using System.Collections.Immutable;
using System.Text;
using DeviceUpdate = LordaLin.Imms.Data.Entities.DeviceUpdate;

namespace LordaLin.Imms.Data.Queries;

using DeviceUpdate = LordaLin.Imms.Data.Entities.DeviceUpdate;

internal static class CaseUpdateDeviceMetadataQueries
{
	/// <summary>
	/// Returns transition targets, arrival-blocking states, and open-work summaries for devices under a case.
	/// </summary>
	public static async Task<CaseUpdateDeviceMetadata> GetCaseUpdateDeviceMetadataAsync(
		this DbContext dc,
		IReadOnlyCollection<DeviceIssue> deviceIssues,
		SRState caseState,
		IHasUserSession hasUserSession,
		bool includeResolveBeforeStates,
		CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(dc);
		ArgumentNullException.ThrowIfNull(deviceIssues);
		ArgumentNullException.ThrowIfNull(hasUserSession);

		// Null devices and devices without a Type or State are dropped here. The Device overload
		// does not do this and keeps such devices for the open-work summary.
		var devices = deviceIssues
			.Select(it => it.Device)
			.Where(it => it is not null && it.Type is not null && it.State is not null)
			.ToList();

		// Transitions are always computed on this path, and a transition with no loaded Target is
		// skipped instead of raising an exception.
		return await GetCaseUpdateDeviceMetadataAsync(
			dc,
			devices,
			caseState,
			hasUserSession,
			includeResolveBeforeStates,
			includeTransitions: true,
			omitNullResolveBeforeTargets: true,
			ct);
	}

	/// <summary>
	/// Because omitNullResolveBeforeTargets is false here, any machine transition with a null
	/// Target makes the resolve-before computation throw NullReferenceException.
	/// </summary>
	public static Task<CaseUpdateDeviceMetadata> GetCaseUpdateDeviceMetadataAsync(
		this DbContext dc,
		IReadOnlyCollection<Device> devices,
		SRState caseState,
		IHasUserSession hasUserSession,
		bool includeResolveBeforeStates,
		bool includeTransitions,
		CancellationToken ct = default)
		=> GetCaseUpdateDeviceMetadataAsync(
			dc,
			devices,
			caseState,
			hasUserSession,
			includeResolveBeforeStates,
			includeTransitions,
			omitNullResolveBeforeTargets: false,
			ct);

	private static async Task<CaseUpdateDeviceMetadata> GetCaseUpdateDeviceMetadataAsync(
		DbContext dc,
		IReadOnlyCollection<Device> devices,
		SRState caseState,
		IHasUserSession hasUserSession,
		bool includeResolveBeforeStates,
		bool includeTransitions,
		bool omitNullResolveBeforeTargets,
		CancellationToken ct)
	{
		ArgumentNullException.ThrowIfNull(dc);
		ArgumentNullException.ThrowIfNull(devices);
		ArgumentNullException.ThrowIfNull(hasUserSession);

		// DistinctBy keeps the first device object for each Id, so that instance's State and Type
		// decide the transitions and resolve-before states for that Id.
		var distinctDevices = devices
			.Where(it => it is not null)
			.DistinctBy(it => it.Id)
			.ToList();
		var deviceIds = distinctDevices.Select(it => it.Id).ToHashSet();
		// With no usable devices the method returns the shared Empty result and makes no database
		// call.
		if (deviceIds.Count == 0)
			return CaseUpdateDeviceMetadata.Empty;

		// The open-work counts and summaries are built for every distinct device, whatever the
		// flags are.
		var openCaseCountsByDeviceId = await GetOpenCaseCountsByDeviceIdAsync(
			dc,
			deviceIds,
			ct);
		var openPmTaskCountsByDeviceId = await GetOpenPmTaskCountsByDeviceIdAsync(
			dc,
			deviceIds,
			ct);
		var openCasesAndTasksByDeviceId = BuildOpenCasesAndTasksByDeviceId(
			deviceIds,
			openCaseCountsByDeviceId,
			openPmTaskCountsByDeviceId);
		// Only devices with a state and a machine-typed Type can be matched against transitions.
		// Other devices keep an empty transition set and get no key in the resolve-before
		// dictionary.
		var devicesWithMachineAndState = distinctDevices
			.Where(it => it is not null && it.State is not null && it.Type?.MachineId is not null)
			.ToList();
		// This dictionary starts empty so that, when transitions are skipped, the resolve-before
		// step loads the machines it needs itself.
		var transitionsByMachineId = new Dictionary<long, List<DeviceMachineTransition>>();
		var transitionsByDeviceId = CreateEmptyTransitionsByDeviceId(distinctDevices);
		// A null case state, or one that forbids device actions, leaves every device with the
		// empty set from CreateEmptyTransitionsByDeviceId.
		if (includeTransitions && caseState is not null && caseState.AllowsDeviceActions)
		{
			// The user is resolved only inside this branch. Callers that skip transitions
			// therefore never hit this exception.
			var user = await UserQueries.GetUserAsync(dc, hasUserSession, ct)
				?? throw new InvalidOperationException("user");
			var activeContractIdsByDeviceId = await GetActiveContractIdsByDeviceIdAsync(
				dc,
				deviceIds,
				ct);
			transitionsByMachineId = await LoadTransitionsByMachineIdAsync(
				dc,
				devicesWithMachineAndState.Select(it => it.Type.MachineId!.Value),
				ct);
			PopulateAllowedTransitions(
				transitionsByDeviceId,
				transitionsByMachineId,
				activeContractIdsByDeviceId,
				devicesWithMachineAndState,
				user);
		}
		// When resolve-before states are not requested, an empty dictionary is returned, so
		// callers must handle missing keys.
		var resolveBeforeStatesByDeviceId = includeResolveBeforeStates
			? await GetResolveBeforeStatesByDeviceIdAsync(
				dc,
				devicesWithMachineAndState,
				transitionsByMachineId,
				omitNullResolveBeforeTargets,
				ct)
			: new Dictionary<long, IReadOnlyList<DeviceState>>();

		return new CaseUpdateDeviceMetadata(
			transitionsByDeviceId,
			resolveBeforeStatesByDeviceId,
			openCasesAndTasksByDeviceId);
	}

	/// <summary>
	/// Seeds an empty set for every device so that consumers can look up any distinct device id,
	/// even when no transition is allowed.
	/// </summary>
	private static Dictionary<long, IReadOnlySet<DeviceMachineTransition>> CreateEmptyTransitionsByDeviceId(
		IReadOnlyCollection<Device> devices)
	{
		var result = new Dictionary<long, IReadOnlySet<DeviceMachineTransition>>();
		foreach (var device in devices)
		{
			result[device.Id] = new HashSet<DeviceMachineTransition>();
		}
		return result;
	}

	private static void PopulateAllowedTransitions(
		IDictionary<long, IReadOnlySet<DeviceMachineTransition>> transitionsByDeviceId,
		IReadOnlyDictionary<long, List<DeviceMachineTransition>> transitionsByMachineId,
		IReadOnlyDictionary<long, HashSet<long>> activeContractIdsByDeviceId,
		IReadOnlyCollection<Device> devices,
		User user)
	{
		foreach (var device in devices)
		{
			// A machine with no loaded transitions yields an empty list and therefore an empty
			// allowed set.
			var transitions = transitionsByMachineId.GetValueOrDefault(device.Type.MachineId!.Value, []);
			var activeContractIds = activeContractIdsByDeviceId.GetValueOrDefault(device.Id, []);
			// Keeps only transitions that leave the device's current state and that the user may
			// apply given the device's active contracts. Example: a device in state 5 with
			// transitions 5→6, 5→7 and 6→8 is checked only against the first two.
			transitionsByDeviceId[device.Id] = transitions
				.Where(it => it.SourceId == device.State.Id)
				.Where(it => user.CanTransitDevice(it, activeContractIds))
				.ToHashSet();
		}
	}

	/// <summary>
	/// Every device passed in gets an entry, and the entry stays empty unless the device has at
	/// least one DeviceTask row. For a device with tasks, the list holds the targets of the
	/// machine's transitions whose Order is above the current state's Order, minus targets already
	/// reached by updates that were not undone. The list is sorted by Order, then by Name. Example:
	/// current Order 2 and targets with Orders 1, 3 and 4, where the Order-4 state was already
	/// reached, leaves only the Order-3 state.
	/// </summary>
	private static async Task<Dictionary<long, IReadOnlyList<DeviceState>>> GetResolveBeforeStatesByDeviceIdAsync(
		DbContext dc,
		IReadOnlyCollection<Device> devices,
		Dictionary<long, List<DeviceMachineTransition>> transitionsByMachineId,
		bool omitNullResolveBeforeTargets,
		CancellationToken ct)
	{
		var resolveBeforeStatesByDeviceId = new Dictionary<long, IReadOnlyList<DeviceState>>();
		foreach (var device in devices)
		{
			resolveBeforeStatesByDeviceId[device.Id] = [];
		}
		// An empty device list returns at once and skips both task and update queries.
		if (devices.Count == 0)
			return resolveBeforeStatesByDeviceId;

		var deviceIds = devices.Select(it => it.Id).ToHashSet();
		var deviceIdsWithTasks = await GetDeviceIdsWithTasksAsync(
			dc,
			deviceIds,
			ct);
		if (deviceIdsWithTasks.Count == 0)
			return resolveBeforeStatesByDeviceId;
		var machineIdsForCompletedTasks = devices
			.Where(it => deviceIdsWithTasks.Contains(it.Id))
			.Select(it => it.Type.MachineId!.Value)
			.ToHashSet();
		// Machines missing from the shared dictionary are loaded and written into it, so the
		// caller's dictionary is modified.
		foreach (var machineId in machineIdsForCompletedTasks
			.Where(it => !transitionsByMachineId.ContainsKey(it)))
		{
			ct.ThrowIfCancellationRequested();
			transitionsByMachineId[machineId] = await DeviceMachineQueries
				.GetDeviceMachineTransitionsAsync(
					dc,
					machineId,
					fromStateId: 0,
					ct);
		}
		var completedStateIdsByDeviceId = await GetCompletedTargetStateIdsByDeviceIdAsync(
			dc,
			deviceIdsWithTasks,
			ct);
		foreach (var device in devices)
		{
			if (!deviceIdsWithTasks.Contains(device.Id))
				continue;

			var completedStateIds = completedStateIdsByDeviceId.GetValueOrDefault(device.Id, []);
			// Each transition contributes its Target, so a state that several transitions lead to
			// can appear more than once.
			var resolveBeforeStates = transitionsByMachineId
				.GetValueOrDefault(device.Type.MachineId!.Value, [])
				.Select(it => it.Target ?? (omitNullResolveBeforeTargets
					? null!
					: throw new NullReferenceException()))
				.Where(it => it is not null
					&& it.Order is not null
					&& device.State.Order is not null
					&& it.Order.Value > device.State.Order.Value)
				.Where(it => !completedStateIds.Contains(it.Id))
				.OrderBy(it => it.Order)
				.ThenBy(it => it.Name)
				.ToList();
			resolveBeforeStatesByDeviceId[device.Id] = resolveBeforeStates;
		}

		return resolveBeforeStatesByDeviceId;
	}

	/// <summary>
	/// Collects, per device, the target state ids of transitions recorded in state updates. An
	/// update counts only when it is neither flagged Undone nor linked to an undone record. Devices
	/// with no such rows get no key, and the caller defaults to an empty set.
	/// </summary>
	private static async Task<Dictionary<long, HashSet<long>>> GetCompletedTargetStateIdsByDeviceIdAsync(
		DbContext dc,
		IReadOnlyCollection<long> deviceIds,
		CancellationToken ct)
	{
		var result = new Dictionary<long, HashSet<long>>();
		foreach (var deviceIdChunk in deviceIds.Chunk(AppConstants.SqliteInChunkSize))
		{
			ct.ThrowIfCancellationRequested();
			var chunkSet = deviceIdChunk.ToHashSet();
			var rows = await dc.Set<DeviceUpdate>()
				.Where(it => it.DeviceId != null && chunkSet.Contains(it.DeviceId.Value))
				.Join(
					dc.Set<DeviceStateUpdateRecord>(),
					update => update.StateUpdateId,
					stateUpdate => stateUpdate.Id,
					(update, stateUpdate) => new { Update = update, StateUpdate = stateUpdate })
				.Where(it => !it.StateUpdate.Undone && !it.StateUpdate.UndoneRecordId.HasValue)
				.Join(
					dc.Set<DeviceMachineTransition>(),
					data => data.StateUpdate.TransitionId,
					transition => transition.Id,
					(data, transition) => new
					{
						DeviceId = data.Update.DeviceId,
						Transition = transition
					})
				.Where(it => it.DeviceId.HasValue && it.Transition.TargetId.HasValue)
				.Select(it => new
				{
					DeviceId = it.DeviceId!.Value,
					TargetId = it.Transition.TargetId!.Value
				})
				.ToListAsync(ct);
			foreach (var row in rows)
			{
				// The set for a device is created the first time that device appears in any chunk,
				// so rows from later chunks add to the same set.
				var targetIds = result.GetValueOrDefault(row.DeviceId);
				if (targetIds is null)
				{
					targetIds = [];
					result[row.DeviceId] = targetIds;
				}
				targetIds.Add(row.TargetId);
			}
		}

		return result;
	}

	/// <summary>
	/// Returns the ids of devices that have at least one DeviceTask row of any kind, merging the
	/// results of all chunks.
	/// </summary>
	private static async Task<HashSet<long>> GetDeviceIdsWithTasksAsync(
		DbContext dc,
		IReadOnlyCollection<long> deviceIds,
		CancellationToken ct)
	{
		var deviceIdsWithTasks = new HashSet<long>();
		foreach (var deviceIdChunk in deviceIds.Chunk(AppConstants.SqliteInChunkSize))
		{
			ct.ThrowIfCancellationRequested();
			var chunkSet = deviceIdChunk.ToHashSet();
			var chunkDeviceIdsWithTasks = await dc.Set<DeviceTask>()
				.Where(it => it.DeviceId != null && chunkSet.Contains(it.DeviceId.Value))
				.Select(it => it.DeviceId!.Value)
				.Distinct()
				.ToListAsync(ct);
			deviceIdsWithTasks.UnionWith(chunkDeviceIdsWithTasks);
		}

		return deviceIdsWithTasks;
	}

	/// <summary>
	/// Runs one sequential query per distinct machine id and stores each list under its id.
	/// </summary>
	private static async Task<Dictionary<long, List<DeviceMachineTransition>>> LoadTransitionsByMachineIdAsync(
		DbContext dc,
		IEnumerable<long> machineIds,
		CancellationToken ct)
	{
		var transitionsByMachineId = new Dictionary<long, List<DeviceMachineTransition>>();
		foreach (var machineId in machineIds.Distinct())
		{
			ct.ThrowIfCancellationRequested();
			transitionsByMachineId[machineId] = await DeviceMachineQueries
				.GetDeviceMachineTransitionsAsync(
					dc,
					machineId,
					fromStateId: 0,
					ct);
		}

		return transitionsByMachineId;
	}

	/// <summary>
	/// A contract counts as active when it is not disabled and its status is Active. Devices
	/// without one get no key, and PopulateAllowedTransitions then passes an empty set to the
	/// permission check.
	/// </summary>
	private static async Task<Dictionary<long, HashSet<long>>> GetActiveContractIdsByDeviceIdAsync(
		DbContext dc,
		IReadOnlyCollection<long> deviceIds,
		CancellationToken ct)
	{
		var result = new Dictionary<long, HashSet<long>>();
		foreach (var deviceIdChunk in deviceIds.Chunk(AppConstants.SqliteInChunkSize))
		{
			ct.ThrowIfCancellationRequested();
			var chunkSet = deviceIdChunk.ToHashSet();
			var rows = await dc.Set<DeviceContract>()
				.Where(it => chunkSet.Contains(it.DeviceId)
					&& !it.Contract.Disabled
					&& it.Contract.Status == ContractStatus.Active)
				.Select(it => new { it.DeviceId, it.ContractId })
				.ToListAsync(ct);
			foreach (var row in rows)
			{
				var contractIds = result.GetValueOrDefault(row.DeviceId);
				if (contractIds is null)
				{
					contractIds = [];
					result[row.DeviceId] = contractIds;
				}
				contractIds.Add(row.ContractId);
			}
		}

		return result;
	}

	/// <summary>
	/// Counts, per device, the non-disabled issues whose case has an active, enabled, non-PM
	/// contract. The case state must have no logical kind in NotOpenStateLogicalSet, so a state
	/// with no logicals at all counts as open.
	/// </summary>
	private static async Task<Dictionary<long, int>> GetOpenCaseCountsByDeviceIdAsync(
		DbContext dc,
		IReadOnlyCollection<long> deviceIds,
		CancellationToken ct)
	{
		var result = new Dictionary<long, int>();
		var closedSrLogicalStateTypes = SRState.NotOpenStateLogicalSet;
		// Chunks are sized by SqliteParameterChunker with three parameters per item, not by the
		// fixed chunk size used by the other queries.
		foreach (var deviceIdChunk in SqliteParameterChunker.Chunk(deviceIds, parametersPerItem: 3))
		{
			ct.ThrowIfCancellationRequested();
			var chunkSet = deviceIdChunk.ToHashSet();
			var rows = await dc.Set<DeviceIssue>()
				.Where(it => chunkSet.Contains(it.DeviceId)
					&& !it.Disabled
					&& it.Sr.Contract.Status == ContractStatus.Active
					&& !it.Sr.Contract.Disabled
					&& it.Sr.Category.Type != MaintenanceCategoryType.Pm
					&& it.Sr.State.Logicals.All(l => !closedSrLogicalStateTypes.Contains(l.Kind)))
				.GroupBy(it => it.DeviceId)
				.Select(it => new { DeviceId = it.Key, Count = it.Count() })
				.ToListAsync(ct);
			foreach (var row in rows)
			{
				// Devices with no matching issue get no key, and the summary builder reads them as
				// zero.
				result[row.DeviceId] = row.Count;
			}
		}

		return result;
	}

	/// <summary>
	/// Counts PM tasks that GetOpenTasks keeps, limited to tasks on cases whose contract is active
	/// and not disabled.
	/// </summary>
	private static async Task<Dictionary<long, int>> GetOpenPmTaskCountsByDeviceIdAsync(
		DbContext dc,
		IReadOnlyCollection<long> deviceIds,
		CancellationToken ct)
	{
		var result = new Dictionary<long, int>();
		foreach (var deviceIdChunk in deviceIds.Chunk(AppConstants.SqliteInChunkSize))
		{
			ct.ThrowIfCancellationRequested();
			var chunkSet = deviceIdChunk.ToHashSet();
			var rows = await dc.Set<PMTask>()
				.Where(it => it.DeviceId.HasValue 
					&& chunkSet.Contains(it.DeviceId.Value)
					&& it.Sr.Contract.Status == ContractStatus.Active
					&& !it.Sr.Contract.Disabled
				)
				.GetOpenTasks()
				.GroupBy(it => it.DeviceId!.Value)
				.Select(it => new { DeviceId = it.Key, Count = it.Count() })
				.ToListAsync(ct);
			foreach (var row in rows)
			{
				result[row.DeviceId] = row.Count;
			}
		}

		return result;
	}

	/// <summary>
	/// Builds the summary string for each id. Example: 1 case and 3 PM tasks give OneCase, then " /
	/// ", then "3 " followed by PMTasks. Zero of both gives an empty string, and only PM tasks give
	/// no leading separator.
	/// </summary>
	private static Dictionary<long, string> BuildOpenCasesAndTasksByDeviceId(
		IReadOnlyCollection<long> deviceIds,
		IReadOnlyDictionary<long, int> openCaseCountsByDeviceId,
		IReadOnlyDictionary<long, int> openPmTaskCountsByDeviceId)
	{
		var result = new Dictionary<long, string>();
		foreach (var deviceId in deviceIds)
		{
			var caseCount = openCaseCountsByDeviceId.GetValueOrDefault(deviceId);
			var pmTaskCount = openPmTaskCountsByDeviceId.GetValueOrDefault(deviceId);
			if (caseCount + pmTaskCount == 0)
			{
				result[deviceId] = string.Empty;
				continue;
			}

			var builder = new StringBuilder();
			if (caseCount > 0)
			{
				builder.Append(caseCount == 1
					? AppResources.OneCase
					: $"{caseCount} {AppResources.Cases}");
			}
			if (pmTaskCount > 0)
			{
				if (builder.Length > 0)
					builder.Append(" / ");
				builder.Append(pmTaskCount == 1
					? AppResources.OnePMTask
					: $"{pmTaskCount} {AppResources.PMTasks}");
			}
			result[deviceId] = builder.ToString();
		}

		return result;
	}
}
