/*
 * Sorts a bulk action's devices into readiness buckets for one work activity, using
 * WorkActivity.StateId as the target state and WorkActivity.TaskTemplateId as the task template.
 * State buckets come from machine transitions into the target state, the current user's right to
 * make that transition, and unfinished tasks that block it. Task buckets come from task status and
 * from completion times compared with the last state change. Every query reads the init-only
 * DeviceIds and WorkActivity. Callers first get machine ids from GetMachineIdsForStateAsync, or
 * task ids from one of the task-template id methods, and pass those ids into the bucket methods.
 */
namespace LordaLin.Imms.Actions
{
    using System.Threading;
    using Microsoft.EntityFrameworkCore;
    using Newtonsoft.Json;
    using LordaLin.Imms.Data;
    using LordaLin.Imms.Data.Entities;
    using LordaLin.Imms.Data.Extensions.Permissions;
    using LordaLin.Imms.Models;
    using LordaLin.Imms.Utilities;
    using DeviceUpdate = LordaLin.Imms.Data.Entities.DeviceUpdate;
    using pg = LordaLin.Imms.Data.Extensions.DynamicLinq.PredicateGeneric<LordaLin.Imms.Data.Entities.Device>;

    /// <summary>
    /// Abstract base for actions over many devices. Subclasses set DeviceIds and WorkActivity in an
    /// object initializer and then call the protected helpers, each of which runs EF Core queries
    /// and returns plain id lists.
    /// </summary>
    public abstract class DeviceListAction : DeviceAction
    {
        /// <summary>
        /// Defaults to an empty list, so any query filtered by DeviceIds matches nothing until it
        /// is set. Inside the LINQ queries, Contains becomes an SQL IN over these ids.
        /// </summary>
        public List<long> DeviceIds { get; init; } = [];
        /// <summary>
        /// Has no default value, so it must be set before calling any method that reads StateId or
        /// TaskTemplateId, which is most of them.
        /// </summary>
        public WorkActivity WorkActivity { get; init; }

        /// <summary>
        /// Loads only the requested devices that have both a state and a type, with State included.
        /// Ids that are missing or lack either one are dropped without error. Identity resolution
        /// gives one instance per row, but nothing is tracked for saving. The method is virtual, so
        /// a subclass can change the selection.
        /// </summary>
        protected virtual Task<List<Device>> GetDevicesAsync(DataContext dc, ICollection<long> deviceIds, CancellationToken ct)
            => dc.Set<Device>().AsNoTrackingWithIdentityResolution()
                 .Include(it => it.State)
                 .Where(it => deviceIds.Contains(it.Id) &&
                              it.StateId != null &&
                              it.TypeId != null).ToListAsync(ct);

        /// <summary>
        /// Returns only the ids matched by the predicate from pg.AreChildrenOf(parent), so no
        /// Device entities are loaded.
        /// </summary>
        protected static Task<List<long>> GetChildDeviceIdsForParentAsync(DbContext dc, Device parent,
                                                                       CancellationToken ct) =>
            dc.Set<Device>().Where(pg.AreChildrenOf(parent)).Select(it => it.Id).ToListAsync(ct);

        /// <summary>
        /// Picks the EAV table that stores values of the attribute's datatype. Boolean shares the
        /// long table, Date shares the datetime table, and Phone, Url and Email share the string
        /// table. Choice rows also load their Value. Any other datatype yields null, so callers
        /// must check the result before querying it.
        /// </summary>
        public static IQueryable<IDeviceAttribute>?
            GetDeviceAttributeQueryableFromDatatype(DataContext dc, EavAttribute attribute) =>
            attribute.Datatype switch
            {
                EavDatatype.Choice => dc.Set<DeviceAttributeChoice>().Include(it => it.Value),
                EavDatatype.Boolean => dc.Set<DeviceAttributeLong>(),
                EavDatatype.Long => dc.Set<DeviceAttributeLong>(),
                EavDatatype.Datetime => dc.Set<DeviceAttributeDatetime>(),
                EavDatatype.Date => dc.Set<DeviceAttributeDatetime>(),
                EavDatatype.Double => dc.Set<DeviceAttributeDouble>(),
                EavDatatype.String => dc.Set<DeviceAttributeString>(),
                EavDatatype.Phone => dc.Set<DeviceAttributeString>(),
                EavDatatype.Url => dc.Set<DeviceAttributeString>(),
                EavDatatype.Email => dc.Set<DeviceAttributeString>(),
                _ => null,
            };

