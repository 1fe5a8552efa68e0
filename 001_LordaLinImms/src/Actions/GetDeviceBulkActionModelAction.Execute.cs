/*
 * Builds the model for a bulk action over a set of devices by running a chain of queries (devices,
 * state updates, user, state machines, transitions, tasks, templates, task set data, incomplete PM
 * tasks, type attributes and permissions), timing and logging each load. Many queries take ids
 * taken from earlier results, so the order of loads matters: contract ids come from devices,
 * transitions from the loaded machines, and template links from the filtered templates. The
 * results are indexed into dictionaries and lookups and handed, with a set of empty collections,
 * to three per-device builders. The collections are then aggregated into transition models, task
 * template models and a form type per template, and all of it is placed on the returned model.
 */
using System.Diagnostics;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

public sealed partial class GetDeviceBulkActionModelAction : BaseAction, IDataAction<DeviceBulkActionModel>
{
    /// <summary>
    /// Each query receives the same context and cancellation token. A null context throws before
    /// any logging, and a missing user throws InvalidOperationException, so no partial model is
    /// ever returned.
    /// </summary>
    public async Task<DeviceBulkActionModel> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // Start of the whole run; it is passed to the completion log at the end so that log
        // reports total time, while each load below takes its own timestamp and logs only its own
        // duration.
        var startTimestamp = Stopwatch.GetTimestamp();

        LogActionStart(logger);

        var devicesTimestamp = Stopwatch.GetTimestamp();
        var devices = await GetDevicesAsync(dc, ct);

