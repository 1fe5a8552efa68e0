/*
 * Builds a status list for the devices in DeviceIds, keeping only devices that have a non-null
 * value for the quick filter's attribute, sorted by state Order. Each device's status comes from
 * the first of three lookups that has an entry for it: its last completed task, its latest
 * non-undone state update with an effective time, or the state stored on the device row. Empty
 * DeviceIds, a null QuickFilter or an unknown attribute returns an empty list.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using static LordaLin.Imms.Models.DrawingModel;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using DeviceUpdate = LordaLin.Imms.Data.Entities.DeviceUpdate;

namespace LordaLin.Imms.Actions;

public class GetDeviceWithCustomFieldsStatusModelAction : DeviceListAction, IDataAction<List<DeviceStatusModel>>
{
	private readonly ILogger logger = Logging.GetLogger<GetDeviceWithCustomFieldsStatusModelAction>();

	/// <summary>
	/// Only AttributeId is read; it chooses the custom field that decides which devices stay in the
	/// result.
	/// </summary>
	public QuickFilterModel QuickFilter { get; init; }

	public async Task<List<DeviceStatusModel>> Execute(DataContext dc, CancellationToken ct = default)
	{
		if (DeviceIds.Count == 0)
		{
			logger.LogWarning("No device IDs provided for GetDeviceStatusModelAction.");
			return [];
		}
		if (QuickFilter is null)
		{
			logger.LogWarning("QuickFilter is null in GetDeviceStatusModelAction.");
			return [];
		}

		// The set removes duplicate IDs, so each device yields at most one status model.
		var deviceIds = DeviceIds.ToHashSet();
		// The three lookups are awaited one after another because a single DbContext does not
		// allow concurrent queries.
		var deviceStateTaskTemplatePairs = await GetDeviceLastCompletedDeviceTaskStatusModelsAsync(dc, deviceIds, ct);
		var deviceLastStatusUpdates = await GetDeviceLastStatusUpdateStatusModelsAsync(dc, deviceIds, ct);
		var deviceStatePairs = await GetDeviceStatePairsAsync(dc, deviceIds, ct);
		var deviceStatusModels = new List<DeviceStatusModel>();
		foreach (var deviceId in deviceIds)
		{
			// Priority chain: task status wins over the last state update, which wins over the
			// device's stored state. A device found by none of the three gets no entry at all.
			if (deviceStateTaskTemplatePairs.TryGetValue(deviceId, out var deviceWorkTask))
			{
				deviceStatusModels.Add(new DeviceStatusModel
				{
					DeviceId = deviceId,
					StateId = deviceWorkTask.StateId,
					TaskTemplateId = deviceWorkTask.TaskTemplateId,
					Name = deviceWorkTask.Name,
					Order = deviceWorkTask.Order
				});
			}
			else if (deviceLastStatusUpdates.TryGetValue(deviceId, out var lastStatusUpdate))
			{
				// TaskTemplateId 0 marks a status that did not come from a task.
				deviceStatusModels.Add(new DeviceStatusModel
				{
					DeviceId = deviceId,
					StateId = lastStatusUpdate.StateId,
					TaskTemplateId = 0,
					Name = lastStatusUpdate.Name,
					Order = lastStatusUpdate.Order
				});
			}
			else if (deviceStatePairs.TryGetValue(deviceId, out var statePair))
			{
				deviceStatusModels.Add(new DeviceStatusModel
				{
					DeviceId = deviceId,
					StateId = statePair.StateId,
					TaskTemplateId = 0,
					Name = statePair.Name,
					Order = statePair.Order
				});
			}
		}
		// The attribute is checked only after the models are built, so an unknown AttributeId
		// discards all of that work and returns empty.
		var attribute = await dc.Set<EavAttribute>().FirstOrDefaultAsync(it => it.Id == QuickFilter.AttributeId, cancellationToken: ct);
		if (attribute is null)
		{
			return [];
		}
		// The value table depends on the attribute's datatype. A null result means no table for
		// that type, which gives an empty list.
		var customFields = GetDeviceAttributeQueryableFromDatatype(dc, attribute);
		if (customFields is null)
		{
			return [];
		}
		var deviceIdsWithCustomFieldValue = await customFields.Where(it
			=> it.AttributeId == QuickFilter.AttributeId && it.DeviceId.HasValue && DeviceIds.Contains(it.DeviceId.Value) && it.Value != null)
			.Select(it => it.DeviceId!.Value).Distinct().ToHashSetAsync(ct);
		// Example: devices 5 (Order 2) and 7 (Order 1), where only 7 has a value, gives [7].
		deviceStatusModels = [.. deviceStatusModels.Where(it =>
			deviceIdsWithCustomFieldValue.Contains(it.DeviceId)).OrderBy(it => it.Order)];
		return deviceStatusModels;
	}

	/// <summary>
	/// Follows the chain device update, then state update record (neither undone nor undoing
	/// another), then transition, then the transition's target state. It keeps the latest
	/// EffectiveTime per device. Updates without an effective time are ignored.
	/// </summary>
	private static Task<Dictionary<long, DeviceStatusModel>> GetDeviceLastStatusUpdateStatusModelsAsync(DbContext dc, ISet<long> deviceIds, CancellationToken ct = default)
	{
		var deviceUpdates = dc.Set<DeviceUpdate>().Where(it => it.DeviceId.HasValue && deviceIds.Contains(it.DeviceId.Value) && it.EffectiveTime.HasValue);
		var stateUpdates = dc.Set<DeviceStateUpdateRecord>().Where(it => !it.Undone && !it.UndoneRecordId.HasValue);
		var deviceUpdateWithState = deviceUpdates
			.Join(stateUpdates, deviceUpdate => deviceUpdate.StateUpdateId, stateUpdate => stateUpdate.Id,
			(deviceUpdate, stateUpdate) => new
			{
				DeviceId = deviceUpdate.DeviceId!.Value,
				UpdateId = deviceUpdate.Id,
				deviceUpdate.EffectiveTime,
				StateUpdateTransitionId = stateUpdate.TransitionId,
			});
		var deviceMachineTransitions = dc.Set<DeviceMachineTransition>();
		var deviceUpdateWithTarget = deviceUpdateWithState
			.Join(deviceMachineTransitions, data => data.StateUpdateTransitionId, deviceMachineTransition => deviceMachineTransition.Id,
			(data, deviceMachineTransition) => new
			{
				data.DeviceId,
				data.UpdateId,
				data.EffectiveTime,
				DeviceMachineTransitionTargetId = deviceMachineTransition.TargetId,
			});
		var states = dc.Set<DeviceState>();
		var updatesWithState = deviceUpdateWithTarget.Join(states, data => data.DeviceMachineTransitionTargetId, targetState => targetState.Id, (data, targetState) => new
		{
			data.DeviceId,
			data.UpdateId,
			data.EffectiveTime,
			targetState.Id,
			targetState.Order,
			TargetStateName = targetState.Name,
		});
		// Sorting descending and taking First selects the newest update. For example, effective
		// times 10:00 and 11:00 give the 11:00 target state. How ties are broken is left to the
		// database.
		var localActionWithState = updatesWithState.GroupBy(it => it.DeviceId, (_, it) =>
			it.OrderByDescending(record => record.EffectiveTime)
			.Select(record => new DeviceStatusModel
			{
				DeviceId = record.DeviceId,
				StateId = record.Id,
				Name = record.TargetStateName,
				Order = record.Order,
			}).First()).ToDictionaryAsync(it => it.DeviceId, ct);
		return localActionWithState;
	}

	/// <summary>
	/// Grouping by device ID leaves one row per key, so ToDictionaryAsync cannot fail on duplicate
	/// keys. Devices with a null StateId are skipped.
	/// </summary>
	private static Task<Dictionary<long, DeviceStatusModel>> GetDeviceStatePairsAsync(DataContext dc, ISet<long> deviceIds, CancellationToken ct)
	{
		var devices = dc.Set<Device>().Where(it => deviceIds.Contains(it.Id) && it.StateId.HasValue);
		var states = dc.Set<DeviceState>();
		var deviceWithState = devices.Join(states, device => device.StateId, state => state.Id, (device, state) => new
		{
			Id = device.Id,
			StateId = state.Id,
			StateName = state.Name,
			state.Order,
		});
		return deviceWithState.GroupBy(it => it.Id, (_, it) => it.Select(d => new DeviceStatusModel
		{
			DeviceId = d.Id,
			StateId = d.StateId,
			Name = d.StateName,
			Order = d.Order
		}).First()).ToDictionaryAsync(it => it.DeviceId, ct);
	}

	/// <summary>
	/// A null TemplateId becomes 0. StateId is not filled in here, so it keeps its default value on
	/// these models.
	/// </summary>
	private async Task<Dictionary<long, DeviceStatusModel>> GetDeviceLastCompletedDeviceTaskStatusModelsAsync(DataContext dc, ISet<long> deviceIds, CancellationToken ct)
	{
		var lastCompletedDeviceTasks = await GetLastCompletedWorkflowDeviceTasksAsync(dc, deviceIds.ToHashSet(), false, ct);
		return lastCompletedDeviceTasks.ToDictionary(it => it.Key, it => new DeviceStatusModel
		{
			DeviceId = it.Value.DeviceId,
			TaskTemplateId = it.Value.TemplateId ?? 0,
			Name = it.Value.TemplateName,
			Order = it.Value.OrderNum,
		});
	}
}