        /// <summary>
        /// Fetches machine ids for DeviceIds and loads those machines. It keeps the ones that have
        /// at least one transition into WorkActivity.StateId that is neither disabled nor an undo
        /// transition. Machines with no way into the target state drop out here, so later
        /// transition queries never see them.
        /// </summary>
        protected async Task<IList<long>> GetMachineIdsForStateAsync(DbContext dc, CancellationToken ct)
        {
            var machineIds = await GetMachineIdsAsync(dc, DeviceIds, ct);
            var machines = await GetMachinesAsync(dc, machineIds, ct);
            return machines.Where(it => it.Transitions.Any(t => t.Target.Id == WorkActivity.StateId &&
                                                                !t.Disabled && !t.Undo)).GetIds().ToList();
        }

        /// <summary>
        /// In SQL the type and machine navigations become joins, so a device with no type or no
        /// machine has no machine id and is not returned. The null-forgiving operators only affect
        /// compile-time checks.
        /// </summary>
        protected Task<List<long>> GetDeviceIdsForStateAsync(DbContext dc, ICollection<long> machineIds,
                                                             CancellationToken ct) =>
            dc.Set<Device>().Where(it => DeviceIds.Contains(it.Id) &&
                                         machineIds.Contains(it.Type!.Machine!.Id))
              .Select(it => it.Id).ToListAsync(ct);

        /// <summary>
        /// Works in three stages: permitted devices, template ids linked to the target state, then
        /// devices blocked by unfinished tasks. A device is permitted when some loaded transition
        /// starts from its current state and the user may make it. For example, with devices 1, 2
        /// and 3, where 1 and 2 sit in a source state the user may leave and 2 also has an open
        /// task whose template is linked to the target state, the result is [1].
        /// </summary>
        protected async Task<List<long>> GetReadyStateDeviceIdsAsync(DbContext dc, ICollection<long> machineIds,
                                                                     ICollection<long> deviceIds,
                                                                     CancellationToken ct)
        {
            var user = await GetUserAsync(dc, ct);
            // With no current user, no device counts as ready and an empty list comes back.
            // GetReadyStateTaskTemplateDeviceIdsAsync throws in the same case.
            if (user == null) return [];

            var transitions = await GetTransitionsAsync(dc, machineIds, ct);

            // Contracts and each Contract are loaded with the devices because the check below
            // passes device.GetActiveContractIds() to CanTransitDevice.
            var devices = await dc.Set<Device>()
                                  .Include(it => it.Contracts)
                                  .ThenInclude(it => it.Contract)
                                  .AsNoTrackingWithIdentityResolution()
                                  .Where(it => deviceIds.Contains(it.Id))
                                  .ToListAsync(ct);

            // Runs in memory over the loaded devices and transitions. A device without a state
            // cannot match, because GetTransitionsAsync keeps only transitions that have a Source.
            var rightIds = devices.Where(device => transitions.Any(transition =>
                                                                       transition.SourceId == device.StateId &&
                                                                       user.CanTransitDevice(transition, device.GetActiveContractIds())))
                                  .GetIdsSet();
            // Returns early so the three task queries below are skipped when nobody can transit.
            if (rightIds.Count == 0) return [];

            // Collects the task set template ids behind the tasks of the action's DeviceIds. The
            // second join keeps only ids that exist as DeviceTaskSetTemplate rows.
            var taskSetTemplateIds = await dc.Set<DeviceTask>()
                                             .Where(it => it.DeviceId.HasValue && DeviceIds.Contains(it.DeviceId.Value))
                                             .Join(
                                                 dc.Set<DeviceTaskSet>().Where(it => it.TaskSetTemplateId.HasValue),
                                                 deviceTask => deviceTask.TaskSetId,
                                                 deviceTaskSet => deviceTaskSet.Id,
                                                 (_, deviceTaskSet) => deviceTaskSet.TaskSetTemplateId!.Value)
                                             .Join(
                                                 dc.Set<DeviceTaskSetTemplate>(),
                                                 taskSetTemplateId => taskSetTemplateId,
                                                 deviceTaskSetTemplate => deviceTaskSetTemplate.Id,
                                                 (_, deviceTaskSetTemplate) => deviceTaskSetTemplate.Id)
                                             .ToHashSetAsync(ct);

            // Finds the task template ids that those task set templates link to the target state
            // through TaskSetEntityStateLink.
            var stateTaskTemplateIds = await
                dc.Set<TaskSetEntityStateLink>().Where(
                      it => it.ScopeStateId == WorkActivity.StateId && it.TaskSetTemplateId.HasValue &&
                            taskSetTemplateIds.Contains(it.TaskSetTemplateId.Value))
                  .SelectMany(it => it.TaskTemplates).Where(it => it.TaskTemplateId.HasValue)
                  .Select(it => it.TaskTemplateId!.Value)
                  .ToHashSetAsync(ct);

            // A device is blocked when one of its tasks is not yet completed, uses a template
            // found above, and belongs to a task set built from a template. Completed tasks never
            // block.
            var blockedDeviceIds = await dc.Set<DeviceTask>()
                                           .Where(it => it.DeviceId.HasValue && DeviceIds.Contains(it.DeviceId.Value) &&
                                                        it.TaskTemplateId.HasValue &&
                                                        stateTaskTemplateIds.Contains(it.TaskTemplateId.Value) &&
                                                        it.Status != Client.TaskStatus.Completed)
                                           .Join(
                                               dc.Set<DeviceTaskSet>().Where(it => it.TaskSetTemplateId.HasValue),
                                               deviceTask => deviceTask.TaskSetId,
                                               deviceTaskSet => deviceTaskSet.Id,
                                               (deviceTask, _) => deviceTask.DeviceId!.Value)
                                           .ToHashSetAsync(ct);

            // Set difference, so each id appears at most once in the result.
            return rightIds.Except(blockedDeviceIds).ToList();
        }

