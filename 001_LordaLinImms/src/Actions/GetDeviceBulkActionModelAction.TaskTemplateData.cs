/*
 * Builds the task-template data for one device and writes it into collections the caller owns.
 * Entries keyed by the device id are replaced on each call, while the shared sets and
 * template-keyed dictionaries build up across calls for many devices. Data flows in this order:
 * the device type's templates and the device's tasks, then the task set templates allowed by
 * contracts and rules, then the optional links still offered, then the available templates. Each
 * available template then gets its attribute sets, form revision, readiness and
 * incomplete-preceding-task data.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions
{
	public sealed partial class GetDeviceBulkActionModelAction
		: BaseAction, IDataAction<DeviceBulkActionModel>
	{
		/// <summary>
		/// Assumes every device task has a non-null TaskTemplate, since several steps read
		/// TaskTemplate.Id directly.
		/// </summary>
		private static void BuildDeviceTaskTemplateData(
			Device device,
			IList<DeviceTaskTemplate> taskTemplates,
			IDictionary<long, ICollection<DeviceTaskTemplate>> deviceTaskTemplateDictionary,
			IList<DeviceTaskSetTemplate> taskSetTemplates,
			ILookup<long?, DeviceTask> tasksByDeviceId,
			IDictionary<long, ICollection<DeviceTask>> deviceTaskDictionary,
			IDictionary<long, Dictionary<long, ICollection<long>>> deviceTaskTemplateAttributeIdDictionary,
			IDictionary<long, Dictionary<long, ICollection<long>>> deviceTaskTemplateRequiredAttributeIdDictionary,
			ILookup<long?, SRTaskRuleDeviceTypeTaskSetTemplate> taskRuleDeviceTypeTaskSetTemplatesByTaskSetTemplateId,
			ILookup<long?, SRTaskRuleDeviceTaskSetTemplate> taskRuleDeviceTaskSetTemplatesByTaskSetTemplateId,
			ILookup<long?, TaskSetEntityStateTaskTemplateLink> linksByTaskTemplateId,
			IDictionary<long, ICollection<TaskSetEntityStateTaskTemplateLink>> deviceOptionalTaskSetTemplateLinkDictionary,
			IDictionary<long, ICollection<DeviceTaskTemplate>> deviceAvailableTaskTemplateDictionary,
			IReadOnlyDictionary<long, DeviceStateMachine> stateMachinesById,
			HashSet<long> targetStateIds,
			IDictionary<long, ICollection<DeviceMachineTransition>> deviceTransitionDictionary,
			ISet<string> transitionNamesWithIncompleteTask,
			IDictionary<long, ICollection<long>> taskTemplateAttributeIdDictionary,
			IDictionary<long, Dictionary<long, long>> taskTemplateDeviceFormRevisionIdDictionary,
			ICollection<long> taskTemplateIdsWithNotReadyTask,
			ICollection<long> taskTemplateIdsWithIncompletePrecedingTask,
			IDictionary<long, Dictionary<long, ICollection<long>>> deviceTaskTemplateIncompletePrecedingTaskIdsDictionary,
			IDictionary<long, ICollection<DeviceTypeAttribute>> deviceTypeAttributeDictionary,
			ILookup<long?, DeviceTaskTemplate> taskTemplatesByDeviceTypeId,
			ILookup<long?, DeviceTaskSetTemplate> taskSetTemplatesByDeviceTypeId)
		{
			// Ids of the device's active contracts, used to keep only task set templates that
			// belong to one of them.
			var deviceContractIds = device.GetActiveContracts().GetIds().ToHashSet();

			//Device task templates. These are all task templates that are relevant to this device.
			var _taskTemplates = taskTemplatesByDeviceTypeId[device.TypeId]
					.ToHashSet();

			// Stores all templates of the device type, optional or not, before any link filtering.
			deviceTaskTemplateDictionary[device.Id] = _taskTemplates;

			var deviceTaskTemplateIds = _taskTemplates
				.GetIds()
				.ToHashSet();

			var deviceTaskSetTemplateIds = taskSetTemplatesByDeviceTypeId[device.TypeId]
				.GetIds()
				.ToHashSet();

			//These are ALL tasks of the device - irrespectively of whether they're completed or not
			var _deviceTasks =
				tasksByDeviceId[device.Id]
										.ToList();

			deviceTaskDictionary[device.Id] = _deviceTasks;

			// One template can own several tasks on a device, so a lookup is used rather than a
			// dictionary.
			var _taskTemplateTaskLookup =
				_deviceTasks
												.ToLookup(it => it.TaskTemplate.Id);

			// Only incomplete tasks can block a template as unfinished preceding work.
			var _deviceIncompleteTasks = _deviceTasks
				.Where(it => it.IsCompleted == false).ToList();

			//TaskTemplate.Id: Set of AttributeIds
			var _taskTemplateAttributeIdDictionary =
				new Dictionary<long, ICollection<long>>();

			//TaskTemplate.Id: Set of required AttributeIds
			var _taskTemplateRequiredAttributeIdDictionary =
				new Dictionary<long, ICollection<long>>();

			// The empty dictionaries are registered now and filled inside the loop, so the caller
			// sees the filled instances.
			deviceTaskTemplateAttributeIdDictionary[device.Id] = _taskTemplateAttributeIdDictionary;
			deviceTaskTemplateRequiredAttributeIdDictionary[device.Id] = _taskTemplateRequiredAttributeIdDictionary;

			// Include set of Task Set Templates
			var _deviceTaskRuleValidatedTaskSetTemplateIds = taskSetTemplates
				.Where(it => IsInDeviceContracts(it, deviceContractIds) && HasActiveTaskRules(it, device, deviceTaskSetTemplateIds,
					taskRuleDeviceTypeTaskSetTemplatesByTaskSetTemplateId, taskRuleDeviceTaskSetTemplatesByTaskSetTemplateId))
					.GetIds().ToHashSet();

			// Keeps the links of the device type's templates that IsOptionalValidatedLink accepts
			// against the task set templates that passed the contract and task-rule checks.
			var _availableTaskTemplateLinks =
				new HashSet<TaskSetEntityStateTaskTemplateLink>(
					deviceTaskTemplateIds
						.SelectMany(_taskTemplateId => linksByTaskTemplateId[_taskTemplateId])
						.Where(tstt => IsOptionalValidatedLink(tstt, _deviceTaskRuleValidatedTaskSetTemplateIds)));

			var _deviceExistingTaskTemplateIds = _deviceTasks
											 .Select(it => it.TaskTemplate.Id).ToHashSet();

			// A link is no longer offered once its template has any task on the device, completed
			// or not; a null TaskTemplateId is compared as 0.
			_availableTaskTemplateLinks.RemoveWhere(it => _deviceExistingTaskTemplateIds.Contains(it.TaskTemplateId.GetValueOrDefault()));

			// The key is written only when links remain, so a missing key means no optional
			// templates are offered for this device.
			if(_availableTaskTemplateLinks.Any())
				deviceOptionalTaskSetTemplateLinkDictionary[device.Id] = _availableTaskTemplateLinks;

			var _deviceIncompleteTaskTemplateIds = _deviceIncompleteTasks
										.Select(it => it.TaskTemplate.Id).ToHashSet();

			var _deviceAttributeIds = (deviceTypeAttributeDictionary.GetOrDefault(device.Id)
										?? Array.Empty<DeviceTypeAttribute>())
										.Select(it => it.Attribute.Id).ToHashSet();

			// Available templates are the non-optional templates of the device type (a template with
			// no optional link counts as not optional) plus the templates of the remaining optional links.
			var _deviceAvailableTaskTemplates
				= new HashSet<DeviceTaskTemplate>(_taskTemplates
							.Where(it => !linksByTaskTemplateId[it.Id].Any(link => link.Optional))
							.Union(_availableTaskTemplateLinks.Select(it => it.TaskTemplate).OfType<DeviceTaskTemplate>()));

			deviceAvailableTaskTemplateDictionary[device.Id] = _deviceAvailableTaskTemplates;

			var _taskTemplateIncompletePrecedingTaskIdsDictionary =
				new Dictionary<long, ICollection<long>>();

			// The device type's default initial state; null if the type, its machine id, the
			// machine entry or its default initial state is missing.
			long? targetStateId = device.Type?.MachineId is not { } machineId ? null
				: stateMachinesById.GetValueOrDefault(machineId)?.DefaultInitialState?.Id;

			ICollection<DeviceMachineTransition> _deviceMachineTransitions = deviceTransitionDictionary.GetOrDefault(device.Id)
																			  ?? Array.Empty<DeviceMachineTransition>();

			foreach (var taskTemplate in _deviceAvailableTaskTemplates)
			{
				// Scope states of every link of the template, optional links included.
				var taskStateIds = linksByTaskTemplateId[taskTemplate.Id].Select(it => it.TaskSetEntityState.ScopeState.Id)
														 .ToList();

				// Shared across devices: names of this device's transitions whose target state is
				// one of these scope states.
				transitionNamesWithIncompleteTask.UnionWith(_deviceMachineTransitions.Where(it => taskStateIds.Contains(it.Target.Id))
															.Select(it => it.Name));

				// Includes without an attribute are skipped. A missing
				// Behavior becomes the enum default. ToDictionary throws if the same attribute is
				// included twice.
				var templateAttributeIdDictionary =
					(taskTemplate.EavIncludes
															?? Enumerable.Empty<TaskTemplateEavInclude>()).Where(it => it.Attribute != null)
																	.Select(it => new { attribute = it.Attribute, behavior = it.Behavior.GetValueOrDefault() })
														.ToDictionary(it => it.attribute, it => it.behavior);

				_taskTemplateAttributeIdDictionary[taskTemplate.Id] = templateAttributeIdDictionary.Keys.GetIds()
						.ToHashSet();
				_taskTemplateRequiredAttributeIdDictionary[taskTemplate.Id] = templateAttributeIdDictionary
					.Where(it => it.Value == FieldBehavior.Required).Select(it => it.Key.Id).ToHashSet();
				// Across calls, the stored ids shrink to the intersection, e.g. {1,2,3} already
				// stored and {2,3,4} now gives {2,3}.
				if (taskTemplateAttributeIdDictionary.TryGetValue(taskTemplate.Id, out var existingAttributeIds))
				{
					taskTemplateAttributeIdDictionary[taskTemplate.Id] = existingAttributeIds
																			.Intersect(templateAttributeIdDictionary.Keys
																					.GetIds()).ToHashSet();
				}
				else
				{
					taskTemplateAttributeIdDictionary[taskTemplate.Id] = templateAttributeIdDictionary.Keys
																					.GetIds().ToHashSet();
				}

				// The inner dictionary is created on first use and maps device id to form revision
				// id.
				if (taskTemplateDeviceFormRevisionIdDictionary.ContainsKey(taskTemplate.Id) == false)
					taskTemplateDeviceFormRevisionIdDictionary[taskTemplate.Id] = new();

				// Takes the first task of this template that has a current form, so its revision
				// id can be recorded for this device.
				var existingTask = _taskTemplateTaskLookup[taskTemplate.Id]
					.FirstOrDefault(it => it.Form?.Current != null);

				if (existingTask != null)
					taskTemplateDeviceFormRevisionIdDictionary[taskTemplate.Id][device.Id] = existingTask.Form!.Current!.Id;

				// Skips the readiness check only when the device is in its initial state and the
				// template links to that state. For example, initial state 5, device state 5 and
				// scope states {5,7} skip it. Device state 6 instead requires a scope state in
				// targetStateIds, or the template is marked not ready.
				if (targetStateId == null
					|| targetStateId != device.StateId
					|| taskStateIds.Contains(targetStateId.Value) == false)
				{
					if (taskStateIds.Intersect(targetStateIds).Any() == false)
					{
						taskTemplateIdsWithNotReadyTask.Add(taskTemplate.Id);
					}
				}

				// Preceding templates gathered from the preconditions of all the template's links;
				// membership uses the TaskTemplate's equality.
				var preconditionTaskTemplates
					= new HashSet<TaskTemplate>(linksByTaskTemplateId[taskTemplate.Id]
								.SelectMany(it => it.Preconditions)
								.Select(it => it.PrecedingTaskTemplate));

				// Incomplete tasks on this device whose template is one of the preceding
				// templates.
				var precedingTasks = _deviceIncompleteTasks.Where(it => preconditionTaskTemplates.Contains(it.TaskTemplate))
														 .ToHashSet();

				// Templates without blocking tasks get no entry, so a missing key means nothing
				// precedes them unfinished.
				if (precedingTasks.Any())
				{
					_taskTemplateIncompletePrecedingTaskIdsDictionary[taskTemplate.Id] = precedingTasks
																					   .GetIds().ToHashSet();
					taskTemplateIdsWithIncompletePrecedingTask.Add(taskTemplate.Id);
				}
			}

			// Stored after the loop and holds entries only for templates that have incomplete
			// preceding tasks.
			deviceTaskTemplateIncompletePrecedingTaskIdsDictionary[device.Id] = _taskTemplateIncompletePrecedingTaskIdsDictionary;
		}
	}
}