        logger.LogInformation("{TypeName} Devices loaded. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(devicesTimestamp));

        var deviceUpdatesTimestamp = Stopwatch.GetTimestamp();
        // The state updates take no part in the aggregation below; they go onto the model as
        // loaded.
        var deviceUpdates = await GetDeviceStateUpdatesAsync(dc, ct);

        logger.LogInformation("{TypeName} Device state updates loaded. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(deviceUpdatesTimestamp));

        // Null devices and devices without contracts are skipped. The set removes duplicates when
        // devices share a contract: two devices both on contract 7 yield {7}. These ids scope the
        // user lookup and both template id queries.
        var activeContractIds = devices.Where(device => device?.Contracts != null).SelectMany(device => device.GetActiveContracts())
            .Select(contract => contract.Id)
            .ToHashSet();
        var activeContractsTimestamp = Stopwatch.GetTimestamp();
        // The user is loaded for the active contracts only; a null result stops the action here
        // with an InvalidOperationException.
        var user = await UserQueries.GetUserForContractsAsync(dc, hasUserSession, activeContractIds, ct) ?? throw new InvalidOperationException("user");

        logger.LogInformation("{TypeName} User loaded. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(activeContractsTimestamp));

        var stateMachinesTimestamp = Stopwatch.GetTimestamp();
        // Only device types with a machine id contribute, and the set loads each machine once even
        // when many devices share a type.
        var stateMachines = await GetStateMachinesAsync(
            dc,
            devices.Where(it => it.Type.MachineId.HasValue).Select(it => it.Type.MachineId!.Value).ToHashSet(),
            ct
        );

        logger.LogInformation("{TypeName} State machines loaded. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(stateMachinesTimestamp));

        var transitionsTimestamp = Stopwatch.GetTimestamp();
        // Transitions are loaded only for the machines just returned, so this must follow the
        // state machine load.
        var transitions = await GetTransitionsAsync(dc, stateMachines.GetIds().ToHashSet(), ct);

        logger.LogInformation("{TypeName} Transitions loaded. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(transitionsTimestamp));

        var tasksTimestamp = Stopwatch.GetTimestamp();
        var tasks = await GetTasksAsync(dc, ct);

        logger.LogInformation("{TypeName} Tasks loaded. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(tasksTimestamp));

        // The distinct device type ids drive the template id queries and the type attribute query,
        // and later limit which task templates become models.
        var deviceTypeIds = devices.Where(it => it.TypeId.HasValue).Select(it => it.TypeId!.Value).ToHashSet();

        var taskTemplateIdsTimestamp = Stopwatch.GetTimestamp();
        // Template ids are resolved first from device types and active contracts; the templates
        // themselves are loaded by id on the next step.
        var taskTemplateIds = await GetTaskTemplateIdsAsync(
            dc,
            deviceTypeIds,
            activeContractIds,
            ct
        );

        logger.LogInformation("{TypeName} Task templates ids loaded. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(taskTemplateIdsTimestamp));

        var taskTemplatesTimestamp = Stopwatch.GetTimestamp();
        var taskTemplates = await GetTaskTemplatesAsync(dc, taskTemplateIds, ct);

        logger.LogInformation("{TypeName} Task templates loaded. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(taskTemplatesTimestamp));

        // Invalid templates are dropped before the allowed ids are taken on the next line, so task
        // set links are only loaded for valid templates. Swapping these two lines would let links
        // of invalid templates through.
        taskTemplates = taskTemplates.Where(IsValidTaskTemplate).ToList();

        var allowedTaskTemplateIds = taskTemplates.GetIds().ToHashSet();
            
        tasks = tasks.Where(IsValidTask).ToList();

        var taskSetTemplateIdsTimestamp = Stopwatch.GetTimestamp();
        // Task set template ids use the same device type and contract scope as the task template
        // ids.
        var taskSetTemplateIds = await GetTaskSetTemplateIdsAsync(dc, deviceTypeIds, activeContractIds, ct);

        logger.LogInformation("{TypeName} Task set template ids loaded. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(taskSetTemplateIdsTimestamp));

        var taskSetTemplatesTimestamp = Stopwatch.GetTimestamp();
        var taskSetTemplates = await GetTaskSetTemplatesAsync(dc, taskSetTemplateIds, ct);

        logger.LogInformation("{TypeName} Task set templates loaded. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(taskSetTemplatesTimestamp));

        var taskSetTaskTemplateLinksTimestamp = Stopwatch.GetTimestamp();
        // Links are restricted on both sides: the template must be allowed and the task set
        // template must be in scope.
        var taskSetTaskTemplateLinks = await GetTaskSetTaskTemplateLinksAsync(dc, allowedTaskTemplateIds, taskSetTemplateIds, ct);

        logger.LogInformation("{TypeName} Task set template links loaded. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(taskSetTaskTemplateLinksTimestamp));

        var taskRuleDeviceTypeTaskSetTemplatesTimestamp = Stopwatch.GetTimestamp();
        var taskRuleDeviceTypeTaskSetTemplates = await GetTaskRuleDeviceTypeTaskSetTemplateAsync(dc, taskSetTemplateIds, ct);

        logger.LogInformation("{TypeName} Task rule device type task set templates loaded. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(taskRuleDeviceTypeTaskSetTemplatesTimestamp));

        var taskRuleDeviceTaskSetTemplatesTimestamp = Stopwatch.GetTimestamp();
        var taskRuleDeviceTaskSetTemplates = await GetTaskRuleDeviceTaskSetTemplateAsync(dc, taskSetTemplateIds, ct);

        logger.LogInformation("{TypeName} Task rule device task set templates loaded. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(taskRuleDeviceTaskSetTemplatesTimestamp));

        var pmTasksTimestamp = Stopwatch.GetTimestamp();
        // Incomplete PM tasks are looked up by the names of the loaded transitions, so they depend
        // on the transition load above.
        var incompletePmTasks = await GetIncompletePmTasksAsync(dc, transitions.Select(it => it.Name).ToList(), ct);

        logger.LogInformation("{TypeName} Incomplete pm tasks loaded. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(pmTasksTimestamp));

        var typeAttributesTimestamp = Stopwatch.GetTimestamp();
        var typeAttributes = await GetTypeAttributesAsync(dc, deviceTypeIds, ct);

        logger.LogInformation("{TypeName} Type attributes loaded. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(typeAttributesTimestamp));

        var typeStateBehaviorsTimestamp = Stopwatch.GetTimestamp();
        // Behaviors are loaded for the type attributes found, and the permissions on the next load
        // are derived from those same attribute entities.
        var typeStateBehaviors = await GetTypeStateBehaviorsAsync(dc, typeAttributes.GetIds().ToHashSet(), ct);

        logger.LogInformation("{TypeName} Type state behaviors loaded. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(typeStateBehaviorsTimestamp));

        var customFieldPermissionsByIdTimestamp = Stopwatch.GetTimestamp();
        var customFieldPermissionsById = await GetCustomFieldPermissionsAsync(dc, typeAttributes, ct);

        logger.LogInformation("{TypeName} Custom field permissions loaded. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(customFieldPermissionsByIdTimestamp));

        // These collections start empty and are passed to the per-device builders inside the loop;
        // the ones read afterward (transitions, available templates, form ids) feed the
        // aggregation and the rest go straight onto the model.
        var deviceTasks = new Dictionary<long, ICollection<DeviceTask>>();
        var deviceTypeAttributes = new Dictionary<long, ICollection<DeviceTypeAttribute>>();
        var deviceAttributeIds = new Dictionary<long, ICollection<long>>();
        var deviceRequiredAttributeIds = new Dictionary<long, ICollection<long>>();
        var transitionNamesWithIncompleteTask = new HashSet<string>();
        var transitionNamesWithPdfForm = new HashSet<string>();
        var deviceTransitions = new Dictionary<long, ICollection<DeviceMachineTransition>>();
        var deviceTransitionAttributeIds = new Dictionary<long, Dictionary<long, ICollection<long>>>();
        var deviceTransitionRequiredAttributeIds = new Dictionary<long, Dictionary<long, ICollection<long>>>();

        var deviceTaskTemplates = new Dictionary<long, ICollection<DeviceTaskTemplate>>();
        var deviceAvailableTaskTemplates = new Dictionary<long, ICollection<DeviceTaskTemplate>>();
        var deviceTaskTemplateAttributeIds = new Dictionary<long, Dictionary<long, ICollection<long>>>();
        var deviceTaskTemplateRequiredAttributeIds = new Dictionary<long, Dictionary<long, ICollection<long>>>();
        var deviceAvailableTaskTemplatesRequiredAttributeIds = new Dictionary<long, ICollection<long>>();
        var deviceTaskTemplateFormIdById = new Dictionary<long, Dictionary<long, long>>();
        var taskTemplateIdsWithNotReadyTask = new HashSet<long>();
        var taskTemplateIdsWithIncompletePrecedingTask = new HashSet<long>();
        var deviceTaskTemplateIncompletePrecedingTaskIds = new Dictionary<long, Dictionary<long, ICollection<long>>>();
        var deviceOptionalTaskSetTemplateLinks = new Dictionary<long, ICollection<TaskSetEntityStateTaskTemplateLink>>();
        var restrictedAttributeIds = new HashSet<long>();
        var deviceExistingCustomFieldAttributeIds = new Dictionary<long, ICollection<long>>();
        var deviceNotPermittedAttributesWithValuesIds = new Dictionary<long, ICollection<long>>();

        // Groups transitions by machine and source state so the transitions leaving a given state
        // of a given machine can be looked up in one step; a transition missing either id is left
        // out.
        var transitionsByStateSourceId = transitions.Where(it => it.MachineId.HasValue && it.SourceId.HasValue)
            .GroupBy(it => (MachineId: it.MachineId!.Value, SourceId: it.SourceId!.Value))
            .ToDictionary(it => it.Key, it => (IReadOnlyCollection<DeviceMachineTransition>)it.ToList());

        // PM tasks without a device id are left out of the index.
        var incompletePmTasksByDeviceId = incompletePmTasks.Where(it => it.DeviceId.HasValue)
            .GroupBy(it => it.DeviceId!.Value)
            .ToDictionary(it => it.Key, it => (IReadOnlyCollection<PMTask>)it.ToList());

        var typeStateBehaviorsById = GetEntityCustomFieldsAction<DeviceCustomFieldsEntity>.BuildTypeStateBehaviorIndex(typeStateBehaviors);
        // A lookup returns an empty sequence for a missing key instead of throwing, so a device
        // with no tasks or a type with no attributes simply yields nothing.
        var tasksByDeviceId = tasks.ToLookup(it => it.DeviceId);
        var typeAttributesByDeviceTypeId = typeAttributes.ToLookup(it => it.DeviceTypeId);
        // Flattens the template-to-type links: a template linked to types 3 and 5 appears under
        // both keys. The task set templates on the next line are indexed the same way.
        var taskTemplatesByDeviceTypeId = taskTemplates.SelectMany(it => it.DeviceTypes.Select(dt => (dt.DeviceTypeId, TaskTemplate: it))).ToLookup(it => it.DeviceTypeId, it => it.TaskTemplate);
        var taskSetTemplatesByDeviceTypeId = taskSetTemplates.SelectMany(it => it.DeviceTypes.Select(dt => (dt.DeviceTypeId, TaskSetTemplate: it))).ToLookup(it => it.DeviceTypeId, it => it.TaskSetTemplate);
        var taskRuleDeviceTypeTaskSetTemplatesByTaskSetTemplateId = taskRuleDeviceTypeTaskSetTemplates.ToLookup(it => it.TaskSetTemplateId);
        var taskRuleDeviceTaskSetTemplatesByTaskSetTemplateId = taskRuleDeviceTaskSetTemplates.ToLookup(it => it.TaskSetTemplateId);
        var deviceStateMachinesById = new Dictionary<long, DeviceStateMachine>();

        // TryAdd keeps the first machine for an id and ignores later duplicates instead of
        // throwing as Add would.
        foreach (var stateMachine in stateMachines)
        {
            deviceStateMachinesById.TryAdd(stateMachine.Id, stateMachine);
        }

        // The set of every state that some loaded transition leads to.
        var targetStateIds = transitions.Select(it => it.Target.Id).ToHashSet();
        var taskSetTaskTemplateLinksByTaskTemplateId = taskSetTaskTemplateLinks.ToLookup(it => it.TaskTemplateId);

        // The three builders run in this order for each device. The transition builder and the
        // task template builder both receive deviceTransitions and deviceTypeAttributes, and the
        // transition builder runs first, so reordering the calls could change what the task
        // template builder sees.
        foreach (var device in devices)
        {
            BuildDeviceTransitionData(
                device,
                user,
                activeContractIds,
                typeAttributesByDeviceTypeId,
                deviceTypeAttributes,
                typeStateBehaviorsById,
                deviceAttributeIds,
                deviceRequiredAttributeIds,
                transitionsByStateSourceId,
                deviceTransitions,
                incompletePmTasksByDeviceId,
                transitionNamesWithPdfForm,
                deviceTransitionAttributeIds,
                deviceTransitionRequiredAttributeIds
            );
            BuildDeviceTaskTemplateData(
                device,
                taskTemplates,
                deviceTaskTemplates,
                taskSetTemplates,
                tasksByDeviceId,
                deviceTasks,
                deviceTaskTemplateAttributeIds,
                deviceTaskTemplateRequiredAttributeIds,
                taskRuleDeviceTypeTaskSetTemplatesByTaskSetTemplateId,
                taskRuleDeviceTaskSetTemplatesByTaskSetTemplateId,
                taskSetTaskTemplateLinksByTaskTemplateId,
                deviceOptionalTaskSetTemplateLinks,
                deviceAvailableTaskTemplates,
                deviceStateMachinesById,
                targetStateIds,
                deviceTransitions,
                transitionNamesWithIncompleteTask,
                deviceAvailableTaskTemplatesRequiredAttributeIds,
                deviceTaskTemplateFormIdById,
                taskTemplateIdsWithNotReadyTask,
                taskTemplateIdsWithIncompletePrecedingTask,
                deviceTaskTemplateIncompletePrecedingTaskIds,
                deviceTypeAttributes,
                taskTemplatesByDeviceTypeId,
                taskSetTemplatesByDeviceTypeId
            );
            BuildRestrictedFieldsData(
                device,
                user,
                typeAttributes,
                customFieldPermissionsById,
                fileManager,
                restrictedAttributeIds,
                deviceExistingCustomFieldAttributeIds,
                deviceNotPermittedAttributesWithValuesIds
            );
        }

        // Names are made distinct per device first, so the lookup count is the number of devices
        // that offer a name. If device A offers "Install" twice and device B once, "Install"
        // counts 2.
        var deviceCountByTransitionName = deviceTransitions.SelectMany(kvp => kvp.Value.Select(it => it.Name).Distinct()).ToLookup(it => it);
        // Same per-device distinct counting for available task templates, kept as a dictionary
        // from template id to device count.
        var deviceCountByTaskTemplateId = deviceAvailableTaskTemplates.SelectMany(kvp => kvp.Value.Select(it => it.Id).Distinct())
            .GroupBy(it => it)
            .ToDictionary(it => it.Key, it => it.Count());

        var activeDeviceTransitions = deviceTransitions.SelectMany(it => it.Value).Distinct().ToList();

        // Transitions are sorted by their target state's order before names are made distinct;
        // Distinct keeps the first occurrence, so each name sits at the position of its lowest
        // target order.
        var transitionModels = activeDeviceTransitions
            .OrderBy(it => it.Target.Order)
            .Select(it => it.Name)
            .Distinct()
            .Select(MapToTransitionModel)
            .ToList();

        // Every name here comes from an active device transition; its count is the number of
        // devices that offer it.
        BaseBulkActionModel.TransitionModel MapToTransitionModel(string name) => new()
        {
            Name = name,
            ItemCount = deviceCountByTransitionName[name].Count(),
            IsActive = true,
        };

        // The union of templates available on at least one device in the batch.
        var allTaskTemplates = deviceAvailableTaskTemplates.SelectMany(it => it.Value).Distinct().ToList();

        // Form revisions are collected from the tasks' current forms; TryAdd below keeps one
        // revision per id.
        var taskTemplateFormsById = tasks.Where(it => it.Form?.Current != null)
            .Select(it => it.Form!.Current!)
            .Distinct()
            .ToList();

        var taskTemplateFormRevisionsById = new Dictionary<long, WorkFormRevision>();

        foreach (var form in taskTemplateFormsById)
        {
            taskTemplateFormRevisionsById.TryAdd(form.Id, form);
        }

        var taskTemplateFormTypeDictionary = new Dictionary<long, WorkFormType>();

        // A template gets a form type only when the batch agrees on it. Templates with no form
        // mapping, with a mapping that covers some but not every device, with differing form ids,
        // or whose form revision was not collected get no entry at all. A template whose mapping
        // is empty gets None.
        foreach (var allTaskTemplate in allTaskTemplates)
        {
            if (!deviceTaskTemplateFormIdById.TryGetValue(allTaskTemplate.Id, out var mapping))
            {
                continue;
            }

            // With 3 devices, a mapping of 2 entries is partial and skipped; a mapping of 0
            // entries falls through to the None case below.
            if (mapping.Count > 0 && mapping.Count != devices.Count)
            {
                continue;
            }

            var formIds = mapping.Values.ToList();

            if (formIds.Count == 0)
            {
                taskTemplateFormTypeDictionary[allTaskTemplate.Id] = WorkFormType.None;
                continue;
            }

            // True when at least two distinct form ids exist. Three devices mapped to forms 12, 12
            // and 12 pass; 12, 12 and 14 are skipped.
            if (formIds.Distinct().Skip(1).Any())
            {
                continue;
            }

            // Only forms reachable from the loaded tasks are known, so a form id with no matching
            // task revision leaves the template without a form type.
            if (!taskTemplateFormRevisionsById.TryGetValue(formIds[0], out var form))
            {
                continue;
            }

            taskTemplateFormTypeDictionary[allTaskTemplate.Id] = form.FormType();
        }

        var taskTemplateIdsNamesWithMissingRequiredCustomField = GetTransitionNamesWithMissingRequiredCustomField(
            devices,
            allTaskTemplates,
            deviceAvailableTaskTemplatesRequiredAttributeIds,
            deviceAvailableTaskTemplates,
            deviceTaskTemplateRequiredAttributeIds
        );

        // Only templates linked to at least one device type in the batch become models, sorted by
        // their order number; each model is given the device count, the not-ready and
        // incomplete-preceding sets and the form types computed above.
        var taskTemplateModelsList = allTaskTemplates.Where(it => it.DeviceTypes.Any(kvp => kvp.DeviceTypeId.HasValue && deviceTypeIds.Contains(kvp.DeviceTypeId.Value)))
            .OrderBy(it => it.OrderNum)
            .Select(it => ToTaskTemplateModel(it, deviceCountByTaskTemplateId, taskTemplateIdsWithNotReadyTask, taskTemplateIdsWithIncompletePrecedingTask, taskTemplateFormTypeDictionary))
            .ToList();

        // AssetRequiredTransitionIds holds the ids of active transitions whose source or target
        // state requires an installed asset.
        var model = new DeviceBulkActionModel(fileManager, dataActionExecutor, hasUserSession)
        {
            User = user,
            EntityModels = devices.Select(BaseBulkActionModel.EntityModel.ToEntityModel).ToList(),
            Devices = devices,
            DeviceTypeAttributes = deviceTypeAttributes,
            DeviceAttributeIds = deviceAttributeIds,
            DeviceRequiredAttributeIds = deviceRequiredAttributeIds,
            DeviceStateUpdates = deviceUpdates,
            StateMachines = stateMachines,
            Transitions = transitions,
            AssetRequiredTransitionIds = activeDeviceTransitions.Where(it => it.Source.RequiresAssetInstalled || it.Target.RequiresAssetInstalled).GetIds().ToHashSet(),
            TransitionModels = transitionModels,
            DeviceTransitions = deviceTransitions,
            DeviceTransitionAttributeIds = deviceTransitionAttributeIds,
            DeviceTransitionRequiredAttributeIds = deviceTransitionRequiredAttributeIds,
            TaskSetTaskTemplateLinks = taskSetTaskTemplateLinks,
            TaskTemplateModels = taskTemplateModelsList,
            DeviceTaskTemplates = deviceTaskTemplates,
            DeviceAvailableTaskTemplates = deviceAvailableTaskTemplates,
            DeviceTaskTemplateAttributeIds = deviceTaskTemplateAttributeIds,
            DeviceTaskTemplateRequiredAttributeIds = deviceTaskTemplateRequiredAttributeIds,
            DeviceTaskTemplateIncompletePrecedingTaskIds = deviceTaskTemplateIncompletePrecedingTaskIds,
            DeviceOptionalTaskSetTemplateLinks = deviceOptionalTaskSetTemplateLinks,
            DeviceTasks = deviceTasks,
            TaskTemplateFormTypeDictionary = taskTemplateFormTypeDictionary,
            RestrictedAttributeIds = restrictedAttributeIds,
            DeviceExistingCustomFieldAttributeIds = deviceExistingCustomFieldAttributeIds,
            DeviceNotPermittedAttributesWithValuesIds = deviceNotPermittedAttributesWithValuesIds,
        };

        // Logs completion using the start timestamp taken at the top, covering all loads and the
        // aggregation.
        LogActionCompletion(logger, startTimestamp);

        return model;
    }
}