        /// <summary>
        /// Devices whose current state already equals the target state. Devices with no state are
        /// excluded by the HasValue test.
        /// </summary>
        protected async Task<List<long>> GetInStateDeviceIdsAsync(DbContext dc, ICollection<long> deviceIds,
                                                                  CancellationToken ct) => await dc.Set<Device>()
            .Where(it => deviceIds.Contains(it.Id) &&
                         it.StateId.HasValue && it.StateId.Value == WorkActivity.StateId)
            .Select(it => it.Id).ToListAsync(ct);

        /// <summary>
        /// Looks at state update records that are neither undone nor replaced by an undo record. A
        /// record counts when its State is null or the target state, and its Transition is null or
        /// starts from the target state. Each device id is returned once, however many records
        /// match.
        /// </summary>
        protected async Task<List<long>> GetCompletedStateDeviceIdsAsync
            (DbContext dc, ICollection<long> deviceIds, CancellationToken ct) =>
            await dc.Set<DeviceUpdate>().Where(it =>
                                                    deviceIds.Contains(it.Device!.Id) &&
                                                    (it.StateUpdate.State == null ||
                                                     it.StateUpdate.State!.Id == WorkActivity.StateId) &&
                                                    (it.StateUpdate.Transition == null ||
                                                     it.StateUpdate.Transition.Source!.Id == WorkActivity.StateId) &&
                                                    !it.StateUpdate.Undone && it.StateUpdate.UndoneRecord == null)
                    .Select(it => it.Device!.Id).Distinct().ToListAsync(ct);

        /// <summary>
        /// Not-ready means requested, not ready and not completed. For example, with deviceIds
        /// {1,2,3,4}, ready {1} and completed {3}, the result is {2,4}.
        /// </summary>
        protected async Task<List<long>> GetNotReadyStateDeviceIdsAsync(
            DbContext dc,
            ICollection<long> machineIds, ICollection<long> deviceIds,
            CancellationToken ct)
        {
            // Typed as IEnumerable so that LINQ Except is used. Except also yields distinct
            // elements, so a duplicated id in deviceIds appears once in the result.
            IEnumerable<long> initialNotReadyDeviceIds = deviceIds;
            var readyDevices = await GetReadyStateDeviceIdsAsync(dc, machineIds, deviceIds, ct);
            var notReadyDeviceIds = initialNotReadyDeviceIds.Except(readyDevices);
            var completedDevices = await GetCompletedStateDeviceIdsAsync(dc, deviceIds, ct);
            return notReadyDeviceIds.Except(completedDevices).ToList();
        }

