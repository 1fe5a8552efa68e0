/*
 * Builds the pre-filled model for the new-case form from a Configuration and a Context. The
 * Configuration holds values to prefill, and GetConfigurationForTemplateAsync can build it from a
 * case template. The Context holds the devices and the related or follow-up task. Each public
 * method runs its database work through dataActionExecutor.Run, which supplies the DataContext.
 * Callers typically fetch the custom-fields model with GetCustomFieldsModelAsync before calling
 * BuildAsync. BuildAsync copies the configured custom-field values into that model in place and
 * then stores it on the result. Along the way it narrows the configured users, symptoms and
 * notified persons to what the contract and permissions allow.
 */
#pragma warning disable IDE0007 // Use implicit type
#nullable enable annotations
namespace LordaLin.Imms.Utilities;

using System.Collections.Immutable;
using DynamicData;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;


/// <summary>
/// Dependencies come in through the primary constructor. Each one is rejected when null and kept in
/// a readonly field of the same name, which the methods below use.
/// </summary>
public sealed class CaseCreateModelBuilder(
    IHasUserSession hasUserSession,
    IDataActionExecutor dataActionExecutor,
    IFileManager fileManager,
    ITimeZoneOffsetProvider timeZoneOffsetProvider)
{
    private readonly IHasUserSession hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
    private readonly IDataActionExecutor dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
    private readonly IFileManager fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
    private readonly ITimeZoneOffsetProvider timeZoneOffsetProvider = timeZoneOffsetProvider ?? throw new ArgumentNullException(nameof(timeZoneOffsetProvider));

    /// <summary>
    /// Values to prefill on the form. Contract and Category must be set to non-null values, because
    /// BuildAsync throws ArgumentNullException otherwise. The collections default to empty
    /// immutable sets, so an unset collection reads as "nothing to prefill".
    /// </summary>
    public sealed class Configuration
    {
        public required Contract? Contract { get; init; }
        public required SRCategory? Category { get; init; }
        public Priority? Priority { get; init; } = null;
        public JobNumber? JobNumber { get; init; }
        public string? Name { get; init; }
        public string? Description { get; init; }
        public DeviceState? ResolveBefore { get; init; } = null;
        public ICollection<Symptom> Symptoms { get; init; } = ImmutableHashSet<Symptom>.Empty;
        public ICollection<User> AssignedUsers { get; init; } = ImmutableHashSet<User>.Empty;
        public SRFieldBehaviorFormModel? FieldBehaviorModel { get; init; } = null;
        public ICollection<Person> NotifiedPersons { get; init; } = ImmutableHashSet<Person>.Empty;
        public ICollection<IEavValue> CustomFieldValues { get; init; } = ImmutableHashSet<IEavValue>.Empty;
    }

    /// <summary>
    /// Caller-side data for the new case. BuildAsync uses Devices without a null check, so callers
    /// pass a collection, which may be empty. Name is used only when Configuration.Name is null.
    /// </summary>
    public sealed class Context
    {
        public required IReadOnlyCollection<Device>? Devices { get; init; } = Array.Empty<Device>();
        public long? FollowUpTaskId { get; init; } = null;
        public long? RelatedTaskId { get; init; } = null;
        public long? RelatedFormFieldId { get; init; } = null;
        public string? Name { get; init; } = null;
        public bool ShouldNavigateToObject { get; init; } = false;
        public DrawingPinModel? DrawingPinModel { get; init; } = null;
    }

    /// <summary>
    /// Each flag is resolved once per build by ResolveCaseCreatePermissions from the user's
    /// contract and global permissions.
    /// </summary>
    private sealed record CaseCreatePermissions(
        bool CanBeAssignedToCase,
        bool CanUpdateReportedOnDate,
        bool CanSelectInitialPriority,
        bool CanUpdateOccurredOnDate);

    /// <summary>
    /// Resolves to null when no template with this id is found.
    /// </summary>
    public Task<Configuration?> GetConfigurationForTemplateAsync(long templateId, CancellationToken ct = default)
        => this.dataActionExecutor.Run((dc, ct) => GetConfigurationForTemplateAsync(dc, templateId, ct), ct);

    /// <summary>
    /// A null result means the custom-fields action threw InvalidOperationException. That error is
    /// reported with the contract and category sync ids and then swallowed. Any other exception
    /// propagates to the caller.
    /// </summary>
    public async Task<EntityCustomFieldsModel?> GetCustomFieldsModelAsync(Contract contract, SRCategory category, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(contract);
        ArgumentNullException.ThrowIfNull(category);

        EntityCustomFieldsModel? customFieldsModel = null;

        var entity = new NewCaseCustomFieldsEntity(contract.Id, category.Id);

        await this.dataActionExecutor.Run(
            async (dc, ct) =>
            {
                try
                {
                    // The lambda assigns the captured local. Run is awaited before the return
                    // below, so the assigned value is visible to it.
                    customFieldsModel = await new GetEntityCustomFieldsAction<NewCaseCustomFieldsEntity>()
                    {
                        Entity = entity,
                        UserSyncId = this.hasUserSession.UserSession.UserId,
                        FileManager = fileManager
                    }.Execute(dc, ct);
                }
                catch (InvalidOperationException ex)
                {
                    CrashHelper.TrackError(ex,
                        new Dictionary<string, string>()
                        {
                            { "ContractId", contract.SyncId?.ToString() ?? string.Empty },
                            { "CategoryId", category.SyncId?.ToString() ?? string.Empty }
                        });

                    ExceptionHandler.OnIgnoredException(ex);
                }
            }, ct);

        return customFieldsModel;
    }

    /// <summary>
    /// Any exception, including a null contract or category dereferenced inside the try, is
    /// swallowed and yields SRFieldBehaviorFormModel.Default. Unlike ResolveFieldBehaviorModel, no
    /// preset standard fields are passed here.
    /// </summary>
    public async Task<SRFieldBehaviorFormModel> GetFieldBehaviorModelAsync(Contract contract, SRCategory category, CancellationToken ct = default)
    {
        try
        {
            var entity = new NewCaseCustomFieldsEntity(contract.Id, category.Id);

            return await this.dataActionExecutor.Run(
                async (dc, ct) =>
                {
                    // Field behaviors depend on the state a new case of this contract and category
                    // would start in. When there is no state, null is passed as the state id.
                    var state = await entity.GetCurrentStateAsync(dc, ct);
                    var fieldBehaviors = SRCategoryStateFieldBehaviorQueries.GetSRCategoryStateFieldBehaviors(dc,
                        contract.Id,
                        category.Id,
                        state?.Id);

                    // When behaviors were found, an empty dictionary is passed for existing
                    // values, because a new case has none yet. When none were found, null is
                    // passed instead.
                    var existingValueFieldBehaviors = fieldBehaviors is null ? null : new Dictionary<SRField, FieldBehavior>();

                    return new SRFieldBehaviorFormModel(
                        category,
                        existingValueFieldBehaviors,
                        fieldBehaviors,
                        null,
                        false);
                }, ct);
        }
        catch (Exception ex)
        {
            ExceptionHandler.OnIgnoredException(ex);

            return SRFieldBehaviorFormModel.Default;
        }
    }

    /// <summary>
    /// Argument checks run before the executor is entered, so invalid input fails at once rather
    /// than inside the database work.
    /// </summary>
    public Task<CaseUpdateModel> BuildAsync(Configuration configuration, Context context, EntityCustomFieldsModel? customFieldsModel, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(configuration.Contract);
        ArgumentNullException.ThrowIfNull(configuration.Category);

        return this.dataActionExecutor.Run(
            (dc, ct) => BuildAsync(dc, configuration, context, customFieldsModel, ct), ct);
    }

    /// <summary>
    /// Runs inside the executor's DataContext. It loads the user and contract, derives every
    /// prefilled value, builds the model, and then pushes collections and an initial-values
    /// snapshot into it. Several steps depend on earlier ones, for example location feeds the
    /// default job number and the standard-field set.
    /// </summary>
    private async Task<CaseUpdateModel> BuildAsync(
        DataContext dc,
        Configuration configuration,
        Context context,
        EntityCustomFieldsModel? customFieldsModel,
        CancellationToken ct)
    {
        // The session user must resolve for this contract; otherwise the build aborts with
        // InvalidOperationException.
        var user = await UserQueries.GetUserForContractAsync(dc, this.hasUserSession, configuration.Contract!.Id, ct)
            ?? throw new InvalidOperationException("user");

        var contract = await ContractQueries.GetContractForCaseEditAsync(dc, configuration.Contract.Id, ct);

        // This query is only composed here, not executed. It is embedded as a subquery in the
        // symptom lookup below, so both run as one database query.
        var srCategorySymptomPaths =
            from cs in dc.Set<SRCategorySymptom>()
            where cs.CategoryId == configuration.Category!.Id && cs.Symptom.MaterializedPath != null
            select cs.Symptom.MaterializedPath.Path;

        // Collects ids of symptoms whose materialized path starts with the path of any symptom
        // linked to the category. This matches the linked symptoms and, through the path prefix,
        // symptoms beneath them.
        var symptomIds = await dc.Set<Symptom>()
            .Where(it => it.MaterializedPath != null &&
                         srCategorySymptomPaths.Any(path => it.MaterializedPath!.Path.StartsWith(path)))
            .Select(it => it.Id)
            .Distinct()
            .ToListAsync(ct);

        // When the category yields no symptom ids, the configured symptoms pass through
        // unfiltered. Otherwise only configured symptoms inside the category's symptom set are
        // kept.
        var symptoms = symptomIds.Count == 0
            ? configuration.Symptoms
            : configuration.Symptoms
                .Where(it => symptomIds.Contains(it.Id))
                .ToHashSet();

        var defaultReportedDate = GetDefaultReportedDate(contract.Calendar);

        var (devices, deviceModels) = await BuildCaseDeviceModelsAsync(
            dc,
            configuration,
            context.Devices!,
            symptoms,
            defaultReportedDate,
            ct);

        var permissions = ResolveCaseCreatePermissions(user, contract);

        // Mutates customFieldsModel in place before it is assigned to the model below.
        ApplyCustomFieldValues(configuration, customFieldsModel);

        var instanceSetting = await InstanceSettingQueries.GetInstanceSettingAsync(dc, ct);
        var followUpTask = context.FollowUpTaskId is { } followUpTaskId
            ? await GetTaskAsync(dc, followUpTaskId, ct)
            : null;

        var calendar = await ContractQueries.GetContractCalendarAsync(dc, contract.Id, ct);
        // Takes the location of the first device whose location is linked to this contract. Device
        // locations outside the contract are ignored, and the result is null if none match.
        var location = devices.FirstOrDefault(it => it.Location is { Contracts: var contracts } && contracts.Any(contractLocation => contractLocation.ContractId == contract.Id))?.Location;

        // Job numbers require the instance setting, the user's read permission, and at least one
        // job number on the contract. A configured job number wins; otherwise the contract default
        // for the chosen location is fetched.
        var isJobNumberAllowed = (instanceSetting?.AllowJobNumbers ?? false) && UserPermissionJobNumberExtensions.CanReadJobNumber(user, contract.Id);
        var hasJobNumbers = isJobNumberAllowed
            && await CaseCreateQueries.HasCaseJobNumbersAsync(dc, contract, ct);

        var jobNumber = hasJobNumbers
            ? configuration.JobNumber ?? await CaseCreateQueries.GetDefaultCaseJobNumberAsync(dc, contract.Id, location?.Id, ct)
            : null;

        bool canAssignCase = UserPermissionCaseExtensions.CanAssignCase(user, contract.Id);

        var entity = new NewCaseCustomFieldsEntity(contract.Id, configuration.Category!.Id);
        var state = (SRState?)await entity.GetCurrentStateAsync(dc, ct);

        var (isBudgetRequired, isEstimatedCostAllowed, isEstimatedCostRequired) = GetBillingRequirements(contract, configuration.Category, state);

        // The configured priority is honoured only if the user may select an initial priority.
        // Otherwise the contract priority with the smallest PriorityNum is used. For example,
        // priorities numbered 2, 1 and 3 give priority 1. With no contract priorities, priority
        // stays null.
        Priority? priority = null;
        if (permissions.CanSelectInitialPriority && configuration.Priority is not null)
        {
            priority = configuration.Priority;
        }
        else if (await CaseCreateQueries.GetContractPrioritiesAsync(dc, contract.Id, ct) is { Count: > 0 } priorities)
        {
            priority = priorities.MinBy(it => it.PriorityNum);
        }

        var availableUsers = await CaseCreateQueries.GetCaseAssignableUsersAsync(dc, contract.Id, ct);
        // Configured assignees are kept only if the user may assign cases, and then only those in
        // the contract's assignable list.
        var assignedUsers = canAssignCase
            ? configuration.AssignedUsers.Where(availableUsers.Contains).ToHashSet()
            : new HashSet<User>();

        var defaultAssignedUsers = new HashSet<User>();
        // Contract default assignees are added for Problem categories when no assignee survived
        // the filter. This applies even when the user lacks permission to assign.
        if (assignedUsers.Count == 0 &&
            configuration.Category.Type == MaintenanceCategoryType.Problem &&
            contract.DefaultAssignees.Count > 0)
        {
            defaultAssignedUsers.UnionWith(contract.DefaultAssignees.Select(it => it.User));
            assignedUsers.UnionWith(defaultAssignedUsers);
        }

        // Records which standard fields already carry a value. A non-empty set makes
        // ResolveFieldBehaviorModel build a fresh behavior model instead of reusing the configured
        // one.
        var standardFieldExistence = new HashSet<SRField>();

        if (assignedUsers.Count > 0)
            standardFieldExistence.Add(SRField.Assignee);

        if (jobNumber is not null)
            standardFieldExistence.Add(SRField.JobNumber);

        if (configuration.Description is not null)
            standardFieldExistence.Add(SRField.Description);

        if (location is not null)
            standardFieldExistence.Add(SRField.Location);

        // Null when the contract has no service terms or estimated cost. The estimate is marked
        // present only when an amount exists.
        var rawEstimate = contract.ContractServiceTerms?.EstimatedCost?.Amount;
        if (rawEstimate.HasValue)
            standardFieldExistence.Add(SRField.Estimate);

        var fieldBehaviorModel = ResolveFieldBehaviorModel(
            dc,
            configuration,
            contract,
            state,
            standardFieldExistence);

        var reportedDate = defaultReportedDate;

        // Visibility flags combine the field-behavior model with permissions and settings. For
        // example, the due date needs both a visible field behavior and the initial-priority
        // permission. The description needs both the instance setting and a visible field
        // behavior.
        var model = new CaseUpdateModel()
        {
            IsCreate = true,
            EntityDetails = new EntityDetailsModel(null, string.Empty, CustomFieldEntityType.Sr),
            FieldBehaviorModel = fieldBehaviorModel,
            ReportedDate = reportedDate,
            IsReportedDateVisible = configuration.Category.Type == MaintenanceCategoryType.Problem,
            User = user,
            Contract = contract,
            Category = configuration.Category,
            Priority = priority,
            State = state,
            Location = location,
            IsJobNumberAllowed = hasJobNumbers && fieldBehaviorModel.IsVisibleFormBehavior(SRField.JobNumber, true),
            JobNumber = jobNumber,
            IsDueDateVisible = fieldBehaviorModel.IsVisibleFormBehavior(SRField.DueDate, true) && permissions.CanSelectInitialPriority,
            IsBudgetVisible = contract.AllowBilling && UserPermissionCaseExtensions.CanSelectServiceBudget(user, contract.Id),
            IsSelectBudgetAllowed = contract.AllowBilling && UserPermissionCaseExtensions.CanSelectServiceBudget(user, contract.Id),
            IsBudgetRequired = isBudgetRequired,
            IsEstimatedCostAllowed = isEstimatedCostAllowed,
            IsEstimatedCostVisible = fieldBehaviorModel.IsVisibleFormBehavior(SRField.Estimate, true),
            IsEstimatedCostRequired = isEstimatedCostRequired || fieldBehaviorModel.IsRequired(SRField.Estimate),
            IsExternalNumberAllowed = contract.IsExternalNumberAllowed,
            IsExternalNumberRequired = contract.IsExternalNumberRequired,
            IsExternalNumberUnique = contract.IsExternalNumberUnique,
            CanAssignCase = canAssignCase,
            CanBeAssignedToCase = permissions.CanBeAssignedToCase,
            CanSelectInitialPriority = permissions.CanSelectInitialPriority,
            CanUpdateReportedOnDateForCase = permissions.CanUpdateReportedOnDate,
            CanUpdateOccuredOnDateForCase = permissions.CanUpdateOccurredOnDate,
            CustomFieldsModel = customFieldsModel,
            IsCaseDescriptionAllowed = (instanceSetting?.AllowSrDescription ?? false) &&
                                       fieldBehaviorModel.IsVisibleFormBehavior(SRField.Description, true),
            FollowUpTaskName = followUpTask?.Name ?? followUpTask?.TaskTemplate?.Name ?? followUpTask?.Form?.Name,
            RelatedTaskId = context.RelatedTaskId,
            RelatedFormFieldId = context.RelatedFormFieldId,
            Name = configuration.Name ?? context.Name,
            CaseDescription = configuration.Description,
            IsBackdatingEnabled = this.hasUserSession.IsBackdatingEnabled(),
            EffectiveTime = this.hasUserSession.GetLastUsedEffectiveTime(),
            ShouldNavigateToObject = context.ShouldNavigateToObject,
            EstimatedCostAmount = rawEstimate,
            EstimatedCostCurrency = contract.ContractServiceTerms?.EstimatedCost?.Currency,
            TimeZoneOffset = timeZoneOffsetProvider.GetOffsetString(calendar?.TimeZoneId),
            DrawingPinModel = context.DrawingPinModel
        };

        // This check reads a property of the finished model, so it can only run after
        // construction. It marks ResolveBefore as an existing field in the behavior model.
        if (model.AreDevicesVisible)
        {
            model.FieldBehaviorModel.UpdateFieldExists(SRField.ResolveBefore, true);
        }

        model.UpdateResolveBefore(deviceModels);
        model.UpdateSymptoms(symptoms);
        model.UpdateDeviceModels(deviceModels);
        model.UpdateAvailableUsers(availableUsers);

        // The model is left untouched when no users are assigned.
        if (assignedUsers.Count > 0)
        {
            model.UpdateAssignedUsers(assignedUsers);
        }

        // The snapshot is taken after all Update calls, so it reflects the prefilled values.
        // EstimatedCost is copied from whatever InitialValues the model held before this
        // assignment.
        model.InitialValues = new SRStandardFieldValuesSnapshot
        {
            AssignedUsers = [..model.AssignedUsers.Items.ToArray()],
            DueDate = model.DueDate,
            CaseDescription = model.CaseDescription,
            DeviceModels = [..model.DeviceModels.Items.ToArray()],
            Location = model.Location,
            Symptoms = [..model.Symptoms.Items.ToArray()],
            Cause = model.Cause,
            Resolution = model.Resolution,
            JobNumber = model.JobNumber,
            EstimatedCost = model.InitialValues.EstimatedCost
        };

        var userPermissionsMap = await CaseCreateQueries.GetCaseAssignableUserPermissionsAsync(dc, contract.Id, ct);

        var persons = await CaseCreateQueries.GetCasePersonsAsync(dc, ct);
        // Configured notified persons are kept only if they are among the case persons and
        // notifiable under the contract's user permissions.
        var notifiedPersons = configuration.NotifiedPersons
            .Where(person =>
                persons.Contains(person) &&
                CaseCreateQueries.IsCaseNotifiablePerson(person, userPermissionsMap, contract.Id))
            .ToHashSet();

        // The current user is always notified. The set ignores the add if the user is already
        // present.
        notifiedPersons.Add(user);

        model.UpdateNotifiedPersons(notifiedPersons);

        return model;
    }

    /// <summary>
    /// Loads device metadata in one query for all devices, then maps each device to a form row.
    /// Resolve-before states are requested only for Problem categories, so other categories get
    /// empty lists. The returned device list is a copy of the input in the same order.
    /// </summary>
    private async Task<(List<Device> Devices, List<BaseUpdateModel.DeviceModel> DeviceModels)> BuildCaseDeviceModelsAsync(
        DataContext dc,
        Configuration configuration,
        IReadOnlyCollection<Device> devices,
        ICollection<Symptom> symptoms,
        DateTime date,
        CancellationToken ct)
    {
        var metadata = await CaseUpdateDeviceMetadataQueries.GetCaseUpdateDeviceMetadataAsync(
            dc,
            devices,
            caseState: null,
            hasUserSession: this.hasUserSession,
            includeResolveBeforeStates: configuration.Category!.Type == MaintenanceCategoryType.Problem,
            includeTransitions: false,
            ct);

        var deviceModels = new List<BaseUpdateModel.DeviceModel>(devices.Count);

        foreach (var device in devices)
        {
            var resolveBeforeStates = metadata.ResolveBeforeStatesByDeviceId.GetValueOrDefault(device.Id, []).ToList();
            // A single available state is chosen automatically. Otherwise the configured
            // ResolveBefore is used only when exactly one device is involved and that state is
            // among the device's options. For example, two devices with two states each get null.
            DeviceState? resolveBefore = resolveBeforeStates.Count == 1 ? resolveBeforeStates.First() :
                (devices.Count == 1 && configuration.ResolveBefore is not null && resolveBeforeStates.Contains(configuration.ResolveBefore)
                    ? configuration.ResolveBefore
                    : null);

            var model = new BaseUpdateModel.DeviceModel
            {
                Id = device.Id,
                Name = device.ResolveName,
                StatusColor = device.State?.Color ?? 0,
                IssueOccurred = configuration.Category!.Type == MaintenanceCategoryType.Problem
                    ? date
                    : null,
                ResolveBeforeStates = resolveBeforeStates,
                ResolveBefore = resolveBefore,
                OpenCasesAndTasks = metadata.OpenCasesAndTasksByDeviceId.GetValueOrDefault(device.Id, string.Empty),
                Symptoms = symptoms
            };

            if (device.Type is not null)
                model.Type = device.Type.Name;

            if (device.Location is not null)
                model.Location = device.Location.Name;

            if (device.State is not null)
                model.Status = device.State.Name;

            deviceModels.Add(model);
        }

        return (devices.ToList(), deviceModels);
    }

    private void ApplyCustomFieldValues(Configuration configuration, EntityCustomFieldsModel? customFieldsModel)
    {
        // Does nothing when there are no configured values or no model to fill.
        if (configuration.CustomFieldValues.Count == 0 || customFieldsModel is null) return;

        // Values without an attribute id cannot be matched to a field and are dropped. Looking up
        // a missing key in the lookup yields an empty sequence rather than an error.
        var valuesByAttributeId = configuration.CustomFieldValues
            .Where(it => it.AttributeId.HasValue)
            .ToLookup(it => it.AttributeId!.Value);

        foreach (var group in customFieldsModel.Groups)
        {
            foreach (var field in customFieldsModel.GroupTypeMap.GetOrDefault(group, ArraySegment<CustomField>.Empty))
            {
                // Hidden or read-only fields keep their existing values.
                if (!field.IsVisible || field.IsReadOnly)
                    continue;

                var values = valuesByAttributeId[field.TypeAttributeModel.Attribute.Id]
                    .CustomFieldValues(field.TypeAttributeModel.Attribute, this.fileManager, isCopy: true);

                // Existing values are cleared only when the configuration supplies replacements,
                // so a field's current values stay when nothing matches.
                if (values.Any())
                    field.Values.Clear();

                field.Values.AddRange(values);
            }
        }
    }

    /// <summary>
    /// Returns all false when billing is off or the new case has no initial state. For example,
    /// with DirectEntry estimates and an uncommitted, unclosed state, estimated cost is allowed but
    /// not required.
    /// </summary>
    private static (bool IsBudgetRequired, bool IsEstimatedCostAllowed, bool IsEstimatedCostRequired) GetBillingRequirements(Contract contract, SRCategory category, SRState? state)
    {
        if (!contract.AllowBilling || state is null)
        {
            return (false, false, false);
        }

        // Budget and estimate requirements apply only when the initial state is committed or
        // closed.
        var isApplicable = state.IsCommitted || state.IsClosed;
        return (
            IsBudgetRequired: category.RequireBudget && isApplicable,
            IsEstimatedCostAllowed: category.EstimateType == SREstimateType.DirectEntry,
            IsEstimatedCostRequired: (category.EstimateType == SREstimateType.DirectEntry && category.EnforceBudgetFunding) && isApplicable
        );
    }

    /// <summary>
    /// Each flag is granted by the contract-level permission or by the matching global update
    /// permission. The exception is CanBeAssignedToCase, which checks the contract only.
    /// </summary>
    private static CaseCreatePermissions ResolveCaseCreatePermissions(User user, Contract contract)
        => new(
            CanBeAssignedToCase: user.CanBeAssignToCase(contract.Id),
            CanUpdateReportedOnDate: user.CanUpdateReportedOnDate(contract.Id) ||
                                     user.HasGlobalPermission(PermissionTypes.CaseReportedOn, PermissionMode.Update),
            CanSelectInitialPriority: user.CanSelectInitialPriority(contract.Id) ||
                                      user.HasGlobalPermission(PermissionTypes.CaseSelectInitialPriority, PermissionMode.Update),
            CanUpdateOccurredOnDate: user.CanUpdateOccuredOnDate(contract.Id) ||
                                     user.HasGlobalPermission(PermissionTypes.CaseOccurredOn, PermissionMode.Update));

    private static SRFieldBehaviorFormModel ResolveFieldBehaviorModel(
        DataContext dc,
        Configuration configuration,
        Contract contract,
        SRState? state,
        ISet<SRField> presetStandardFields)
    {
        // The configured behavior model is reused only when no standard field was prefilled.
        // Otherwise a new model is built that knows which standard fields already exist.
        if (configuration.FieldBehaviorModel is not null && presetStandardFields.Count == 0)
        {
            return configuration.FieldBehaviorModel;
        }

        var fieldBehaviors = SRCategoryStateFieldBehaviorQueries
            .GetSRCategoryStateFieldBehaviors(dc, contract.Id, configuration.Category!.Id, state?.Id);
        var existingValueFieldBehaviors = fieldBehaviors is null ? null : new Dictionary<SRField, FieldBehavior>();

        return new SRFieldBehaviorFormModel(
            configuration.Category,
            existingValueFieldBehaviors,
            fieldBehaviors,
            presetStandardFields,
            false);
    }

    /// <summary>
    /// Maps a case template to a Configuration. Devices themselves are not carried over, since they
    /// come from the Context.
    /// </summary>
    private static async Task<Configuration?> GetConfigurationForTemplateAsync(DataContext dc, long templateId, CancellationToken ct)
    {
        var entity = await CaseCreateQueries.GetCaseTemplateForCreateAsync(dc, templateId, ct);
        if (entity is null)
        {
            return null;
        }

        // When the template has devices, symptoms come from its device entries; otherwise from the
        // template's own list. Disabled symptoms are dropped either way, and the set removes
        // duplicates across devices.
        ICollection<Symptom> symptoms = entity.Devices.Count > 0
            ? new HashSet<Symptom>(entity.Devices
                .SelectMany(it => it.Symptoms)
                .Select(it => it.Symptom)
                .Where(it => !it.Disabled))
            : new HashSet<Symptom>(entity.Symptoms
                .Select(it => it.Symptom)
                .Where(it => !it.Disabled));

        // A disabled template priority is dropped, so BuildAsync falls back to permissions and
        // contract priorities. ResolveBefore is taken only when the template has exactly one
        // device.
        return new Configuration
        {
            Contract = entity.Contract,
            Category = entity.Category,
            Priority = entity.Priority.Disabled ? null : entity.Priority,
            JobNumber = entity.JobNumber,
            Name = entity.Name,
            Description = entity.Description,
            ResolveBefore = entity.Devices.Count == 1 ? entity.Devices.First().ResolveBefore : null,
            Symptoms = symptoms,
            AssignedUsers = entity.Assigned.Select(it => it.User).ToHashSet(),
            NotifiedPersons = entity.PersonNotificationSubscribers.Select(it => it.Person).ToHashSet(),
            CustomFieldValues = entity.GetCustomFieldValues()
        };
    }

    /// <summary>
    /// Loads the task together with its template and form, because the follow-up name falls back
    /// from the task name to the template name, then to the form name.
    /// </summary>
    private static Task<ImmsTask?> GetTaskAsync(DbContext dc, long taskId, CancellationToken ct)
        => dc.Set<ImmsTask>()
            .Include(it => it.TaskTemplate)
            .Include(it => it.Form)
            .FirstOrDefaultAsync(it => it.Id == taskId, ct);

    /// <summary>
    /// Uses the machine's current time rounded to minutes as the starting value.
    /// </summary>
    private static DateTime GetDefaultReportedDate(WorkCalendar? calendar)
        => GetDefaultReportedDate(calendar, DateTime.Now.RoundDateToMinutes());

    /// <summary>
    /// Reads localDate as wall-clock time in the calendar's zone, converts it to machine-local
    /// time, and returns the earlier of the two. For example, on a UTC+2 machine with a UTC+5
    /// calendar, 12:00 becomes 09:00 and 09:00 is returned. With a UTC-5 calendar, 12:00 becomes
    /// 19:00, so 12:00 is kept.
    /// </summary>
    private static DateTime GetDefaultReportedDate(WorkCalendar? calendar, DateTime localDate)
    {
        // Without a calendar or time zone id, the local time is returned unchanged.
        if (string.IsNullOrWhiteSpace(calendar?.TimeZoneId))
            return localDate;

        try
        {
            var calendarTimeZone = TimeZoneConverter.TZConvert.GetTimeZoneInfo(calendar.TimeZoneId);
            var calendarNow = TimeZoneInfo.ConvertTime(
                DateTime.SpecifyKind(localDate, DateTimeKind.Unspecified),
                calendarTimeZone,
                TimeZoneInfo.Local);

            return calendarNow < localDate ? calendarNow : localDate;
        }
        catch
        {
            return localDate;
        }
    }
}
