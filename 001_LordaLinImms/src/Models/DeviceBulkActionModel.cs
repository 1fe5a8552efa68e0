/*
 * Builds the per-device exceptions, the shared custom-field form and the task-precondition summary
 * for one bulk action over a set of devices. The action runs in one of three modes, chosen from
 * the base-class selections: working on a task template (SelectedTaskTemplateId), running a named
 * state transition (SelectedTransitionName), or a plain field update. The caller fills the
 * init-only inputs, which are keyed by device id. BuildExceptions then resets EntityIdsToUpdate
 * and ExceptionModels, and the custom-field and precondition builders read EntityIdsToUpdate as
 * that step left it. For bulk fields, each device's values are bucketed by an exact comparison
 * key, so that only values found on every device are shown as shared. In transition mode, choice
 * conditions are followed recursively to decide whether a required field can still apply or become
 * satisfiable in the bulk form.
 */
using LordaLin.Imms.Actions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models.Validators;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Security.Cryptography;
using System.Text;

namespace LordaLin.Imms.Models;

public sealed class DeviceBulkActionModel : BaseBulkActionModel {
    /// <summary>
    /// Result of following a field's choice conditions. Satisfied means there are no conditions or
    /// every source already matches. CanBecomeSatisfied means at least one unmatched source is
    /// editable in the bulk form. Inapplicable means some source cannot match. Invalid means a
    /// condition or source could not be resolved, or the chain loops back on itself.
    /// GetChoiceConditionReadiness ranks them Invalid, then Inapplicable, then the other two.
    /// </summary>
    private enum ChoiceConditionReadiness {
        Satisfied,
        CanBecomeSatisfied,
        Inapplicable,
        Invalid
    }

    /// <summary>
    /// Hashable key used only to narrow the candidates before the slower value comparer runs.
    /// Values with a different datatype, deleted flag or payload land in different buckets. The
    /// payload is compared with object.Equals, so boxed longs, tick counts, strings and choice
    /// objects each use their own Equals.
    /// </summary>
    private readonly struct BulkCustomFieldValueKey : IEquatable<BulkCustomFieldValueKey> {
        private readonly EavDatatype? datatype;
        private readonly bool isDeleted;
        private readonly object? value;

        public BulkCustomFieldValueKey(EavDatatype? datatype, bool isDeleted, object? value) {
            this.datatype = datatype;
            this.isDeleted = isDeleted;
            this.value = value;
        }

        public bool Equals(BulkCustomFieldValueKey other)
            => datatype == other.datatype && isDeleted == other.isDeleted && object.Equals(value, other.value);

        public override bool Equals(object? obj)
            => obj is BulkCustomFieldValueKey other && Equals(other);

        /// <summary>
        /// Combines the same three parts that Equals compares, so equal keys always hash alike,
        /// which the Dictionary in BulkCustomFieldValueSet depends on.
        /// </summary>
        public override int GetHashCode()
            => HashCode.Combine(datatype, isDeleted, value);
    }

    /// <summary>
    /// Outcome of comparing one attribute's values across devices. Values holds the values common
    /// to all devices. DifferentValuesDetected is true when some device lacks values or the devices
    /// disagree. AllValuesAreDifferent is true only when they disagree and every device has at
    /// least one value.
    /// </summary>
    private sealed record BulkCustomFieldValueComparison(
        List<CustomFieldValue> Values,
        bool DifferentValuesDetected,
        bool AllValuesAreDifferent
    );

    /// <summary>
    /// One device's values for a single attribute, indexed for membership tests. Values that get an
    /// exact key are stored in per-key buckets. The rest go to a flat list that is scanned
    /// linearly.
    /// </summary>
    private sealed class BulkCustomFieldValueSet {
        private readonly Dictionary<BulkCustomFieldValueKey, List<CustomFieldValue>> valuesByKey = new();
        private readonly List<CustomFieldValue> valuesWithoutExactKey = new();

        public BulkCustomFieldValueSet(IList<CustomFieldValue> values) {
            Values = values;
            Count = values.Count;

            // Duplicates are kept, not collapsed: two identical strings share one bucket and both
            // stay in it. Count is the full input size, which HasDifferentValues compares to catch
            // differences in multiplicity.
            foreach (var value in values) {
                if (TryCreateExactBulkComparisonKey(value, out var key)) {
                    if (!valuesByKey.TryGetValue(key, out var valueKeyGroup)) {
                        valueKeyGroup = new();
                        valuesByKey[key] = valueKeyGroup;
                    }

                    valueKeyGroup.Add(value);
                } else {
                    valuesWithoutExactKey.Add(value);
                }
            }
        }

        public int Count { get; }

        public IList<CustomFieldValue> Values { get; }

        /// <summary>
        /// The key only narrows the search; CustomFieldValueEqualityComparer still gives the final
        /// answer. A keyed value is searched only within its own bucket and an unkeyed value only
        /// within the unkeyed list, so a keyed value and an unkeyed value are not compared against
        /// each other here.
        /// </summary>
        public bool ContainsEquivalentValue(CustomFieldValue value) {
            if (TryCreateExactBulkComparisonKey(value, out var key))
                return valuesByKey.TryGetValue(key, out var exactMatches)
                    && exactMatches.Any(candidate => CustomFieldValidator.CustomFieldValueEqualityComparer.Instance.Equals(value, candidate));

            return valuesWithoutExactKey.Any(candidate => CustomFieldValidator.CustomFieldValueEqualityComparer.Instance.Equals(value, candidate));
        }
    }

    private readonly LordaLin.Imms.Utilities.IFileManager fileManager;
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IHasUserSession hasUserSession;
    private readonly Microsoft.Extensions.Logging.ILogger logger;
    /// <summary>
    /// Device ids already given a component-compliance exception by
    /// BuildTransitionStatusDependencyExceptionsAsync. Each BuildExceptions call clears it, so a
    /// rebuild checks those devices again.
    /// </summary>
    private readonly HashSet<long> statusDependencyExceptionEntityIds = new();
    /// <summary>
    /// Backing field for the lazily built lookup below. It stays null until
    /// TaskSetTaskTemplateLinkLookup is first read.
    /// </summary>
    private ILookup<(long? TaskTemplateId, long? EntityStateId), TaskSetEntityStateTaskTemplateLink>? taskSetTaskTemplateLinkLookup;