        /// <summary>
        /// First finds the task set templates that link the activity's task template to the target
        /// state, then returns the tasks of that template, on DeviceIds, that sit in sets built
        /// from those templates.
        /// </summary>
        protected async Task<IList<long>> GetStateTaskTemplateTaskIdsAsync(DbContext dc, CancellationToken ct)
        {
            var taskSetTemplateIds = await GetTaskSetTemplateIdsForStateTaskTemplateAsync(dc, ct);
            return await GetTaskIdsForStateTaskTemplateAsync(dc, taskSetTemplateIds, ct);
        }
        
        /// <summary>
        /// Tasks of the activity's task template in sets without a task set template, or in any
        /// set when the task template has no state link in the devices' task set templates.
        /// </summary>
        protected async Task<IList<long>> GetNoStateTaskTemplateTaskIdsAsync(DbContext dc, CancellationToken ct)
        {
            // Distinct template ids of the task sets that hold tasks of DeviceIds. Sets without a
            // template are left out here.
            var taskSetTemplateIds = await dc.Set<DeviceTask>()
                                             .Where(it => it.DeviceId.HasValue && DeviceIds.Contains(it.DeviceId.Value))
                                             .Join(
                                                 dc.Set<TaskSet>().Where(it => it.TaskSetTemplateId.HasValue),
                                                 task => task.TaskSetId,
                                                 taskSet => taskSet.Id,
                                                 (task, taskSet) => taskSet.TaskSetTemplateId!.Value)
                                             .Distinct()
                                             .ToListAsync(ct);
            
            // Task templates that have a state link in any of those task set templates. The scope
            // state is not checked here, so a link to any state counts.
            var taskTemplateWithStateLinkIds = await dc.Set<TaskSetEntityStateTaskTemplateLink>()
                                                       .Where(it => it.TaskTemplateId.HasValue)
                                                       .Join(
                                                           dc.Set<TaskSetEntityStateLink>()
                                                             .Where(it => it.TaskSetTemplateId.HasValue &&
                                                                          taskSetTemplateIds.Contains(it.TaskSetTemplateId.Value)),
                                                           stateTemplateLink => stateTemplateLink.TaskSetEntityStateId,
                                                           stateLink => stateLink.Id,
                                                           (stateTemplateLink, _) => stateTemplateLink.TaskTemplateId!.Value)
                                                       .Distinct()
                                                       .ToHashSetAsync(ct);

            // One in-memory flag for the activity's template. It is captured into the next query
            // as a parameter and applies to every task alike.
            var hasStateLink = taskTemplateWithStateLinkIds.Contains(WorkActivity.TaskTemplateId);

            // For example, if the template has a state link, only tasks in sets without a template
            // come back. Otherwise every task of that template on DeviceIds comes back, whatever
            // set it is in.
            return await dc.Set<DeviceTask>()
                           .Where(it => it.DeviceId.HasValue && DeviceIds.Contains(it.DeviceId.Value) &&
                                        it.TaskTemplateId == WorkActivity.TaskTemplateId)
                           .Join(
                               dc.Set<TaskSet>(),
                               task => task.TaskSetId,
                               taskSet => taskSet.Id,
                               (task, taskSet) => new
                               {
                                   TaskId = task.Id,
                                   taskSet.TaskSetTemplateId
                               })
                           .Where(record => !record.TaskSetTemplateId.HasValue || !hasStateLink)
                           .Select(it => it.TaskId)
                           .ToListAsync(ct);
        }
        
