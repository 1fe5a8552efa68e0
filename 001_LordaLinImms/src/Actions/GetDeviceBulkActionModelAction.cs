using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
#if REPOSITORY_EXECUTE_COPY // used only by the other version of Execute below
using FEV = LordaLin.Imms.Client.FieldEditorsValues;
#endif

namespace LordaLin.Imms.Actions;

public sealed partial class GetDeviceBulkActionModelAction(
    IHasUserSession hasUserSession,
    IFileManager fileManager,
    IDataActionExecutor dataActionExecutor,
    ILogger logger
) : BaseAction, IDataAction<DeviceBulkActionModel> {
    private const string TypeName = nameof(GetDeviceBulkActionModelAction);

    public HashSet<long> DeviceIds { get; init; } = [];

#if REPOSITORY_EXECUTE_COPY // other version (Repository, DeviceActionModel … declared nowhere); GetDeviceBulkActionModelAction.Execute.cs holds Execute
    public async Task<DeviceBulkActionModel> Execute(DataContext dc, CancellationToken ct = default) {
        // SingleAsync throws if the session user's record is missing.
        var user = await dc.Users.SingleAsync(it => it.Id == hasUserSession.UserSession.UserId, ct);
        var repository = new Repository(dc.Database);
        var devices = await repository.Tables.Device.FetchByIds(DeviceIds);
        var models = await devices.Select(async it => {
            var devicePreviewActionFileDictionary = new Dictionary<long, byte[]?>();
            var deviceCenterImageFileDictionary = new Dictionary<long, byte[]?>();

            GetPreviewActionFiles(it, fileManager, devicePreviewActionFileDictionary);
            GetCenterImageFiles(it, fileManager, deviceCenterImageFileDictionary);

            return new DeviceActionModel(it.Id, it.GetCurrentCustomFieldData(), devicePreviewActionFileDictionary,
                deviceCenterImageFileDictionary);
        }).WhenAll(Math.Min(Environment.ProcessorCount, devices.Length));
        var deviceModelDictionary = models.ToDictionary(it => it.DeviceId);
        var context = new DeviceBulkActionModelContext(dataActionExecutor, logger, TypeName);

        // The lookup is keyed by nullable type id, so devices without a type read from the null
        // key.
        var typeAttributesByDeviceTypeId = context.ExecuteLogged(
            () => repository.Tables.DeviceTypeAttribute.GetForDevicesAsync(DeviceIds));
        var typesById = context.ExecuteLogged(() => repository.Tables.DeviceType.FetchByIdsAsync(
            typeAttributesByDeviceTypeId.Select(it => it.Key).WhereNotNull()));

        context.ExecuteLogged(() => DataIo.AddTimelineFormIds(repository, devices, deviceModelDictionary, ct));
        context.ExecuteLogged(() => repository.DeviceAuditFormLinks.AddBulkDeviceAuditFormsAsync(
            devices, deviceModelDictionary, ct));

        var typeStateBehaviorIndex = context.ExecuteLogged(
            () => FEV.FetchFieldBehaviors(repository, user, DeviceIds, FieldEditors.TypeStateCustomField));
        var pmTasksByDeviceId = context.ExecuteLogged(
            () => repository.PmTask.GetForDevicesAsync(DeviceIds));

        var deviceTypeAttributeDictionary = new Dictionary<long, ICollection<DeviceTypeAttribute>>();
        var deviceAttributeIdDictionary = new Dictionary<long, ICollection<long>>();
        var deviceRequiredAttributeIdDictionary = new Dictionary<long, ICollection<long>>();

        var deviceTransitionAttributeIdDictionary = new Dictionary<long, Dictionary<long, ICollection<long>>>();
        var deviceTransitionRequiredAttributeIdDictionary = new Dictionary<long, Dictionary<long, ICollection<long>>>();
        var deviceTransitionDictionary = new Dictionary<long, ICollection<DeviceMachineTransition>>();
        var transitionNamesWithPdfForm = new HashSet<string>();

        foreach (var device in devices) {
            try {
                BuildDeviceTransitionData(device, user, user.GetContractIds(), typeAttributesByDeviceTypeId,
                    deviceTypeAttributeDictionary, typeStateBehaviorIndex, deviceAttributeIdDictionary,
                    deviceRequiredAttributeIdDictionary, repository.DeviceMachineTransitions.TransitionsByMachineAndSource,
                    deviceTransitionDictionary, pmTasksByDeviceId, transitionNamesWithPdfForm,
                    deviceTransitionAttributeIdDictionary, deviceTransitionRequiredAttributeIdDictionary);
            } catch (ValidationException ex) {
                // The device id is prefixed to the validation context, so a failure in a bulk run
                // names the device that caused it; the first failure stops the whole build.
                throw ex with { ValidationContext = $"Device ID {device.Id}: {ex.ValidationContext}" };
            }
        }

        // The id sets are flattened across devices, so an attribute counts as required for the
        // bulk edit if any one device requires it.
        var deviceAttributeIds = deviceAttributeIdDictionary.Values.SelectMany(_ => _).ToHashSet();
        var deviceRequiredAttributeIds = deviceRequiredAttributeIdDictionary.Values.SelectMany(_ => _).ToHashSet();
        var deviceTransitionAttributeIds = deviceTransitionAttributeIdDictionary.SelectMany(it =>
            it.Value.Values.SelectMany(_ => _)).ToHashSet();
        // Attributes are fetched for the union of fields editable in the current state and fields
        // editable on any transition, so every id in the per-device maps resolves to an entry.
        var referencedAttributeIds = deviceAttributeIds.Union(deviceTransitionAttributeIds).ToArray();
        var deviceAttributes = context.ExecuteLogged(
            () => repository.Tables.DeviceAttribute.FetchByIdsAsync(referencedAttributeIds));
        var referencedAttributeDictionary = deviceAttributes.ToDictionary(it => it.Id);

        // Each device type id queries on its own scope, because the concurrent tasks cannot share
        // one context.
        var requiredDeviceTypeFileIds = typeAttributesByDeviceTypeId.Select(async attribute => {
            using var scope = dc.CreateScope(null);
            var scopedRepository = new Repository(scope.Database);
            var requiredFiles = new HashSet<long?>(
                await scopedRepository.DeviceTypeAttribute.GetRequiredFileIdsAsync(attribute.Key, [attribute.Key]));
            return new KeyValuePair<long?, HashSet<long?>>(attribute.Key, requiredFiles);
        }).WhenAll(Environment.ProcessorCount).Join();

        // Each type contributes its image, PDF cover and PDF form file ids where set; together
        // with attribute files and required type files, these make up the whole URL map.
        var typeFiles = typesById.SelectMany(it =>
            new[] { it.Value.FileId, it.Value.PdfCoverFileId, it.Value.PdfFormFileId }.WhereNotNull()).ToArray();
        var attributeFiles = referencedAttributeDictionary.Values.Select(it => it.FileId).WhereNotNull().ToArray();
        var allFiles = typeFiles.Concat(attributeFiles)
            .Concat(requiredDeviceTypeFileIds.SelectMany(it => it.Value).WhereNotNull()).ToArray();

        return new DeviceBulkActionModel(
            DeviceIds,
            deviceModelDictionary,
            typesById,
            referencedAttributeDictionary,
            typeAttributesByDeviceTypeId,
            deviceTypeAttributeDictionary,
            deviceTransitionDictionary,
            deviceTransitionAttributeIdDictionary,
            deviceTransitionRequiredAttributeIdDictionary,
            deviceAttributeIdDictionary,
            deviceRequiredAttributeIdDictionary,
            deviceAttributes.Where(it => it is { ChangeOrder: not null, ListOrder: not null }).ToDictionary(it =>
                it.Id, it => it.ListOrder!.Value),
            deviceAttributes.Where(it => it is { HasFullEditData: true } and not DeviceDateCustomField).ToDictionary(it => it.Id,
                it => deviceRequiredAttributeIds.Contains(it.Id)),
            transitionNamesWithPdfForm,
            FileUrlUtilities.GetFileUrlDictionary(allFiles, fileManager)).Initialized();
    }
#endif

    private static void BuildDeviceTransitionData(
        Device device,
        User user,
        ICollection<long> contractIds,
        ILookup<long?, DeviceTypeAttribute> typeAttributesByDeviceTypeId,
        IDictionary<long, ICollection<DeviceTypeAttribute>> deviceTypeAttributeDictionary,
        IReadOnlyDictionary<(long, long), FieldBehavior?> typeStateBehaviorIndex,
        IDictionary<long, ICollection<long>> deviceAttributeIdDictionary,
        IDictionary<long, ICollection<long>> deviceRequiredAttributeIdDictionary,
        IReadOnlyDictionary<(long, long), IReadOnlyCollection<DeviceMachineTransition>> transitionsByMachineAndSource,
        IDictionary<long, ICollection<DeviceMachineTransition>> deviceTransitionDictionary,
        IReadOnlyDictionary<long, IReadOnlyCollection<PMTask>> incompletePmTasksByDeviceId,
        ICollection<string> transitionNamesWithPdfForm,
        IDictionary<long, Dictionary<long, ICollection<long>>> deviceTransitionAttributeIdDictionary,
        IDictionary<long, Dictionary<long, ICollection<long>>> deviceTransitionRequiredAttributeIdDictionary
    ) {
        var deviceContractIds = device.GetActiveContractIds();

        // A field is offered when it carries full record data and is either global or visible for
        // the user's contracts, with read permission on the device's active contracts. Non-global
        // fields need both conditions.
        var typeAttributes = typeAttributesByDeviceTypeId[device.TypeId].Where(it =>
            it.Attribute.HasFullRecordData() &&
            (it.Attribute.Global ||
             it.Attribute.IsVisibleForContracts(contractIds) &&
             user.HasPermission(PermissionTypes.SeTypeCustomField, PermissionMode.Read, deviceContractIds))).ToList();
        deviceTypeAttributeDictionary[device.Id] = typeAttributes;

        // Only editable or required fields are kept; any other behavior drops the field from the
        // device's editable and required id sets.
        var referencedAttributeBehaviorDictionary = typeAttributes.Select(it => new {
            it.Attribute,
            behavior = GetEntityCustomFieldsAction<DeviceCustomFieldsEntity>.Behavior(
                it, device.State, null, typeStateBehaviorIndex)
        }).Where(it => it.behavior is FieldBehavior.Optional or FieldBehavior.Required)
            .ToDictionary(it => it.Attribute, it => it.behavior);

        deviceAttributeIdDictionary[device.Id] =
            referencedAttributeBehaviorDictionary.Keys.GetIds().ToHashSet();
        deviceRequiredAttributeIdDictionary[device.Id] = referencedAttributeBehaviorDictionary
            .Where(it => it.Value == FieldBehavior.Required).Select(it => it.Key.Id).ToHashSet();

        List<DeviceMachineTransition> transitions;

        // Transitions are only looked up when the device type has a state machine and the device
        // has a current state; otherwise the device gets an empty transition list.
        if (device.Type?.MachineId is { } machineId && device.StateId is { } startStateId) {
            transitions = transitionsByMachineAndSource.TryGetValue((machineId, startStateId), out var value)
                ? value.Where(it => user.CanTransitDevice(it, deviceContractIds)).ToList()
                : [];
        } else {
            transitions = [];
        }

        var transitionAttributeDictionary = new Dictionary<long, ICollection<long>>();
        var transitionRequiredAttributeDictionary = new Dictionary<long, ICollection<long>>();

        if (transitions.Any()) {
            // A device with no allowed transitions gets no entry here, unlike the per-transition
            // attribute maps below.
            deviceTransitionDictionary[device.Id] = transitions;

            // Transition names are collected once so each pending task's form categories can be
            // matched against any allowed transition by name.
            var deviceTransitionNames = transitions.Select(it => it.Name).ToHashSet();
            // Only pending tasks whose form category names one of this device's allowed
            // transitions are kept, so the per-transition check below scans a smaller list.
            var incompletePmTasksWithPdfForm = incompletePmTasksByDeviceId.TryGetValue(
                device.Id, out var pmTasksValue)
                ? pmTasksValue.Where(it =>
                    it.Form.Categories.Any(categoryLink => deviceTransitionNames.Contains(categoryLink.Category.Name)))
                    .ToList()
                : [];

            foreach (var transition in transitions) {
                // A transition gets flagged when a pending maintenance task's form has a category
                // with the same name as the transition; the match is by name, not by id.
                if (incompletePmTasksWithPdfForm.Count != 0 && incompletePmTasksWithPdfForm.Any(it =>
                        it.Form.Categories.Any(categoryLink => categoryLink.Category.Name == transition.Name)))
                    transitionNamesWithPdfForm.Add(transition.Name);

                // Behavior is evaluated again with the transition's target state, so a field can
                // be editable or required only on a particular move; the earlier pass uses null
                // for the target.
                var referencedTransitionAttributeBehaviorDictionary =
                    typeAttributes.Select(it => new {
                        it.Attribute,
                        behavior = GetEntityCustomFieldsAction<DeviceCustomFieldsEntity>.Behavior(
                            it, device.State, transition.Target, typeStateBehaviorIndex)
                    }).Where(it => it.behavior is FieldBehavior.Optional or FieldBehavior.Required)
                        .ToDictionary(it => it.Attribute, it => it.behavior);

                transitionAttributeDictionary[transition.Id] =
                    referencedTransitionAttributeBehaviorDictionary.Keys.GetIds().ToHashSet();
                transitionRequiredAttributeDictionary[transition.Id] = referencedTransitionAttributeBehaviorDictionary
                    .Where(it => it.Value == FieldBehavior.Required).Select(it => it.Key.Id).ToHashSet();
            }
        }

        // These entries are written for every device, even one with no allowed transitions, so
        // callers always find a key (possibly an empty map) for each device in the result.
        deviceTransitionAttributeIdDictionary[device.Id] = transitionAttributeDictionary;
        deviceTransitionRequiredAttributeIdDictionary[device.Id] = transitionRequiredAttributeDictionary;
    }
}