    public DeviceBulkActionModel(
        IFileManager fileManager,
        IDataActionExecutor dataActionExecutor,
        IHasUserSession hasUserSession
    ) {
        // The three injected services are required and fail fast on null. The logger comes from
        // the static Logging helper instead.
        this.fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));

        logger = Logging.GetLogger<DeviceBulkActionModel>();
    }

    /// <summary>
    /// Devices in the bulk selection. The dictionaries below are keyed by device id and treat a
    /// missing key as empty through GetValueOrDefault, so a device with no entry simply contributes
    /// nothing.
    /// </summary>
    public ICollection<Device> Devices { get; init; } = null!;
    public Dictionary<long, ICollection<DeviceTypeAttribute>> DeviceTypeAttributes { get; init; } = null!;
    public Dictionary<long, ICollection<long>> DeviceAttributeIds { get; init; } = null!;
    public Dictionary<long, ICollection<long>> DeviceRequiredAttributeIds { get; init; } = null!;

    public ICollection<DeviceStateUpdateRecord> DeviceStateUpdates { get; init; } = null!;
    public ICollection<DeviceStateMachine> StateMachines { get; init; } = null!;
    public ICollection<DeviceMachineTransition> Transitions { get; init; } = null!;
    public ICollection<long> AssetRequiredTransitionIds { get; init; } = null!;
    public Dictionary<long, ICollection<DeviceMachineTransition>> DeviceTransitions { get; init; } = null!;
    /// <summary>
    /// Nested maps: device id, then transition id, then attribute ids. The task-template maps
    /// further down follow the same shape, with task template id as the inner key.
    /// </summary>
    public Dictionary<long, Dictionary<long, ICollection<long>>> DeviceTransitionAttributeIds { get; init; } = null!;
    public Dictionary<long, Dictionary<long, ICollection<long>>> DeviceTransitionRequiredAttributeIds { get; init; } = null!;
    /// <summary>
    /// Keyed by task template id and read only in UpdatePrecedingTaskTemplateModels. Any form type
    /// other than None produces the form-required warning, ahead of the other checks.
    /// </summary>
    public Dictionary<long, WorkFormType> TaskTemplateFormTypeDictionary = new();

    public ICollection<TaskSetEntityStateTaskTemplateLink> TaskSetTaskTemplateLinks { get; init; } = null!;
    /// <summary>
    /// Built from TaskSetTaskTemplateLinks on first access and cached, so the links must be set
    /// before any exception or precondition is built. Every caller indexes it with (TaskTemplateId,
    /// TaskSet.TaskSetTemplateId). A missing key yields an empty sequence, so callers index it
    /// without checking first.
    /// </summary>
    private ILookup<(long? TaskTemplateId, long? EntityStateId), TaskSetEntityStateTaskTemplateLink> TaskSetTaskTemplateLinkLookup
        => taskSetTaskTemplateLinkLookup ??= TaskSetTaskTemplateLinks.ToTaskStateLookup();
    public Dictionary<long, ICollection<DeviceTaskTemplate>> DeviceTaskTemplates { get; init; } = null!;
    public Dictionary<long, ICollection<DeviceTaskTemplate>> DeviceAvailableTaskTemplates { get; init; } = null!;
    public Dictionary<long, Dictionary<long, ICollection<long>>> DeviceTaskTemplateAttributeIds { get; init; } = null!;
    public Dictionary<long, Dictionary<long, ICollection<long>>> DeviceTaskTemplateRequiredAttributeIds { get; init; } = null!;
    public Dictionary<long, Dictionary<long, ICollection<long>>> DeviceTaskTemplateIncompletePrecedingTaskIds { get; init; } = null!;
    public Dictionary<long, ICollection<TaskSetEntityStateTaskTemplateLink>> DeviceOptionalTaskSetTemplateLinks { get; init; } = null!;
    public Dictionary<long, ICollection<DeviceTask>> DeviceTasks { get; init; } = null!;
    public ICollection<long> RestrictedAttributeIds { get; init; } = null!;
    /// <summary>
    /// Together with DeviceNotPermittedAttributesWithValuesIds, this excuses required attributes: a
    /// required attribute that already has a value on the device, or is listed as not permitted
    /// with values, never blocks that device in any mode.
    /// </summary>
    public Dictionary<long, ICollection<long>> DeviceExistingCustomFieldAttributeIds { get; init; } = null!;
    public Dictionary<long, ICollection<long>> DeviceNotPermittedAttributesWithValuesIds { get; init; } = null!;


    public override void Dispose() {
        // TaskPreconditionsModel may never have been built, since it is only set when at least one
        // preceding task was found, so it is disposed conditionally.
        TaskPreconditionsModel?.Dispose();
        base.Dispose();
    }

    /// <summary>
    /// Mode priority is task template, then transition name, then plain update. Each branch
    /// replaces both ExceptionModels and EntityIdsToUpdate wholesale, so earlier results do not
    /// survive a rebuild.
    /// </summary>
    protected override void BuildExceptions() {
        // Cleared before rebuilding, because ExceptionModels is about to be replaced and any
        // component exceptions recorded earlier will be gone.
        statusDependencyExceptionEntityIds.Clear();

        if (SelectedTaskTemplateId.HasValue)
            BuildExceptionsForTaskTemplate(SelectedTaskTemplateId.Value);
        else if (SelectedTransitionName != null)
            BuildExceptionsForTransitionName(SelectedTransitionName);
        else
            BuildExceptionsForUpdate();
    }

    /// <summary>
    /// Second pass for transition mode only: it checks the database for devices whose components
    /// block the selected transition. It covers devices that are still selected and not yet
    /// flagged, and it does nothing in the other modes or when the selection is empty. Matching
    /// devices get a component exception but stay in EntityIdsToUpdate.
    /// </summary>
    public async Task BuildTransitionStatusDependencyExceptionsAsync(
        CancellationToken ct = default
    ) {
        if (SelectedTransitionName == null || EntityIdsToUpdate.Count == 0)
            return;

        // Candidates are resolved in memory before the data context opens, so the database lambda
        // only walks a prepared list. A device whose transitions lack the selected name is dropped
        // here.
        var candidates = Devices
            .Where(device => EntityIdsToUpdate.Contains(device.Id) && !statusDependencyExceptionEntityIds.Contains(device.Id))
            .Select(device => new {
                Device = device,
                Transition = DeviceTransitions
                    .GetValueOrDefault(device.Id)?
                    .FirstOrDefault(transition => transition.Name == SelectedTransitionName)
            })
            .Where(it => it.Transition != null)
            .ToList();

        if (candidates.Count == 0)
            return;

        // Devices are checked one after another inside the same data context and cancellation
        // token. A device with no noncompliant components produces no entry.
        var exceptions = await dataActionExecutor.Run(
            async (DataContext dc, CancellationToken ct) => {
                var result = new List<ExceptionModel>();

                foreach (var candidate in candidates) {
                    var noncompliantComponents = await DeviceTransitionComponentsValidator.GetNoncompliantComponentNamesAsync(
                        dc,
                        candidate.Device.Id,
                        candidate.Transition!.Id,
                        ct
                    );

                    if (noncompliantComponents.Count == 0)
                        continue;

                    result.Add(new ExceptionModel {
                        EntityId = candidate.Device.Id,
                        Message = DeviceTransitionComponentsValidator.CreateErrorMessage(noncompliantComponents)
                    });
                }
                return result;
            },
            ct
        );
        if (exceptions.Count == 0)
            return;

        // ExceptionModels can still be null if BuildExceptions has not run, so it is created
        // before appending.
        ExceptionModels ??= new List<ExceptionModel>();

        foreach (var exception in exceptions) {
            // Add returns false for an id already recorded, so an id that appears twice in the
            // result is handled only once.
            if (!statusDependencyExceptionEntityIds.Add(exception.EntityId))
                continue;

            // Any earlier exception for the same device, for example the overridable
            // incomplete-task exception from the transition pass, is removed. That leaves the
            // component exception as the only one shown for that device.
            ExceptionModels = ExceptionModels
                .Where(it => it.EntityId != exception.EntityId)
                .ToList();

            ExceptionModels.Add(exception);
        }
    }

    /// <summary>
    /// Uses the same mode priority as BuildExceptions, so the form matches the exceptions built for
    /// the same selection.
    /// </summary>
    public override Task BuildCustomFieldAttributesAsync() {
        if (SelectedTaskTemplateId.HasValue)
            return BuildCustomFieldAttributesForTaskTemplate(SelectedTaskTemplateId.Value);
        
        if (SelectedTransitionName == null)
            return BuildCustomFieldAttributesForUpdate();

        return BuildCustomFieldAttributesForTransitionName(SelectedTransitionName);
    }

    /// <summary>
    /// The transition name is checked first here. With neither a transition nor a template
    /// selected, nothing is built and TaskPreconditionsModel keeps whatever it held.
    /// </summary>
    public override async Task BuildTaskPreconditionsAsync(CancellationToken ct = default) {
        if (SelectedTransitionName != null)
            await BuildTaskPreconditionsAsync(SelectedTransitionName, ct);
        else if (SelectedTaskTemplateId.HasValue) {
            await BuildTaskPreconditionsAsync(SelectedTaskTemplateId.Value, ct);
        }
    }

    /// <summary>
    /// Different devices can reach different states under the same transition name, so all targets
    /// across the selected devices are collected. The HashSet removes duplicates by EntityState
    /// equality, and the result is sorted by Order and then Name. Outside transition mode the
    /// result is empty.
    /// </summary>
    public override IList<EntityState> GetTargetStates() {
        if (SelectedTransitionName == null)
            return Array.Empty<EntityState>();

        var states = new HashSet<EntityState>();
        foreach (var id in EntityIdsToUpdate) {
            if (!DeviceTransitions.TryGetValue(id, out var transitions))
                continue;

            states.UnionWith(transitions
                .Where(it => it.Name == SelectedTransitionName)
                .Select(it => it.Target));
        }

        return states
            .OrderBy(it => it.Order)
            .ThenBy(it => it.Name)
            .ToList();
    }

    /// <summary>
    /// First restricts the selection to devices whose available templates include id, then checks
    /// each device in name order and records at most one exception per device. Unlike transition
    /// mode, a device that fails stays in EntityIdsToUpdate; only ExceptionModels records it.
    /// </summary>
    private void BuildExceptionsForTaskTemplate(long id) {
        var exceptionModels = new List<ExceptionModel>();

        EntityIdsToUpdate = DeviceAvailableTaskTemplates
            .Where(item => item.Value.Any(taskTemplate => taskTemplate.Id == id))
            .Select(it => it.Key)
            .ToHashSet();

        // These lookups are built once here and passed into GetTaskWarnings, so they are not
        // rebuilt for every device.
        var transitionsByMachineAndSource = Transitions
            .ToLookup(it => (it.MachineId, it.SourceId));

        var stateUpdatesByDevice = DeviceStateUpdates
            .ToLookup(it => it.DeviceId);

        // TryAdd keeps the first machine for a repeated id; ToDictionary would throw instead.
        var stateMachinesById = new Dictionary<long, DeviceStateMachine>();
        foreach (var stateMachine in StateMachines)
            stateMachinesById.TryAdd(stateMachine.Id, stateMachine);

        var updatedDevices = Devices
            .Where(it => EntityIdsToUpdate.Contains(it.Id))
            .OrderBy(it => it.Name);

        foreach (var device in updatedDevices) {
            // A device with no entry in DeviceTasks skips every check below and gets no exception.
            if (!DeviceTasks.TryGetValue(device.Id, out var allTasks))
                continue;
            
            // The optional-task check comes first, so a device that lacks a service request for an
            // optional template reports that, even if its task is also completed or restricted.
            var optionalTaskExceptionModel = GetExceptionForOptionalTask(id, device, allTasks);
            if (optionalTaskExceptionModel != null) {
                exceptionModels.Add(optionalTaskExceptionModel);
                continue;
            }

            var taskTemplate = DeviceTaskTemplates.GetValueOrDefault(device.Id)?
                .FirstOrDefault(it => it.Id == id);
            if (taskTemplate == null)
                continue;

            // Only tasks created from this template count. A device whose template is known but
            // has no such tasks passes the completed check (it returns null for an empty set) and
            // is skipped at the next step.
            var taskTemplateTasks = allTasks.Where(it => it.TaskTemplateId == id)
                .ToHashSet();

            var completedTaskExceptionModel = GetExceptionForCompletedTask(taskTemplate, device, taskTemplateTasks);
            if (completedTaskExceptionModel != null) {
                exceptionModels.Add(completedTaskExceptionModel);
                continue;
            }

            if (taskTemplateTasks.Count == 0)
                continue;

            var task = taskTemplateTasks
                .FirstOrDefault(it => !it.IsCompleted);
            if (task == null) {
                exceptionModels.Add(
                    new() {
                        EntityId = device.Id,
                        Message = string.Format(AppResources.DeviceTaskNameIsNotAvailable, device.ResolveName, taskTemplate.Name)
                    }
                );
                continue;
            }

            // Checked against the first incomplete task of the template only; other incomplete
            // tasks of the same template are not examined.
            var missingPermissionExceptionModel = GetExceptionForMissingTaskUpdatePermission(taskTemplate, device, task);
            if (missingPermissionExceptionModel != null) {
                exceptionModels.Add(missingPermissionExceptionModel);
                continue;
            }

            var deviceExistingCustomFieldAttributeIds = DeviceExistingCustomFieldAttributeIds.GetValueOrDefault(device.Id)
                ?? new List<long>();
            var deviceNotPermittedAttributeIds = DeviceNotPermittedAttributesWithValuesIds.GetValueOrDefault(device.Id)
                ?? new List<long>();
            var requiredAttributeIds = DeviceTaskTemplateRequiredAttributeIds
                .GetValueOrDefault(device.Id)?
                .GetValueOrDefault(taskTemplate.Id)
                ?? new List<long>();

            // A required attribute blocks the device only when it is restricted for this user, has
            // no existing value on the device, and is not in the device's
            // not-permitted-with-values list. Example: required {3,7}, restricted {7}, existing
            // {}: attribute 7 blocks. If 7 already had a value, nothing would block.
            if (requiredAttributeIds.Any(attributeId => RestrictedAttributeIds.Contains(attributeId) && !deviceExistingCustomFieldAttributeIds.Contains(attributeId) && !deviceNotPermittedAttributeIds.Contains(attributeId))) {
                exceptionModels.Add(
                    new() {
                        EntityId = device.Id,
                        Message = $"{device.ResolveName} task {taskTemplate.Name} cannot be worked on because it has permission restricted fields"
                    }
                );
                continue;
            }

            // Milestone and predecessor problems are collected last. They are overridable and
            // joined into one message, unlike the earlier hard stops.
            var taskWarnings = GetTaskWarnings(taskTemplate, device, allTasks, task, transitionsByMachineAndSource, stateUpdatesByDevice, stateMachinesById);
            if (taskWarnings.Count > 0) {
                exceptionModels.Add(
                    new() {
                        EntityId = device.Id,
                        Message = $"{string.Format(AppResources.DeviceTaskNameCannotBeWorkedOn, device.ResolveName, taskTemplate.Name)} {string.Join(' ', taskWarnings)}",
                        IsOverridable = true
                    }
                );
                continue;
            }
        }

        ExceptionModels = exceptionModels;
    }

    /// <summary>
    /// Maps each device to the first of its transitions with this name, then makes exactly those
    /// devices the selection. Each device that fails a check is removed from EntityIdsToUpdate, so
    /// only devices that can take the transition are updated. The final check, incomplete tasks
    /// scoped to the target state, is overridable and leaves the device selected.
    /// </summary>
    private void BuildExceptionsForTransitionName(string name) {
        var exceptionModels = new List<ExceptionModel>();

        var transitionsByDeviceId = new Dictionary<long, DeviceMachineTransition>();
        foreach (var item in DeviceTransitions) {
            if (item.Value == null)
                continue;

            foreach (var transition in item.Value) {
                if (transition.Name != name)
                    continue;

                transitionsByDeviceId.TryAdd(item.Key, transition);
                // Only the first transition with the name is kept per device, matching the
                // FirstOrDefault used in the other transition-mode methods.
                break;
            }
        }
        
        EntityIdsToUpdate = transitionsByDeviceId.Keys.ToHashSet();

        // Computed over the full selection before any device is removed. Devices unable to
        // contribute fields are left out of the intersection and returned in the out set, so they
        // do not shrink the shared field list for the rest.
        var commonTransitionAttributeIds = GetCommonTransitionAttributeIds(transitionsByDeviceId, out var devicesWithUnavailableRequiredTransitionFields);
        // OrderBy buffers the filtered devices when the loop starts, so removing ids from
        // EntityIdsToUpdate inside the loop does not disturb the iteration.
        var updatedDevices = Devices
            .Where(it => EntityIdsToUpdate.Contains(it.Id))
            .OrderBy(it => it.Name);

        foreach (var device in updatedDevices) {
            var transition = transitionsByDeviceId.GetValueOrDefault(device.Id);
            if (transition == null) {
                EntityIdsToUpdate.Remove(device.Id);
                exceptionModels.Add(
                    new() {
                        EntityId = device.Id,
                        Message = string.Format(AppResources.DeviceCannotPerformName, device.ResolveName, name)
                    }
                );
                continue;
            }

            // Checks are ordered permission, then asset, then field availability, then restricted
            // fields, then remaining missing fields. A device reports only the first one that
            // fails.
            if (!User.CanTransitDevice(transition, device.GetActiveContractIds())) {
                EntityIdsToUpdate.Remove(device.Id);
                exceptionModels.Add(
                    new() {
                        EntityId = device.Id,
                        Message = string.Format(AppResources.DeviceUserDoesNotHavePermissionsToChangeStatus, device.ResolveName)
                    }
                );
                continue;
            }
            // An asset is needed only when the device type supports assets and the transition is
            // in AssetRequiredTransitionIds. A device without an asset must then be handled
            // individually.
            if (RequiresAsset(device, transition) && device.AssetId == null) {
                EntityIdsToUpdate.Remove(device.Id);
                exceptionModels.Add(
                    new() {
                        EntityId = device.Id,
                        Message = string.Format(AppResources.DeviceShouldBeManuallyUpdatedToNameBecauseAssetRelatedInformationIsNeeded, device.ResolveName, name)
                    }
                );
                continue;
            }

            var deviceExistingCustomFieldAttributeIds = DeviceExistingCustomFieldAttributeIds.GetValueOrDefault(device.Id)
                ?? new List<long>();
            var deviceNotPermittedAttributeIds = DeviceNotPermittedAttributesWithValuesIds.GetValueOrDefault(device.Id)
                ?? new List<long>();
            var requiredAttributeIds = DeviceTransitionRequiredAttributeIds
                .GetValueOrDefault(device.Id)?
                .GetValueOrDefault(transition.Id)
                ?? new List<long>();

            // These devices passed the permission and asset checks but could not satisfy their
            // required fields even on their own, as flagged by GetCommonTransitionAttributeIds.
            if (devicesWithUnavailableRequiredTransitionFields.Contains(device.Id)) {
                EntityIdsToUpdate.Remove(device.Id);
                exceptionModels.Add(new() {
                    EntityId = device.Id,
                    Message = string.Format(AppResources.DeviceCannotTransitionBecauseRequiredFieldsAreNotAvailable, device.ResolveName, name)
                });
                continue;
            }

            // Unlike the other modes, a restricted required attribute is excused when its choice
            // conditions make it Inapplicable, because then it will not apply after the
            // transition. An Invalid result still blocks.
            if (requiredAttributeIds.Any(attributeId =>
                RestrictedAttributeIds.Contains(attributeId)
                && !deviceExistingCustomFieldAttributeIds.Contains(attributeId)
                && !deviceNotPermittedAttributeIds.Contains(attributeId)
                && GetTransitionAttributeChoiceConditionReadiness(device, transition, commonTransitionAttributeIds, attributeId)
                    != ChoiceConditionReadiness.Inapplicable
            )) {
                EntityIdsToUpdate.Remove(device.Id);
                exceptionModels.Add(
                    new() {
                        EntityId = device.Id,
                        Message = $"{device.ResolveName}: cannot be updated to {name} because device has permission restricted fields"
                    }
                );
                continue;
            }

            // Compares against the shared field set, so a required field that this device could
            // fill alone but that other devices lack still blocks it in bulk.
            if (HasMissingRequiredTransitionFieldsUnavailableInBulkForm(device, transition, commonTransitionAttributeIds)) {
                EntityIdsToUpdate.Remove(device.Id);
                exceptionModels.Add(new() {
                    EntityId = device.Id,
                    Message = string.Format(AppResources.DeviceCannotTransitionBecauseRequiredFieldsAreNotAvailable, device.ResolveName, name)
                });
                continue;
            }

            // A device with no open tasks passes with no exception.
            var allTasks = DeviceTasks.GetValueOrDefault(device.Id);
            var deviceTasks = allTasks?
                .Where(it => !it.IsCompleted)
                .ToHashSet() ?? new HashSet<DeviceTask>();
            if (deviceTasks.Count == 0)
                continue;

            // An open task blocks only if one of its task-set links is scoped to the transition's
            // target state. Names are sorted by template OrderNum.
            var incompleteTaskNames = deviceTasks
                .Where(it =>
                    it.TaskSet != null
                    && TaskSetTaskTemplateLinkLookup[(it.TaskTemplateId, it.TaskSet.TaskSetTemplateId)]
                        .Any(link => link.TaskSetEntityState.ScopeStateId == transition.TargetId)
                )
                .OrderBy(it => it.TaskTemplate.OrderNum)
                .Select(it => it.TaskTemplate.Name)
                .ToList();
            if (incompleteTaskNames.Count == 0)
                continue;

            // The join separator is a closing quote, comma and opening quote, so names A and B
            // become A", "B. Task or Tasks is chosen by count.
            exceptionModels.Add(new() {
                EntityId = device.Id,
                Message = string.Format(
                    AppResources.DeviceHasIncompleteWorkTaskMustBeCompleted,
                    device.ResolveName,
                    incompleteTaskNames.Count > 1 ? AppResources.Tasks : AppResources.Task,
                    string.Join("\", \"", incompleteTaskNames)
                ),
                IsOverridable = true
            });
        }            

        ExceptionModels = exceptionModels;
    }

    /// <summary>
    /// Selects every device, and like task-template mode keeps a failing device selected while
    /// recording its exception. A permission failure skips the restricted-field check, so each
    /// device gets at most one exception.
    /// </summary>
    private void BuildExceptionsForUpdate() {
        var exceptionModels = new List<ExceptionModel>();

        EntityIdsToUpdate = Devices.GetIds().ToHashSet();

        var updatedDevices = Devices
            .OrderBy(it => it.Name);

        foreach (var device in updatedDevices) {
            if (!User.CanUpdateDevice(device.GetActiveContractIds())) {
                exceptionModels.Add(new() {
                    EntityId = device.Id,
                    Message = string.Format(AppResources.DeviceUserDoesNotHavePermissionsToUpdate, device.ResolveName)
                });
                continue;
            }

            var deviceExistingCustomFieldAttributeIds = DeviceExistingCustomFieldAttributeIds.GetValueOrDefault(device.Id)
                ?? new List<long>();
            var deviceNotPermittedAttributeIds = DeviceNotPermittedAttributesWithValuesIds.GetValueOrDefault(device.Id)
                ?? new List<long>();
            var requiredAttributeIds = DeviceRequiredAttributeIds.GetValueOrDefault(device.Id)
                ?? new List<long>();

            if (requiredAttributeIds.Any(attributeId => RestrictedAttributeIds.Contains(attributeId) && !deviceExistingCustomFieldAttributeIds.Contains(attributeId) && !deviceNotPermittedAttributeIds.Contains(attributeId))) {
                exceptionModels.Add(
                    new() {
                        EntityId = device.Id,
                        Message = $"{device.ResolveName}: cannot be updated because device has permission restricted fields"
                    }
                );
            }

        }

        ExceptionModels = exceptionModels;
    }

    /// <summary>
    /// Flags a device when this template is optional for it, meaning a link exists in
    /// DeviceOptionalTaskSetTemplateLinks, and none of its tasks carries a service request that is
    /// not reference-only. A real service request on any task of the device clears the flag, not
    /// only one on this template.
    /// </summary>
    private ExceptionModel? GetExceptionForOptionalTask(long taskTemplateId, Device device, IEnumerable<DeviceTask> deviceTasks) {
        var optionalTaskSetTaskTemplateLink = DeviceOptionalTaskSetTemplateLinks
            .GetValueOrDefault(device.Id)?
            .FirstOrDefault(it => it.TaskTemplateId == taskTemplateId);
        var hasTaskWithServiceRequest = deviceTasks
            .Any(it => it.Sr != null && !it.Sr.SyncStatus.HasFlag(DataSyncStatus.IsReference));

        if (optionalTaskSetTaskTemplateLink == null || hasTaskWithServiceRequest)
            return null;

        return new() {
            EntityId = device.Id,
            Message = string.Format(AppResources.DeviceDoesNotHaveServiceRequestForTaskName, device.ResolveName, optionalTaskSetTaskTemplateLink.TaskTemplate.Name)
        };
    }

    private static ExceptionModel? GetExceptionForCompletedTask(INamed taskTemplate, Device device, ICollection<DeviceTask> taskTemplateTasks) {
        // All is true for an empty collection, so the count guard keeps a device with no tasks for
        // the template from being reported as completed.
        if (taskTemplateTasks.Count <= 0 || !taskTemplateTasks.All(it => it.IsCompleted))
            return null;

        return new() {
            EntityId = device.Id,
            Message = string.Format(AppResources.DeviceTaskNameIsCompleted, device.ResolveName, taskTemplate.Name)
        };
    }

    /// <summary>
    /// Logs a likely cause when the task has no case, a reference-only case, or a case without a
    /// contract; other causes log nothing. The exception is returned whichever branch ran. The
    /// IsEnabled guards avoid building log arguments when Information is off.
    /// </summary>
    private ExceptionModel? GetExceptionForMissingTaskUpdatePermission(DeviceTaskTemplate taskTemplate, Device device, DeviceTask task) {
        if (User.CanUpdateDeviceTask(task))
            return null;

        if (task.Sr == null) {
            if (logger.IsEnabled(LogLevel.Information))
                logger.LogInformation("Cannot update form Task {TaskName} case is missing", task.Name);
        } else if (task.Sr.SyncStatus.HasFlag(DataSyncStatus.IsReference)) {
            if (logger.IsEnabled(LogLevel.Information))
                logger.LogInformation("Cannot update form Task {TaskName} case is a reference only", task.Name);
        } else if (task.Sr.Contract == null) {
            if (logger.IsEnabled(LogLevel.Information))
                logger.LogInformation(
                    "Cannot update form Task {TaskName} case {CaseNumber} contract is missing",
                    task.Name,
                    task.Sr.Number
                );
        }

        return new() {
            EntityId = device.Id,
            Message = string.Format(AppResources.DeviceTaskNameUserDoesNotHavePermissionsToUpdate, device.ResolveName, taskTemplate.Name)
        };
    }

    /// <summary>
    /// Returns no warnings when any state the task is scoped to is a direct target of a transition
    /// from the device's current state. Otherwise it lists scoped states already reached, scoped
    /// states not yet reached, and incomplete predecessors. The early return also skips the
    /// predecessor check.
    /// </summary>
    private IList<string> GetTaskWarnings(
        DataEntity taskTemplate,
        DeviceBase device,
        ICollection<DeviceTask> deviceTasks,
        Data.Entities.Task task,
        ILookup<(long? MachineId, long? SourceId), DeviceMachineTransition> transitionsByMachineAndSource,
        ILookup<long?, DeviceStateUpdateRecord> stateUpdatesByDevice,
        IReadOnlyDictionary<long, DeviceStateMachine> stateMachinesById
    ) {
        var warnings = new List<string>();

        var taskTemplateLinks = task.TaskSet == null
            ? new List<TaskSetEntityStateTaskTemplateLink>()
            : TaskSetTaskTemplateLinkLookup[(task.TaskTemplateId, task.TaskSet.TaskSetTemplateId)]
                .ToList();
        var taskStates = taskTemplateLinks
            .Select(it => it.TaskSetEntityState.ScopeState);

        var taskStateIds = taskStates.GetIds().ToHashSet();
        // Example: a device on machine 2 in state 5, with transitions (2,5)→7 and (2,5)→8. If the
        // task is scoped to state 8, the target ids {7,8} overlap and no warnings are returned.
        // The lookup yields an empty sequence for an unknown pair.
        var targetStates = Transitions.Count == 0
            ? new List<DeviceState>()
            : transitionsByMachineAndSource[(device.Type.MachineId, device.StateId)]
                .Select(it => it.Target)
                .ToList();

        var targetStateIds = targetStates.GetIds().ToHashSet();
        if (taskStateIds.Overlaps(targetStateIds))
            return warnings;

        var deviceStateUpdates = stateUpdatesByDevice[device.Id]
            .ToList();
        // A state counts as reached if it was the target of a recorded transition or the recorded
        // state of an update. The two sources are merged by equality and then compared by id.
        var completedStates = deviceStateUpdates
            .Select(it => it.Transition.Target)
            .Union(deviceStateUpdates.Select(it => it.State))
            .ToHashSet();
        var completedStateIds = completedStates.GetIds().ToHashSet();

        var alreadyCompletedStates = completedStates
            .Where(it => taskStateIds.Contains(it.Id))
            .OrderBy(it => it.Order)
            .Select(it => it.Name)
            .ToList();
        if (alreadyCompletedStates.Count > 0)
            warnings.Add($"{AppResources.TheFollowingMilestonesAreAlreadyCompleted} \"{string.Join("\", \"", alreadyCompletedStates)}\"");

        var stillIncompleteStates = taskStates
            .Where(it => !completedStateIds.Contains(it.Id))
            .OrderBy(it => it.Order)
            .Select(it => it.Name)
            .ToList();
        if (stillIncompleteStates.Count > 0)
            warnings.Add($"{AppResources.TheFollowingMilestonesAreNotYetOpen} \"{string.Join("\", \"", stillIncompleteStates)}\"");

        // Null when there are no machines or the device type has no machine. The predecessor loop
        // then compares against null.
        var stateMachine = StateMachines.Count == 0 || device.Type.MachineId == null
            ? null
            : stateMachinesById.GetValueOrDefault(device.Type.MachineId.Value);
        var optionalPrecedingTaskIds = DeviceTaskTemplateIncompletePrecedingTaskIds
            .GetValueOrDefault(device.Id)?
            .GetValueOrDefault(taskTemplate.Id);
        if (optionalPrecedingTaskIds != null) {
            // Only predecessors that are among this device's own tasks are reported; ids with no
            // matching task are skipped.
            var precedingTasksById = deviceTasks.ToDictionary(it => it.Id);

            foreach (var precedingTaskId in optionalPrecedingTaskIds) {
                if (!precedingTasksById.TryGetValue(precedingTaskId, out var precedingTask))
                    continue;

                var precedingStates = precedingTask.TaskSet == null
                    ? new List<EntityState>()
                    : TaskSetTaskTemplateLinkLookup[(precedingTask.TaskTemplateId, precedingTask.TaskSet.TaskSetTemplateId)]
                        .Select(it => it.TaskSetEntityState.ScopeState)
                        .ToList();
                var message = new StringBuilder();
                message.Append(string.Format(AppResources.PredecessorTaskMustBeCompletedForTask, precedingTask.TaskTemplate.Name, task.TaskTemplate.Name));

                // If precedingState is the default initial state (undeclared state) we shouldn't mention it in the messaging
                if (precedingStates.All(it => it.Id != stateMachine?.DefaultInitialState?.Id)) {
                    // When stateMachine or its DefaultInitialState is null, every state id differs
                    // from null, so the state names are always appended.
                    var precedingStateNames = precedingStates
                        .OrderBy(it => it.Order)
                        .Select(it => it.Name)
                        .ToList();
                    message.Append($" \"{string.Join("\", \"", precedingStateNames)}\"");
                }

                warnings.Add(message.ToString());
            }
        }

        return warnings;
    }

    /// <summary>
    /// Intersects each device's template attribute ids to find the fields shown for all devices,
    /// while required ids are unioned. A common field that is required on any one device is
    /// therefore required in the bulk form. Devices with no template or no attribute ids are
    /// skipped and do not shrink the intersection.
    /// </summary>
    private async Task BuildCustomFieldAttributesForTaskTemplate(long id) {
        var devices = GetFilteredDevices(EntityIdsToUpdate)
            .ToList();
        var attributeIds = new HashSet<long>();
        var requiredAttributeIds = new HashSet<long>();
        var deviceAttributeIdsDictionary = new Dictionary<long, ICollection<long>>();

        var first = true;
        foreach (var device in devices) {
            var taskTemplate = DeviceTaskTemplates.GetValueOrDefault(device.Id)?
                .FirstOrDefault(it => it.Id == id);
            if (taskTemplate == null)
                continue;

            var hashSet = DeviceTaskTemplateAttributeIds
                .GetValueOrDefault(device.Id)?
                .GetValueOrDefault(taskTemplate.Id)?
                .ToHashSet() ?? new HashSet<long>();
            if (hashSet.Count == 0)
                continue;

            deviceAttributeIdsDictionary[device.Id] = hashSet;

            // The first non-empty set becomes the running intersection itself, and later devices
            // narrow it in place.
            if (first)
                attributeIds = hashSet;
            else
                attributeIds.IntersectWith(hashSet);

            first = false;

            var requiredAttributeIdsList = DeviceTaskTemplateRequiredAttributeIds
                .GetValueOrDefault(device.Id)?
                .GetValueOrDefault(taskTemplate.Id) 
                ?? new List<long>();
            if (requiredAttributeIdsList.Count != 0)
                requiredAttributeIds.UnionWith(requiredAttributeIdsList);
        }

        CustomFieldsModel = await BuildCustomFieldsModel(
            devices,
            deviceAttributeIdsDictionary,
            attributeIds,
            requiredAttributeIds
        );
    }

    /// <summary>
    /// Same intersection and union as the template mode, using the named transition's attribute
    /// ids. It also records whether a later device brings ids missing from the running
    /// intersection. Example: A {1,2} then B {2,3}: 3 is not in {1,2}, so the flag is set and the
    /// common set becomes {2}.
    /// </summary>
    private async Task BuildCustomFieldAttributesForTransitionName(string name) {
        var devices = GetFilteredDevices(EntityIdsToUpdate)
            .ToList();
        var attributeIds = new HashSet<long>();
        var hasDifferentAttributes = false;
        var requiredAttributeIds = new HashSet<long>();
        var deviceAttributeIdsDictionary = new Dictionary<long, ICollection<long>>();

        var first = true;
        foreach (var device in devices) {
            var transition = DeviceTransitions.GetValueOrDefault(device.Id)?
                .FirstOrDefault(it => it.Name == name);
            if (transition == null)
                continue;

            var hashSet = DeviceTransitionAttributeIds
                .GetValueOrDefault(device.Id)?
                .GetValueOrDefault(transition.Id)?
                .ToHashSet() ?? new HashSet<long>();
            if (hashSet.Count == 0)
                continue;

            deviceAttributeIdsDictionary[device.Id] = hashSet;

            if (first)
                attributeIds = hashSet;
            else {
                if (!hasDifferentAttributes && hashSet.Except(attributeIds).Any())
                    hasDifferentAttributes = true;

                attributeIds.IntersectWith(hashSet);
            }
            first = false;

            var requiredAttributeIdsList = DeviceTransitionRequiredAttributeIds
                .GetValueOrDefault(device.Id)?
                .GetValueOrDefault(transition.Id)
                ?? new List<long>();
            if (requiredAttributeIdsList.Count != 0)
                requiredAttributeIds.UnionWith(requiredAttributeIdsList);
        }

        // Exposed as NoCommonFieldsExists, set only here in transition mode.
        NoCommonFieldsExists = hasDifferentAttributes;

        CustomFieldsModel = await BuildCustomFieldsModel(
            devices,
            deviceAttributeIdsDictionary,
            attributeIds,
            requiredAttributeIds
        );
    }

    /// <summary>
    /// Update mode uses each device's full attribute and required lists, with no transition or
    /// template key.
    /// </summary>
    private async Task BuildCustomFieldAttributesForUpdate() {
        var devices = Devices
            .Where(it => EntityIdsToUpdate.Contains(it.Id))
            .ToList();
        var attributeIds = new HashSet<long>();
        var requiredAttributeIds = new HashSet<long>();
        var deviceAttributeIdsDictionary = new Dictionary<long, ICollection<long>>();

        var first = true;
        foreach (var device in devices) {
            var hashSet = DeviceAttributeIds
                .GetValueOrDefault(device.Id)?
                .ToHashSet() ?? new HashSet<long>();
            if (hashSet.Count == 0)
                continue;

            deviceAttributeIdsDictionary[device.Id] = hashSet;

            if (first)
                attributeIds = hashSet;
            else
                attributeIds.IntersectWith(hashSet);

            first = false;

            var requiredAttributeIdsList = DeviceRequiredAttributeIds.GetValueOrDefault(device.Id)
                ?? new List<long>();
            if (requiredAttributeIdsList.Count != 0)
                requiredAttributeIds.UnionWith(requiredAttributeIdsList);
        }

        CustomFieldsModel = await BuildCustomFieldsModel(
            devices,
            deviceAttributeIdsDictionary,
            attributeIds,
            requiredAttributeIds
        );
    }

    /// <summary>
    /// Opens a data context, loads the session user and all permissions needed, then adds at most
    /// one CustomField per common attribute that the user may read and update. The first device
    /// that carries an attribute provides its type attribute. If the user is not found, nothing is
    /// added and the result is null.
    /// </summary>
    private async Task<EntityCustomFieldsModel?> BuildCustomFieldsModel(
        ICollection<Device> devices,
        IReadOnlyDictionary<long, ICollection<long>> deviceAttributeIdsDictionary,
        ICollection<long> attributeIds,
        ICollection<long> requiredAttributeIds
    ) {
        var customFields = new List<CustomField>();

        // Set when a device has ids outside the common set; read in the null check after the data
        // action.
        var areNotCommonAttributes = false;
        await dataActionExecutor.Run(async (DataContext dc, CancellationToken ct) => {
            var user = await dc.GetUserForSyncIdAsync(hasUserSession.UserSession.UserId, ct);
            if (user == null)
                return;

            // Type attributes of every device, not only the selected ones, are gathered so that
            // one query fetches all relevant permissions.
            var typeAttributes = DeviceTypeAttributes.Values
                .SelectMany(it => it)
                .ToArray();
            var customFieldPermissionsById = await GetCustomFieldPermissionsAsync(dc, typeAttributes, ct);

            foreach (var device in devices) {
                var deviceAttributeIds = deviceAttributeIdsDictionary.GetValueOrDefault(device.Id)
                    ?? new List<long>();
                if (deviceAttributeIds.Count == 0)
                    continue;

                if (deviceAttributeIds.Except(attributeIds).Any())
                    areNotCommonAttributes = true;

                var deviceTypeAttributes = DeviceTypeAttributes.GetValueOrDefault(device.Id)
                    ?? new List<DeviceTypeAttribute>();
                if (deviceTypeAttributes.Count == 0)
                    continue;

                foreach (var typeAttribute in deviceTypeAttributes) {
                    if (!attributeIds.Contains(typeAttribute.Attribute.Id))
                        continue;

                    // Skips an attribute already added by an earlier device, so each field appears
                    // once.
                    if (customFields.Any(it => it.TypeAttributeModel.Attribute.Id == typeAttribute.AttributeId))
                        continue;

                    var model = typeAttribute.ToCustomFieldTypeAttributeModel();
                    model.DefaultBehavior = requiredAttributeIds.Contains(typeAttribute.Attribute.Id)
                        ? FieldBehavior.Required
                        : FieldBehavior.Optional;
                    
                    // A permission blocks only when its row was loaded with a non-null Entity and
                    // the user lacks that mode. A null permission id or a row that is not found
                    // skips the check for that mode.
                    if (model.Attribute.RequiresPermission) {
                        var readPermission = customFieldPermissionsById.GetOrDefault(model.Attribute.ReadPermissionId.GetValueOrDefault());
                        var updatePermission = customFieldPermissionsById.GetOrDefault(model.Attribute.UpdatePermissionId.GetValueOrDefault());

                        if ((readPermission?.Entity != null && !user.HasPermission(readPermission.Entity, PermissionMode.Read))
                            || (updatePermission?.Entity != null && !user.HasPermission(updatePermission.Entity, PermissionMode.Update))) {
                            continue;
                        }
                    }

                    // Values are gathered from all devices passed in, not just the current one, so
                    // the bulk field reflects the whole selection.
                    var customField = GetCustomField(devices, model);
                    if (customField != null)
                        customFields.Add(customField);
                }
            }
        }, default);

        if (customFields.Count == 0 || (attributeIds.Count == 0 && !areNotCommonAttributes))
            return null;

        // Named groups come first, sorted by Order and then Name; unnamed groups follow, sorted by
        // Order.
        var groups = customFields.BuildGroupMapping(false);

        var groupsArray = groups.Keys.Where(it => it.Name != null)
            .OrderBy(it => it.Order)
            .ThenBy(it => it.Name)
            .Concat(groups.Keys.Where(it => it.Name == null)
                .OrderBy(it => it.Order)
            )
            .ToArray();

        return new() {
            Groups = groupsArray,
            GroupTypeMap = groups
        };
    }

    /// <summary>
    /// Collects the distinct read and update permission ids and fetches them in one no-tracking
    /// query keyed by Id. EF Core translates the HashSet Contains calls into an SQL IN list.
    /// </summary>
    private static Task<Dictionary<long, Permission>> GetCustomFieldPermissionsAsync(DataContext dc, ICollection<EavAssociation> typeAttributes, CancellationToken ct = default) {
        var readPermissionIds = typeAttributes
            .Where(it => it.Attribute.ReadPermissionId != null)
            .Select(it => it.Attribute.ReadPermissionId!.Value)
            .ToHashSet();
        var updatePermissionIds = typeAttributes
            .Where(it => it.Attribute.UpdatePermissionId != null)
            .Select(it => it.Attribute.UpdatePermissionId!.Value)
            .ToHashSet();

        return dc.Set<Permission>()
            .AsNoTracking()
            .Where(it => readPermissionIds.Contains(it.Id) || updatePermissionIds.Contains(it.Id))
            .ToDictionaryAsync(it => it.Id, it => it, ct);
    }

    private CustomField? GetCustomField(
        ICollection<Device> devices,
        CustomFieldTypeAttributeModel model
    ) {
        // Devices with no value for the attribute are dropped here. That is how the comparison
        // learns that some devices are missing values: allValues.Count is then below
        // devices.Count.
        var allValues = devices
            .Select(device => device.GetCustomFieldValues().CustomFieldValues(model.Attribute, fileManager))
            .Where(deviceValues => deviceValues.Any())
            .ToList();

        var (values, differentValuesDetected, allValuesAreDifferent) = BuildBulkCustomFieldValueComparison(allValues, devices.Count);
        
        // When devices disagree, no single value is shown; the flags carry the difference instead.
        if (differentValuesDetected)
            values.Clear();

        var allBulkValues = new List<CustomFieldValue>();
        // A non-file field with no shared value gets a placeholder: the default value when no
        // device has one, otherwise an empty value marked as differing in bulk. The collected bulk
        // values exclude deletions and existing files, keeping plain values and newly added files
        // for validation.
        if (!model.Attribute.IsFile && values.Count == 0) {
            values.Add(allValues.Count == 0 ? model.ToDefaultCustomFieldValue() : model.ToEmptyCustomFieldValueWithBulkDifferentValues());
            allBulkValues.AddRange(allValues
                .SelectMany(it => it)
                .Where(it => !it.IsDeleted && (!it.IsFile || it.IsFile && it.IsNewFile))
            );
        }

        if (!model.Attribute.IsFile && values.Count == 0)
            return null;

        return new() {
            TypeAttributeModel = model,
            Values = new(values),
            AllBulkValuesForValidation = allBulkValues,
            Type = CustomFieldType.Bulk,
            BulkHasDifferentValues = differentValuesDetected,
            BulkAllHasDifferentValues = allValuesAreDifferent
        };
    }

    /// <summary>
    /// Example with three devices: A {x}, B {x}, C {x,y}. The shared values are [x]. C's count of 2
    /// differs from 1, so DifferentValuesDetected is true, and AllValuesAreDifferent is true
    /// because all three devices have values. If only two of the three had values, the result would
    /// be different but not all-different.
    /// </summary>
    private static BulkCustomFieldValueComparison BuildBulkCustomFieldValueComparison(List<IList<CustomFieldValue>> allValues, int deviceCount) {
        if (allValues.Count == 0)
            return new([], false, false);

        var valueSets = allValues.Select(deviceValues => new BulkCustomFieldValueSet(deviceValues)).ToList();
        var values = GetSharedValues(allValues[0], valueSets);
        var sharedValueSet = new BulkCustomFieldValueSet(values);
        var differentValuesDetected = allValues.Count != deviceCount || HasDifferentValues(valueSets, sharedValueSet);

        return new(values, differentValuesDetected, differentValuesDetected && allValues.Count == deviceCount);
    }

    /// <summary>
    /// Keeps each of the first device's values that has an equivalent on every other device, then
    /// sorts the result by Id. A duplicate on the first device is kept once for each copy.
    /// </summary>
    private static List<CustomFieldValue> GetSharedValues(IList<CustomFieldValue> firstDeviceValues, List<BulkCustomFieldValueSet> valueSets) {
        var values = new List<CustomFieldValue>();

        foreach (var value in firstDeviceValues) {
            var existsOnEveryDevice = true;
            // Starts at 1 because valueSets[0] was built from firstDeviceValues itself.
            for (var i = 1; i < valueSets.Count; ++i) {
                if (!valueSets[i].ContainsEquivalentValue(value)) {
                    existsOnEveryDevice = false;
                    break;
                }
            }

            if (existsOnEveryDevice)
                values.Add(value);
        }

        return values
            .OrderBy(it => it.Id)
            .ToList();
    }

    /// <summary>
    /// Differences are found either by count or by a value missing from the shared set. Example: A
    /// {x,x} and B {x} share [x,x]; B's count of 1 differs from 2, so multiplicity differences are
    /// detected.
    /// </summary>
    private static bool HasDifferentValues(List<BulkCustomFieldValueSet> valueSets, BulkCustomFieldValueSet sharedValueSet) {
        return valueSets.Any(valueSet =>
            valueSet.Count != sharedValueSet.Count
            || valueSet.Values.Any(value => !sharedValueSet.ContainsEquivalentValue(value))
        );
    }

    /// <summary>
    /// A pending deletion is compared by its old value or old file data, so two deletions of the
    /// same prior value match.
    /// </summary>
    private static object? GetBulkComparisonValue(CustomFieldValue customFieldValue) {
        if (!customFieldValue.IsDeleted)
            return customFieldValue.IsFile ? customFieldValue.FileData : customFieldValue.Value;

        return customFieldValue.IsFile ? customFieldValue.OldFileData : customFieldValue.OldValue;
    }

    /// <summary>
    /// Produces a key only for known pairs of datatype and runtime type. Anything else, such as a
    /// type mismatch, goes to the linear path in BulkCustomFieldValueSet. A null comparison value
    /// is always keyed with a null payload.
    /// </summary>
    private static bool TryCreateExactBulkComparisonKey(
        CustomFieldValue value,
        out BulkCustomFieldValueKey key
    ) {
        var datatype = value.Attribute.Datatype;
        var comparisonValue = GetBulkComparisonValue(value);
        if (comparisonValue == null) {
            key = new(datatype, value.IsDeleted, null);
            return true;
        }

        // The is-patterns bind tighter than &&, so each branch requires both a listed datatype and
        // the matching runtime type.
        if (datatype is EavDatatype.Long or EavDatatype.Money && comparisonValue is long longValue) {
            key = new(datatype, value.IsDeleted, longValue);
            return true;
        }

        if (datatype == EavDatatype.Choice && comparisonValue is AttributeChoice choice) {
            key = new(datatype, value.IsDeleted, choice);
            return true;
        }

        if (datatype is EavDatatype.Date or EavDatatype.Datetime && comparisonValue is DateTime dateValue) {
            // Dates are keyed by Ticks, so the DateTime Kind does not split buckets; the comparer
            // still decides final equality.
            key = new(datatype, value.IsDeleted, dateValue.Ticks);
            return true;
        }

        if (datatype is EavDatatype.String or EavDatatype.Text or EavDatatype.Decimal or EavDatatype.Geometry && comparisonValue is string stringValue) {
            key = new(datatype, value.IsDeleted, stringValue);
            return true;
        }

        if (datatype is EavDatatype.File or EavDatatype.Signature && comparisonValue is FileMetaData fileValue) {
            // The digest bytes are turned into a Base64 string because byte arrays compare by
            // reference under object.Equals; files with identical digests then share a key. A
            // missing digest keys as null.
            key = new(datatype, value.IsDeleted, fileValue.Digest == null ? null : Convert.ToBase64String(fileValue.Digest));
            return true;
        }

        key = default;
        return false;
    }

    /// <summary>
    /// For each selected device that has the named transition, gathers its open tasks scoped to the
    /// transition's target state and tallies them by task template. TaskPreconditionsModel is set
    /// only when at least one task was found; otherwise it is left unchanged. If the user cannot be
    /// loaded, the method returns early.
    /// </summary>
    private async Task BuildTaskPreconditionsAsync(string transitionName, CancellationToken ct) {
        var user = await dataActionExecutor.Run(
            (dc, ct) => dc.GetUserAsync(hasUserSession, ct),
            ct
        );
        if (user == null)
            return;

        var precedingTaskTemplateModels = new List<BulkActionTaskPreconditionsModel.PrecedingTaskTemplateModel>();
        // TryAdd keeps the first device for a repeated id instead of throwing.
        var devicesById = new Dictionary<long, Device>();
        foreach (var device in Devices)
            devicesById.TryAdd(device.Id, device);

        foreach (var deviceId in EntityIdsToUpdate) {
            if (!DeviceTransitions.TryGetValue(deviceId, out var transitions))
                continue;

            var transition = transitions.FirstOrDefault(it => it.Name == transitionName);
            if (transition == null)
                continue;

            if (!DeviceTasks.TryGetValue(deviceId, out var deviceTasks) || deviceTasks.Count == 0)
                continue;

            // A lazy query, evaluated inside UpdatePrecedingTaskTemplateModels, using the same
            // scoping rule as the incomplete-task exception.
            var matchingDeviceTasks = deviceTasks.Where(it =>
                !it.IsCompleted
                && it.TaskSet != null
                && TaskSetTaskTemplateLinkLookup[(it.TaskTemplateId, it.TaskSet.TaskSetTemplateId)]
                    .Any(link => link.TaskSetEntityState.ScopeStateId == transition.TargetId)
            );

            UpdatePrecedingTaskTemplateModels(
                precedingTaskTemplateModels,
                matchingDeviceTasks,
                user,
                devicesById
            );
        }

        if (precedingTaskTemplateModels.Count == 0)
            return;

        TaskPreconditionsModel = new(precedingTaskTemplateModels) {
            ActionName = transitionName
        };
    }

    /// <summary>
    /// For each selected device with an open task of this template, its incomplete predecessors are
    /// tallied by their own template. Devices without predecessors contribute nothing, and the
    /// model is set only when at least one predecessor was found.
    /// </summary>
    private async Task BuildTaskPreconditionsAsync(long taskTemplateId, CancellationToken ct) {
        var user = await dataActionExecutor.Run(
            (dc, ct) => dc.GetUserAsync(hasUserSession, ct),
            ct
        );
        if (user == null)
            return;

        var precedingTaskTemplateModels = new List<BulkActionTaskPreconditionsModel.PrecedingTaskTemplateModel>();
        var devicesById = new Dictionary<long, Device>();
        foreach (var device in Devices)
            devicesById.TryAdd(device.Id, device);

        foreach (var deviceId in EntityIdsToUpdate) {
            if (!DeviceTasks.TryGetValue(deviceId, out var allTasks) || allTasks.Count == 0)
                continue;

            var task = allTasks.FirstOrDefault(it => !it.IsCompleted && it.TaskTemplateId == taskTemplateId);
            if (task == null)
                continue;

            var incompletePrecedingTaskIds = DeviceTaskTemplateIncompletePrecedingTaskIds
                .GetValueOrDefault(deviceId)?
                .GetValueOrDefault(taskTemplateId)?
                .ToHashSet() ?? new HashSet<long>();
            if (incompletePrecedingTaskIds.Count == 0)
                continue;

            var matchingDeviceTasks = allTasks.Where(it => incompletePrecedingTaskIds.Contains(it.Id));
            UpdatePrecedingTaskTemplateModels(
                precedingTaskTemplateModels,
                matchingDeviceTasks,
                user,
                devicesById
            );
        }

        if (precedingTaskTemplateModels.Count == 0)
            return;

        // The action name comes from the first template with this id across all devices, falling
        // back to the not-available text.
        var taskTemplates = DeviceTaskTemplates.Values.SelectMany(it => it);
        var taskTemplate = taskTemplates.FirstOrDefault(it => it.Id == taskTemplateId);

        TaskPreconditionsModel = new(precedingTaskTemplateModels) {
            ActionName = taskTemplate?.Name ?? AppResources.NotAvailable,
            ShowFormMenu = AreFormsAvailable()
        };
    }

    /// <summary>
    /// Keeps one model per template id. ItemCount counts tasks, so two devices with the same
    /// predecessor template give ItemCount 2. Once a model has a non-null warning, later tasks skip
    /// the checks and cannot change it.
    /// </summary>
    private void UpdatePrecedingTaskTemplateModels(
        ICollection<BulkActionTaskPreconditionsModel.PrecedingTaskTemplateModel> models,
        IEnumerable<DeviceTask> tasks,
        User user,
        IReadOnlyDictionary<long, Device> devicesById
    ) {
        foreach (var task in tasks) {
            var model = models.FirstOrDefault(it => it.Id == task.TaskTemplateId);
            if (model == null) {
                model = new() {
                    Id = task.TaskTemplate.Id,
                    Name = task.TaskTemplate.Name,
                    ItemCount = 1
                };
                models.Add(model);
            } else {
                model.ItemCount++;
            }


            if (model.Warning != null)
                continue;

            // We only have non-critical preconditions for now, so if we already got one we shouldn't check for the others
            // Individual entities might still have preceding tasks
            string? warning = null;

            // Precedence: the form requirement, then missing required custom fields, then the
            // user's permission on the task.
            if(TaskTemplateFormTypeDictionary.TryGetValue(task.TaskTemplate.Id, out var formType) && formType != WorkFormType.None) {
                warning = AppResources.ThisTaskRequiresAFormToComplete;
            }
            else {
                if (task.HasCustomFields()) {
                    var requiredAttributeIds = task.TaskTemplate.EavIncludes
                        .Where(it => it.Behavior == FieldBehavior.Required && it.AttributeId != null)
                        .Select(it => it.AttributeId!.Value)
                        .ToList();
                    if (requiredAttributeIds.Count != 0) {
                        // A task with no device, or whose device is not in the selection, compares
                        // against an empty set. Any required attribute then triggers the warning.
                        var deviceValues = task.DeviceId == null
                            ? new()
                            : devicesById.GetValueOrDefault(task.DeviceId.Value)?.GetCustomFieldValues()
                                .Where(it => it.AttributeId != null)
                                .Select(it => it.AttributeId!.Value)
                                .ToHashSet() ?? new HashSet<long>();

                        // Example: required {4,9} with device values {4}: attribute 9 is missing,
                        // so the custom-field warning is set.
                        if (!requiredAttributeIds.All(deviceValues.Contains))
                            warning = AppResources.ThisTaskHasARequiredCustomField;
                    }
                }

                if (warning == null && !user.CanUpdateDeviceTask(task))
                    warning = AppResources.UserDoesNotHavePermissionsToUpdateThisTask;
            }

            model.Warning = warning;
        }
    }

    /// <summary>
    /// A lazy iterator that keeps the order of Devices. It re-reads entityIdsToUpdate each time it
    /// is enumerated, so callers materialize it with ToList.
    /// </summary>
    private IEnumerable<Device> GetFilteredDevices(ICollection<long> entityIdsToUpdate) {
        foreach (var device in Devices) {
            if (!entityIdsToUpdate.Contains(device.Id))
                continue;

            yield return device;
        }
    }

    /// <summary>
    /// Intersects transition attribute ids across the devices that can contribute fields. Devices
    /// that cannot are left out so they do not shrink the shared set. Devices that fail only on
    /// permission or asset are not added to the out set, because BuildExceptionsForTransitionName
    /// reports those separately.
    /// </summary>
    private HashSet<long> GetCommonTransitionAttributeIds(
        IReadOnlyDictionary<long, DeviceMachineTransition> transitionsByDeviceId,
        out HashSet<long> devicesWithUnavailableRequiredTransitionFields
    ) {
        var attributeIds = new HashSet<long>();
        devicesWithUnavailableRequiredTransitionFields = new();
        var first = true;

        foreach (var device in Devices.Where(it => EntityIdsToUpdate.Contains(it.Id))) {
            var transition = transitionsByDeviceId.GetValueOrDefault(device.Id);
            if (transition == null)
                continue;

            if (!CanContributeTransitionAttributesToBulkForm(device, transition)) {
                if (User.CanTransitDevice(transition, device.GetActiveContractIds())
                    && (!RequiresAsset(device, transition) || device.AssetId != null)
                    // Carry the device across the overlap logic below, but mark it for filtering after the status-change exception is built.
                )
                    devicesWithUnavailableRequiredTransitionFields.Add(device.Id);
                continue;
            }

            var hashSet = DeviceTransitionAttributeIds.GetValueOrDefault(device.Id)?
                .GetValueOrDefault(transition.Id)?
                .ToHashSet() ?? new HashSet<long>();
            if (hashSet.Count == 0)
                continue;

            if (first)
                attributeIds = hashSet;
            else
                attributeIds.IntersectWith(hashSet);

            first = false;
        }

        return attributeIds;
    }

    /// <summary>
    /// Checks against the device's own transition fields rather than the shared set. A device fails
    /// here only on permission, a missing asset, or a required field it could not fill even alone.
    /// </summary>
    private bool CanContributeTransitionAttributesToBulkForm(Device device, DeviceMachineTransition transition) {
        if (!User.CanTransitDevice(transition, device.GetActiveContractIds()))
            return false;

        if (RequiresAsset(device, transition) && device.AssetId == null)
            return false;

        var commonAttributeIds = DeviceTransitionAttributeIds.GetValueOrDefault(device.Id)?
            .GetValueOrDefault(transition.Id)?
            .ToHashSet() ?? new HashSet<long>();

        return !HasMissingRequiredTransitionFieldsUnavailable(device, transition, commonAttributeIds);
    }

    private bool RequiresAsset(Device device, DeviceMachineTransition transition) {
        // A device with no type never requires an asset.
        return device.Type?.SupportsAssets == true && AssetRequiredTransitionIds.Contains(transition.Id);
    }

    private bool HasMissingRequiredTransitionFieldsUnavailableInBulkForm(
        Device device,
        DeviceMachineTransition transition,
        HashSet<long> commonTransitionAttributeIds
    ) {
        // Called with the shared set from GetCommonTransitionAttributeIds, so a field missing from
        // any contributing device makes this device's required field unavailable.
        return HasMissingRequiredTransitionFieldsUnavailable(device, transition, commonTransitionAttributeIds);
    }

    private ChoiceConditionReadiness GetTransitionAttributeChoiceConditionReadiness(
        Device device,
        DeviceMachineTransition transition,
        HashSet<long> availableAttributeIds,
        long attributeId
    ) {
        // Matches either the foreign key or the loaded attribute's id. No match, or an unloaded
        // attribute, gives Invalid.
        var typeAttribute = DeviceTypeAttributes
            .GetValueOrDefault(device.Id)?
            .FirstOrDefault(it => it.AttributeId == attributeId || it.Attribute?.Id == attributeId);
        if (typeAttribute?.Attribute == null)
            return ChoiceConditionReadiness.Invalid;

        // The visited set starts with the attribute itself, so a condition chain leading back to
        // it is reported as Invalid.
        return GetChoiceConditionReadiness(
            device,
            transition,
            typeAttribute,
            availableAttributeIds,
            new() { attributeId }
        );
    }

    /// <summary>
    /// A required attribute blocks unless it already has a value or is not permitted. An
    /// Inapplicable condition excuses it, an Invalid one blocks it, and otherwise it blocks when
    /// restricted or not showable. Example: attribute 5 is required, not restricted and Satisfied,
    /// but absent from the shared set, so it blocks.
    /// </summary>
    private bool HasMissingRequiredTransitionFieldsUnavailable(
        Device device,
        DeviceMachineTransition transition,
        HashSet<long> availableAttributeIds
    ) {
        var deviceExistingCustomFieldAttributeIds = DeviceExistingCustomFieldAttributeIds.GetValueOrDefault(device.Id)
            ?? new List<long>();
        var deviceNotPermittedAttributeIds = DeviceNotPermittedAttributesWithValuesIds.GetValueOrDefault(device.Id)
            ?? new List<long>();
        var requiredAttributeIds = DeviceTransitionRequiredAttributeIds.GetValueOrDefault(device.Id)?
            .GetValueOrDefault(transition.Id)
            ?? new List<long>();

        return requiredAttributeIds.Any(attributeId => {
            if (deviceExistingCustomFieldAttributeIds.Contains(attributeId) || deviceNotPermittedAttributeIds.Contains(attributeId))
                return false;

            var conditionReadiness = GetTransitionAttributeChoiceConditionReadiness(
                device,
                transition,
                availableAttributeIds,
                attributeId
            );
            if (conditionReadiness == ChoiceConditionReadiness.Inapplicable)
                return false;

            if (conditionReadiness == ChoiceConditionReadiness.Invalid)
                return true;

            return RestrictedAttributeIds.Contains(attributeId)
                || !CanShowTransitionAttributeInBulkForm(device, transition, availableAttributeIds, attributeId);
        });
    }

    /// <summary>
    /// Shows a field only if it is in the shared set, in this device's own transition fields, has a
    /// loaded type attribute, and passes the bulk permission check.
    /// </summary>
    private bool CanShowTransitionAttributeInBulkForm(
        Device device,
        DeviceMachineTransition transition,
        HashSet<long> commonTransitionAttributeIds,
        long attributeId
    ) {
        if (!commonTransitionAttributeIds.Contains(attributeId))
            return false;

        var attributeIds = DeviceTransitionAttributeIds.GetValueOrDefault(device.Id)?
            .GetValueOrDefault(transition.Id)
            ?? new List<long>();
        if (!attributeIds.Contains(attributeId))
            return false;

        var typeAttribute = DeviceTypeAttributes
            .GetValueOrDefault(device.Id)?
            .FirstOrDefault(it => it.AttributeId == attributeId || it.Attribute?.Id == attributeId);
        if (typeAttribute?.Attribute == null)
            return false;

        return HasBulkFormPermissions(typeAttribute);
    }

    /// <summary>
    /// Being listed in RestrictedAttributeIds overrides any granted permission. This check reads
    /// the attribute's own permission navigation properties and the User property, not the
    /// permissions loaded in BuildCustomFieldsModel.
    /// </summary>
    private bool HasBulkFormPermissions(DeviceTypeAttribute typeAttribute) {
        if (!typeAttribute.Attribute.RequiresPermission)
            return true;

        if (RestrictedAttributeIds.Contains(typeAttribute.Attribute.Id))
            return false;

        var readPermission = typeAttribute.Attribute.ReadPermission;
        var updatePermission = typeAttribute.Attribute.UpdatePermission;

        return (readPermission?.Entity == null || User.HasPermission(readPermission.Entity, PermissionMode.Read))
            && (updatePermission?.Entity == null || User.HasPermission(updatePermission.Entity, PermissionMode.Update));
    }

    /// <summary>
    /// Groups conditions by their source choice attribute. A group is met when the device's current
    /// choice, or the type attribute's default when there is none, matches any condition in the
    /// group; every group must be met. Each source's own conditions are checked first, recursively.
    /// An unmet source that is editable in the bulk form yields CanBecomeSatisfied.
    /// </summary>
    private ChoiceConditionReadiness GetChoiceConditionReadiness(
        Device device,
        DeviceMachineTransition transition,
        DeviceTypeAttribute typeAttribute,
        HashSet<long> commonTransitionAttributeIds,
        HashSet<long> visitedAttributeIds
    ) {
        var choiceConditions = typeAttribute
            .ToCustomFieldTypeAttributeModel()
            .ChoiceConditions;
        if (choiceConditions == null || choiceConditions.Count <= 0)
            return ChoiceConditionReadiness.Satisfied;

        var values = device.GetCustomFieldValues();
        var extractedConditions = choiceConditions
            .Where(it => it.Choice != null && it.Choice.AttributeId != null)
            .ToArray();
        // A single condition without a choice, or whose choice has no attribute, makes the whole
        // result Invalid.
        if (extractedConditions.Length != choiceConditions.Count)
            return ChoiceConditionReadiness.Invalid;

        var conditionsByAttributeId = extractedConditions
            .GroupToLists(it => it.Choice.AttributeId!.Value, it => it);

        var attributesById = DeviceTypeAttributes
            .GetValueOrDefault(device.Id)?
            .Where(it => it.Attribute != null)
            .ToDictionary(it => it.Attribute.Id)
            ?? new Dictionary<long, DeviceTypeAttribute>();

        var hasEditableSource = false;

        var hasInapplicableSource = false;
        var hasInvalidSource = false;

        foreach (var conditions in conditionsByAttributeId) {
            var conditionTypeAttribute = attributesById.GetValueOrDefault(conditions.Key);
            var conditionAttribute = conditionTypeAttribute?.Attribute
                ?? conditions.Value.Select(it => it.Choice.Attribute).FirstOrDefault(it => it?.Id == conditions.Key);
            // The source must be a type attribute of this device and have the Choice datatype;
            // otherwise the source counts as invalid.
            if (conditionTypeAttribute == null || conditionAttribute?.Datatype != EavDatatype.Choice) {
                hasInvalidSource = true;
                continue;
            }

            // Add fails when the source is already on the current path. Example: A depends on B
            // and B depends on A, so the second visit of A is marked invalid instead of recursing
            // forever.
            if (!visitedAttributeIds.Add(conditions.Key)) {
                hasInvalidSource = true;
                continue;
            }

            // The finally block takes the source off the path, so the visited set tracks only the
            // current chain; two sibling conditions sharing a source are not mistaken for a cycle.
            try {
                var sourceReadiness = GetChoiceConditionReadiness(
                    device,
                    transition,
                    conditionTypeAttribute,
                    commonTransitionAttributeIds,
                    visitedAttributeIds
                );
                if (sourceReadiness == ChoiceConditionReadiness.Invalid) {
                    hasInvalidSource = true;
                    continue;
                }

                if (sourceReadiness == ChoiceConditionReadiness.Inapplicable) {
                    hasInapplicableSource = true;
                    continue;
                }

                var currentChoices = values
                    .CustomFieldValues(conditionAttribute, fileManager)
                    .Select(it => it.Value)
                    .OfType<AttributeChoice>()
                    .ToArray();
                // With no stored choice, the type attribute's default is treated as the current
                // choice.
                if (currentChoices.Length == 0 && conditionTypeAttribute.ChoiceDefaultValue != null)
                    currentChoices = new[] { conditionTypeAttribute.ChoiceDefaultValue };

                if (currentChoices.Any(choice => conditions.Value.Any(condition => condition.Choice?.Id == choice.Id)))
                    continue;

                // An unmet source that the user can still edit in the bulk form means the
                // condition may be met later.
                if (CanEditChoiceConditionSourceInBulkForm(device, transition, commonTransitionAttributeIds, conditions.Key)) {
                    hasEditableSource = true;
                    continue;
                }

                hasInapplicableSource = true;
            } finally {
                visitedAttributeIds.Remove(conditions.Key);
            }
        }

        // Any invalid source outranks an inapplicable one, which in turn outranks an editable one.
        if (hasInvalidSource)
            return ChoiceConditionReadiness.Invalid;

        if (hasInapplicableSource)
            return ChoiceConditionReadiness.Inapplicable;

        return hasEditableSource ? ChoiceConditionReadiness.CanBecomeSatisfied : ChoiceConditionReadiness.Satisfied;
    }

    /// <summary>
    /// Same gates as CanShowTransitionAttributeInBulkForm, plus a requirement that the source
    /// attribute has the Choice datatype.
    /// </summary>
    private bool CanEditChoiceConditionSourceInBulkForm(
        Device device,
        DeviceMachineTransition transition,
        HashSet<long> commonTransitionAttributeIds,
        long conditionAttributeId
    ) {
        if (!commonTransitionAttributeIds.Contains(conditionAttributeId))
            return false;

        var attributeIds = DeviceTransitionAttributeIds.GetValueOrDefault(device.Id)?
            .GetValueOrDefault(transition.Id)
            ?? new List<long>();
        if (!attributeIds.Contains(conditionAttributeId))
            return false;

        var typeAttribute = DeviceTypeAttributes
            .GetValueOrDefault(device.Id)?
            .FirstOrDefault(it => it.AttributeId == conditionAttributeId || it.Attribute?.Id == conditionAttributeId);
        return typeAttribute?.Attribute?.Datatype == EavDatatype.Choice
            && HasBulkFormPermissions(typeAttribute);
    }
}