        /// <summary>
        /// Static form for explicit device and template sets. Unlike the instance form, it decides
        /// per task template rather than with one flag. For example, with templates {7,8} where
        /// only 7 has a state link, tasks of 8 come back from every set, while tasks of 7 come back
        /// only from sets without a template.
        /// </summary>
        protected static async Task<IList<long>> GetNoStateTaskTemplateTaskIdsAsync(DbContext dc,
                                                                                   ISet<long> deviceIds,
                                                                                   ISet<long> taskTemplateIds,
                                                                                   CancellationToken ct) { 
            // Here the projection keeps TaskSetTemplateId nullable, but the earlier filter
            // guarantees it has a value.
            var taskSetTemplateIds = await dc.Set<DeviceTask>()
                                             .Where(it => it.DeviceId.HasValue && deviceIds.Contains(it.DeviceId.Value))
                                             .Join(
                                                 dc.Set<TaskSet>().Where(it => it.TaskSetTemplateId.HasValue),
                                                 deviceTask => deviceTask.TaskSetId,
                                                 taskSet => taskSet.Id, (_, taskSet) => taskSet.TaskSetTemplateId)
                                             .Distinct()
                                             .ToListAsync(ct);

            // Same lookup as in the instance form: task templates with a state link, of any state,
            // in the devices' task set templates.
            var taskTemplateWithStateLinkIds = await dc.Set<TaskSetEntityStateTaskTemplateLink>()
                                                       .Where(it => it.TaskTemplateId.HasValue)
                                                       .Join(
                                                           dc.Set<TaskSetEntityStateLink>()
                                                             .Where(it => it.TaskSetTemplateId.HasValue &&
                                                                          taskSetTemplateIds.Contains(it.TaskSetTemplateId.Value)),
                                                           stateTemplateLink => stateTemplateLink.TaskSetEntityStateId,
                                                           stateLink => stateLink.Id,
                                                           (stateTemplateLink, _) => stateTemplateLink.TaskTemplateId!.Value)
                                                       .Distinct()
                                                       .ToHashSetAsync(ct);
            
            // Joins each task to its set so the filter below can see whether the set came from a
            // template. Tasks without a task template are removed first, which keeps the Value
            // access in the filter safe.
            return await dc.Set<DeviceTask>()
                           .Where(it => it.DeviceId.HasValue && deviceIds.Contains(it.DeviceId.Value) &&
                                        it.TaskTemplateId.HasValue &&
                                        taskTemplateIds.Contains(it.TaskTemplateId.Value))
                           .Join(
                               dc.Set<TaskSet>(), deviceTask => deviceTask.TaskSetId, taskSet => taskSet.Id,
                               (task, taskSet) => new
                               {
                                   TaskId = task.Id,
                                   task.TaskTemplateId,
                                   taskSet.TaskSetTemplateId
                               })
                           .Where(it => !it.TaskSetTemplateId.HasValue ||
                                        !taskTemplateWithStateLinkIds.Contains(it.TaskTemplateId!.Value))
                           .Select(it => it.TaskId)
                           .ToListAsync(ct);
        }

        /// <summary>
        /// Transitions into the target state on the given machines that are enabled, are not undo
        /// transitions and have a source. Source and Permission are loaded because callers compare
        /// the source with the device state and pass each transition to CanTransitDevice. The cast
        /// lets StateId be compared with the nullable TargetId.
        /// </summary>
        private Task<List<DeviceMachineTransition>>
            GetTransitionsAsync(DbContext dc, ICollection<long> machineIds, CancellationToken ct) => dc
           .Set<DeviceMachineTransition>()
           .Include(it => it.Source)
           .Include(it => it.Permission)
           .AsNoTrackingWithIdentityResolution()
           .Where(it => it.MachineId != null && machineIds.Contains(it.MachineId.Value) && !it.Disabled && !it.Undo &&
                        it.TargetId == (long?)WorkActivity.StateId && it.Source != null)
           .ToListAsync(ct);

        /// <summary>
        /// Task set template ids in which the activity's task template is linked to the target
        /// state. There is no Distinct, so ids may repeat, which does no harm since the list is
        /// only used with Contains.
        /// </summary>
        private Task<List<long>> GetTaskSetTemplateIdsForStateTaskTemplateAsync(DbContext dc, CancellationToken ct) =>
            dc
               .Set<TaskSetEntityStateTaskTemplateLink>()
               .Where(it => it.TaskTemplateId == WorkActivity.TaskTemplateId)
               .Join(
                   dc.Set<TaskSetEntityStateLink>()
                     .Where(it => it.ScopeStateId == WorkActivity.StateId && it.TaskSetTemplateId.HasValue),
                   stateTemplateLink => stateTemplateLink.TaskSetEntityStateId, stateLink => stateLink.Id,
                   (stateTemplateLink, stateLink) => stateLink.TaskSetTemplateId!.Value)
               .ToListAsync(ct);

        /// <summary>
        /// In SQL a task set with no template does not match the IN filter, so only sets built from
        /// the listed templates contribute. An empty list yields no tasks.
        /// </summary>
        private Task<List<long>> GetTaskIdsForStateTaskTemplateAsync(DbContext dc, ICollection<long> taskSetTemplateIds,
                                                                     CancellationToken ct) => dc
           .Set<DeviceTask>()
           .Where(it => it.DeviceId.HasValue && DeviceIds.Contains(it.DeviceId!.Value) &&
                        it.TaskTemplateId == WorkActivity.TaskTemplateId)
           .Join(dc.Set<TaskSet>().Where(it => taskSetTemplateIds.Contains(it.TaskSetTemplateId!.Value)),
                 task => task.TaskSetId, taskSet => taskSet.Id,
                 (task, _) => task.Id)
           .ToListAsync(ct);
        
        /// <summary>
        /// Shared by the status wrappers below. It returns the distinct ids of devices that own one
        /// of the tasks with exactly the given status. With requireEffectiveTime set, a task also
        /// needs a Completed timestamp.
        /// </summary>
        private static Task<List<long>> GetDeviceTaskDeviceIdsAsync(DbContext dc,
                                                                       ICollection<long> taskIds, Client.TaskStatus status,
                                                                       bool requireEffectiveTime = false,
                                                                       CancellationToken ct = default) => dc
           .Set<DeviceTask>()
           .Where(it => it.DeviceId != null && taskIds.Contains(it.Id) && it.Status == status &&
                        (!requireEffectiveTime || it.Completed.HasValue))
           .Select(it => it.DeviceId!.Value)
           .Distinct()
           .ToListAsync(ct);

        /// <summary>
        /// Every device that owns any of the tasks, whatever the task's status.
        /// </summary>
        protected static async Task<List<long>> GetAllTaskTemplateDeviceIdsAsync
            (DbContext dc, ICollection<long> taskIds, CancellationToken ct) =>
            await dc.Set<DeviceTask>().Where(it => it.DeviceId.HasValue && taskIds.Contains(it.Id))
                    .Select(it => it.DeviceId!.Value).Distinct().ToListAsync(ct);

        /// <summary>
        /// A device qualifies when it owns an Open task from taskIds, the user may move it into the
        /// target state by a loaded transition, and it has no unfinished task whose template is a
        /// precondition of the activity's template in that state.
        /// </summary>
        protected async Task<List<long>> GetReadyStateTaskTemplateDeviceIdsAsync(DbContext dc, ICollection<long> taskIds,
                                                                                 CancellationToken ct)
        {
            // Templates that must be finished before the activity's template, in the target
            // state's link.
            var preconditionTemplateIdSet = await dc.Set<TaskSetEntityStateTaskTemplateLink>()
                                                    .Where(it => it.TaskSetEntityState!.ScopeState!.Id == WorkActivity.StateId &&
                                                                 it.TaskTemplate!.Id == WorkActivity.TaskTemplateId)
                                                    .SelectMany(it => it.Preconditions)
                                                    .Select(it => it.PrecedingTaskTemplate!.Id)
                                                    .ToHashSetAsync(ct);

            // Loads every unfinished templated task of DeviceIds into memory, so the precondition
            // check below runs without more queries.
            var openDeviceTasks = await dc.Set<DeviceTask>()
                                          .Where(it => it.DeviceId.HasValue && it.TaskTemplateId.HasValue &&
                                                       DeviceIds.Contains(it.DeviceId.Value) &&
                                                       it.Status != Client.TaskStatus.Completed)
                                          .AsNoTrackingWithIdentityResolution()
                                          .ToListAsync(ct);
            // Read below with TryGetValue, and its values are passed to Overlaps, so it maps each
            // device id to the template ids of its unfinished tasks.
            var openDeviceTaskTemplateIds = CollectionMemoryHelper.GroupToLists(openDeviceTasks,
                                                                                it => it.DeviceId!.Value,
                                                                                it => it.TaskTemplateId!.Value);

            // Uses the same machine and transition filter as the state buckets. Here a missing
            // user throws InvalidOperationException instead of producing an empty result.
            var machineIds = await GetMachineIdsForStateAsync(dc, ct);
            var transitions = await GetTransitionsAsync(dc, machineIds, ct);
            var user = await GetUserAsync(dc, ct) ?? throw new InvalidOperationException();

            // A device with several Open tasks in taskIds appears several times. The Distinct over
            // ids at the end leaves one entry.
            var devices = await dc.Set<DeviceTask>()
                                  .Include(it => it.Device!.Contracts)
                                  .ThenInclude(it => it.Contract)
                                  .Where(it => taskIds.Contains(it.Id) && it.Status == Client.TaskStatus.Open)
                                  .Select(it => it.Device!)
                                  .AsNoTrackingWithIdentityResolution()
                                  .ToListAsync(ct);

            // For example, with preconditions {A}, a device with unfinished templates {A,B} is
            // excluded because the sets overlap. A device with none, or only {B}, stays if the
            // transition and permission check passes.
            return devices.Where(it => transitions.Any(t => t.Source?.Id == it.StateId &&
                                                            user.CanTransitDevice(t, it.GetActiveContractIds())) &&
                                       (!openDeviceTaskTemplateIds.TryGetValue(it.Id, out var ids) ||
                                        !preconditionTemplateIdSet.Overlaps(ids)))
                          .GetIds().Distinct().ToList();
        }

        /// <summary>
        /// A device is in the task state when its most recent completed task is one of taskIds and
        /// was completed after its last effective state change. For example, completion at time 9
        /// with the last transition at 7 qualifies, but a transition at 11 does not. A null
        /// deviceIds applies no extra device filter.
        /// </summary>
        protected static async Task<List<long>>
            GetInTaskStateTaskTemplateDeviceIdsAsync(DbContext dc, ICollection<long> taskIds, ICollection<long>? deviceIds = null, CancellationToken ct = default) {
            var allDeviceIds = await GetAllTaskTemplateDeviceIdsAsync(dc, taskIds, ct);
            // None of the tasks belong to a device, so there is nothing to compare.
            if (allDeviceIds.Count == 0) return [];

            var lastCompletedDeviceTasks = await GetLastCompletedDeviceTasksAsync(dc, allDeviceIds, ct);
            // No device has a completed task with a timestamp, so no device can qualify.
            if (lastCompletedDeviceTasks.Count == 0) return [];

            // A device missing from this map has never had a surviving state change, and the check
            // below lets it pass.
            var lastTransitionedDeviceDates = await GetLastTransitionedDeviceDatesAsync(dc, allDeviceIds, ct);

            // Completed tasks from taskIds with their device, optionally limited to deviceIds.
            var completedDeviceTasks = await dc.Set<DeviceTask>()
                                               .Where(it => taskIds.Contains(it.Id) &&
                                                            it.Status == Client.TaskStatus.Completed &&
                                                            it.DeviceId.HasValue &&
                                                            (deviceIds == null || deviceIds.Contains(it.DeviceId.Value)))
                                               .Select(it => new { TaskId = it.Id, DeviceId = it.DeviceId!.Value })
                                               .ToListAsync(ct);

            // Matching by TaskId means a later completed task of another template takes the device
            // out of this bucket.
            return completedDeviceTasks.Where(it => lastCompletedDeviceTasks.TryGetValue(it.DeviceId, out var lastCompleted) &&
                                                    lastCompleted.TaskId == it.TaskId &&
                                                    (!lastTransitionedDeviceDates.TryGetValue(it.DeviceId, out var lastTransitioned) ||
                                                     lastTransitioned < lastCompleted.Completed))
                                       .Select(it => it.DeviceId).Distinct().ToList();
        }
        
        /// <summary>
        /// Open tasks count as not started.
        /// </summary>
        protected static Task<List<long>> GetNotStartedStateTaskTemplateDeviceIdsAsync
            (DbContext dc, ICollection<long> taskIds, CancellationToken ct) =>
            GetDeviceTaskDeviceIdsAsync(dc, taskIds, Client.TaskStatus.Open, ct: ct);

        /// <summary>
        /// Devices that own an InProgress task from the list.
        /// </summary>
        protected static Task<List<long>> GetInProgressStateTaskTemplateDeviceIdsAsync
            (DbContext dc, ICollection<long> taskIds, CancellationToken ct) =>
            GetDeviceTaskDeviceIdsAsync(dc, taskIds, Client.TaskStatus.InProgress, ct: ct);

        /// <summary>
        /// Devices that own a Paused task from the list.
        /// </summary>
        protected static Task<List<long>> GetPausedStateTaskTemplateDeviceIdsAsync
            (DbContext dc, ICollection<long> taskIds, CancellationToken ct) =>
            GetDeviceTaskDeviceIdsAsync(dc, taskIds, Client.TaskStatus.Paused, ct: ct);

        /// <summary>
        /// Completed also needs a Completed timestamp, so a task marked completed without a time is
        /// not counted.
        /// </summary>
        protected static Task<List<long>> GetCompletedStateTaskTemplateDeviceIdsAsync
            (DbContext dc, ICollection<long> taskIds, CancellationToken ct) =>
            GetDeviceTaskDeviceIdsAsync(dc, taskIds, Client.TaskStatus.Completed, true, ct);
        /// <summary>
        /// Skipped maps to the UnableToPerform status.
        /// </summary>
        protected static Task<List<long>> GetSkippedStateTaskTemplateDeviceIdsAsync
            (DbContext dc, ICollection<long> taskIds, CancellationToken ct) =>
            GetDeviceTaskDeviceIdsAsync(dc, taskIds, Client.TaskStatus.UnableToPerform, ct: ct);

        /// <summary>
        /// Per device, the completed task with the latest Completed time. If two tasks share that
        /// time, MaxBy keeps the first one it meets.
        /// </summary>
        protected static async Task<Dictionary<long, LastCompletedDeviceTaskModel>> GetLastCompletedDeviceTasksAsync
            (DbContext dc, ICollection<long> deviceIds, CancellationToken ct) =>
            await dc.Set<DeviceTask>()
                    .Where(it => it.DeviceId.HasValue && deviceIds.Contains(it.DeviceId.Value) &&
                                 it.Status == Client.TaskStatus.Completed && it.Completed.HasValue)
                    .Select(it => new LastCompletedDeviceTaskModel
                    {
                        DeviceId = it.DeviceId!.Value,
                        TaskId = it.Id,
                        Completed = it.Completed!.Value
                    })
                    .GroupBy(it => it.DeviceId)
                    .ToDictionaryAsync(it => it.Key, it => it.MaxBy(t => t.Completed)!, ct);

        /// <summary>
        /// Per device, the latest EffectiveTime among updates whose state record is not undone and
        /// has no undo record. Updates without an EffectiveTime are ignored, so the values are
        /// never null.
        /// </summary>
        protected static async Task<Dictionary<long, DateTime?>> GetLastTransitionedDeviceDatesAsync
            (DbContext dc, ICollection<long> deviceIds, CancellationToken ct) =>
            await dc.Set<DeviceUpdate>()
                    .Where(it => it.DeviceId.HasValue && deviceIds.Contains(it.DeviceId.Value) && it.EffectiveTime.HasValue)
                    .Join(dc.Set<DeviceStateUpdateRecord>().Where(it => !it.Undone && !it.UndoneRecordId.HasValue),
                          du => du.StateUpdateId,
                          su => su.Id, (du, su) => new
                          {
                              du.DeviceId,
                              du.EffectiveTime
                          })
                    .GroupBy(it => it.DeviceId!.Value)
                    .ToDictionaryAsync(it => it.Key, it => it.MaxBy(x => x.EffectiveTime)!.EffectiveTime, ct);

        /// <summary>
        /// Passes the flags straight to GetColorsAndDescriptionsAsync and keeps only the first
        /// tuple item of each value, under the same keys.
        /// </summary>
        protected async Task<IDictionary<long, int>> GetColorsForAllAsync(DbContext dc, ICollection<Device> devices,
                                                                          bool forceLastCompletedTask = false,
                                                                          bool includeStatusUpdates = true,
                                                                          CancellationToken ct = default) =>
            (await GetColorsAndDescriptionsAsync(dc, devices, forceLastCompletedTask, includeStatusUpdates, ct))
           .ToDictionary(it => it.Key, it => it.Value.Item1);
    }
}
