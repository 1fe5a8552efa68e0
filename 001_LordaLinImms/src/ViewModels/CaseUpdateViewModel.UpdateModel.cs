/*
 * Assembles the CaseUpdateModel for a case update form from a loaded case, an optional state
 * transition and the user's session. The case's device issues are first split into omitted ones,
 * whose device has no type or state, and the rest, which become device models built from
 * per-device metadata. It then gathers custom fields, time-and-material permissions, budget and
 * estimate flags, the user's location, and field behaviors for the current and target states. A
 * snapshot of standard field values seeds the field behavior model, and once the model exists, its
 * user, symptom, device and notified-person lists are filled through its Update methods. Every
 * query is awaited in turn on the same DataContext and cancellation token.
 */
using System.Collections.Immutable;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;

using Microsoft.EntityFrameworkCore;

using LordaLin.Imms.Actions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;

using Microsoft.Maui.Devices.Sensors;

namespace LordaLin.Imms.ViewModels;

public sealed partial class CaseUpdateViewModel : BaseUpdateViewModel
{
    public static async Task<CaseUpdateModel> GetCaseUpdateModelAsync(
        DataContext dc,
        IFileManager fileManager,
        SR @case,
        SRMachineTransition? transition,
        User? user,
        IHasUserSession? hasUserSession,
        IUserLocationService userLocationService,
        ITimeZoneOffsetProvider? timeZoneOffsetProvider = null,
        IActivityActionDataProvider? activityActionDataProvider = null,
        CancellationToken ct = default)
    {
        // The user and hasUserSession parameters are nullable in the signature, but null is
        // rejected here with ArgumentNullException. When timeZoneOffsetProvider is null,
        // TimeZoneOffset stays null. When activityActionDataProvider is null, every activity and
        // usage permission flag ends up false.
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(fileManager);
        ArgumentNullException.ThrowIfNull(@case);
        ArgumentNullException.ThrowIfNull(user);
        ArgumentNullException.ThrowIfNull(hasUserSession);

        var dbDeviceIssues = await GetDeviceIssuesAsync(dc, @case.Id, ct);

        // An issue is omitted when its device has no Type or no State. Omitted issues get no
        // device model. Their IDs are still carried on the model, along with the symptom IDs of
        // the enabled ones.
        var omittedDeviceIssues = dbDeviceIssues
            .Where(it => it.Device.Type is null || it.Device.State is null)
            .ToList();

        // Except removes exactly the issues filtered out above, so each issue lands in one list
        // only. Because Except has set semantics, it also collapses duplicate entries.
        var deviceIssues = dbDeviceIssues
            .Except(omittedDeviceIssues)
            .ToList();

        // Symptoms of disabled omitted issues are skipped. The hash set keeps a symptom shared by
        // two issues only once.
        var omittedDeviceIssueIds = omittedDeviceIssues
            .Where(it => !it.Disabled)
            .SelectMany(it => it.Symptoms.Select(symptom => symptom.Symptom.Id))
            .ToImmutableHashSet();

        // Resolve-before states are requested only for Problem categories. A null category yields
        // false.
        var deviceMetaData = await CaseUpdateDeviceMetadataQueries.GetCaseUpdateDeviceMetadataAsync(
            dc: dc,
            deviceIssues: deviceIssues,
            caseState: @case.State,
            hasUserSession: hasUserSession,
            includeResolveBeforeStates:
                @case.Category?.Type is MaintenanceCategoryType.Problem,
            ct: ct);

        var deviceModels = new List<BaseUpdateModel.DeviceModel>();

        foreach (var deviceIssue in deviceIssues)
        {
            // A device missing from the metadata gets an empty list and an empty transition set.
            // ToList and ToHashSet give each device model its own collection instead of the one
            // held in the metadata.
            var availableResolveBeforeStates = deviceMetaData
                .ResolveBeforeStatesByDeviceId
                .GetValueOrDefault(deviceIssue.Device.Id, [])
                .ToList();

            var transitions = deviceMetaData
                .TransitionsByDeviceId
                .GetValueOrDefault(deviceIssue.Device.Id, new HashSet<DeviceMachineTransition>())
                .ToHashSet();

            // ResolveBefore keeps the stored state only if it is among the available states.
            // Otherwise it falls back to the first available state, or to null if there are none.
            // An issue with no stored state stays null. For example, if the stored state is X and
            // the available states are Y and Z, the result is Y.
            deviceModels.Add(
                new(transitions)
                {
                    Id = deviceIssue.Device.Id,
                    DeviceIssueId = deviceIssue.Id,
                    Name = deviceIssue.Device.ResolveName,
                    Type = deviceIssue.Device.Type?.Name,
                    Location = deviceIssue.Device.Location?.Name,
                    Status = deviceIssue.Device.State?.Name,
                    StatusColor = deviceIssue.Device.State?.Color ?? 0,
                    OpenCasesAndTasks = deviceMetaData
                        .OpenCasesAndTasksByDeviceId
                        .GetValueOrDefault(deviceIssue.Device.Id, string.Empty),
                    Symptoms = deviceIssue
                        .Symptoms
                        .Select(
                            srSymptom 
                                => srSymptom.Symptom)
                        .ToList(),
                    Disabled = deviceIssue.Disabled,
                    IssueOccurred = deviceIssue.TimeOccurred,
                    ResolveBefore = deviceIssue.ResolveBefore is not null
                        ? availableResolveBeforeStates.Contains(deviceIssue.ResolveBefore)
                            ? deviceIssue.ResolveBefore
                            : availableResolveBeforeStates.FirstOrDefault()
                        : null,
                    ResolveBeforeStates = availableResolveBeforeStates,
                    Cause = deviceIssue.Cause,
                    Resolution = deviceIssue.Resolution,
                    IssueRestored = deviceIssue.TimeRestored
                });
        }

        // Takes a list copy of the notified persons now. They are pushed into the model at the
        // end, through UpdateNotifiedPersons.
        var notifiedPersons = @case.GetNotified().ToList();

        var customFieldsEntity = new CaseCustomFieldsEntity(@case.Id);

        // Custom fields are loaded for the case's ID and scoped to the session user, the pending
        // transition and the file manager.
        var customFieldsModel = await new GetEntityCustomFieldsAction<CaseCustomFieldsEntity>
        {
            Entity = customFieldsEntity,
            UserSyncId = hasUserSession.UserSession.UserId,
            Transition = transition,
            FileManager = fileManager
        }.Execute(dc, ct);

        TimeAndMaterialPermissions? permissions = null;

        // Without a provider, permissions stays null, and every Can* flag built from it below
        // reads false.
        if (activityActionDataProvider is not null)
        {
            permissions = await new GetTimeAndMaterialPermissionsAction(
                activityActionDataProvider)
            {
                UserId = hasUserSession.UserSession.UserId,
                CaseId = @case.Id,
                CaseTargetStateId = transition?.Target?.Id,
            }.Execute(dc, ct);
        }

        var showBudget = false;
        var allowsBudgetSelection = false;
        var canOverrideEstimatedCost = false;
        var requireInitialEstimate = false;

        // The four budget and estimate flags are computed only when the contract allows billing
        // and the case has both a state and a category. Otherwise all four stay false.
        if (@case is { Contract.AllowBilling: true, State: not null, Category: not null })
        {
            // A state counts as committed if it is either committed or closed.
            var wasCaseCommitted = @case.State.IsCommitted || @case.State.IsClosed;

            var wasTargetStateCommitted =
                transition?.Target is not null && (transition.Target.IsCommitted || transition.Target.IsClosed);

            // For example, take a DirectEntry category with EnforceBudgetFunding set, a case in an
            // open state, and a transition to a committed target. requireInitialEstimate is then
            // true. canOverrideEstimatedCost is also true, because the case itself is not yet
            // committed.
            requireInitialEstimate =
                @case.Category.EstimateType is SREstimateType.DirectEntry
                && @case.Category.EnforceBudgetFunding
                && (wasCaseCommitted || wasTargetStateCommitted);

            // With enforced funding, the estimate can no longer be overridden once the case is
            // already committed or closed. Without enforced funding, any DirectEntry category
            // allows the override.
            canOverrideEstimatedCost =
                @case.Category.EstimateType is SREstimateType.DirectEntry
                && (!@case.Category.EnforceBudgetFunding || !wasCaseCommitted);

            var showBudgetRequirement =
                @case.Category.RequireBudget
                && (wasCaseCommitted || wasTargetStateCommitted);

            showBudget = showBudgetRequirement;

            // Budget selection needs the user's contract permission. With enforced funding, it is
            // also barred once the case is closed.
            allowsBudgetSelection =
                user.CanSelectServiceBudget(@case.Contract.Id)
                && (!@case.Category.EnforceBudgetFunding || !@case.State.IsClosed);
        }

        var geolocation =
            await userLocationService.GetLocation(ct: ct);

        var tcs = @case.Assigned;

        var assignedUsers = tcs
            .Select(it => it.User)
            .ToImmutableArray();

        // Only case-level symptoms not tied to a device issue go here. Device symptoms live on the
        // device models.
        var notDeviceDependentSymptoms = @case
            .Symptoms
            .Where(it => it.DeviceIssueId is null)
            .Select(it => it.Symptom)
            .ToImmutableArray();

        var category = @case.Category;

        // Target-state behaviors are looked up only when the transition has a target. Otherwise
        // they are null, and later checks treat them as absent.
        var transitionTargetFieldBehaviors = transition?.Target is not null
            ? SRCategoryStateFieldBehaviorQueries.GetSRCategoryStateFieldBehaviors(
                dc,
                @case.ContractId,
                @case.CategoryId,
                transition.TargetId)
            : null;

        var fieldBehaviors = SRCategoryStateFieldBehaviorQueries.GetSRCategoryStateFieldBehaviors(dc, @case);

        // The due date shows only when there is a transition target, the category is
        // Configuration, and both current behaviors and category defaults are non-null. DueDate
        // must also appear in the current behaviors, the target behaviors or the defaults.
        var isDueDateVisible =
            transition?.Target is not null
            && @case.Category?.Type is MaintenanceCategoryType.Configuration
            && fieldBehaviors is not null
            && @case.Category.DefaultBehaviors is not null
            && (fieldBehaviors.ContainsKey(SRField.DueDate)
                || transitionTargetFieldBehaviors is not null
                && transitionTargetFieldBehaviors.ContainsKey(SRField.DueDate)
                || @case.Category.DefaultBehaviors.Any(it => it.Field == SRField.DueDate));

        // A missing ReportedOn falls back to local now. The same value feeds ReportedDate and the
        // due-date calculation.
        var reportedDate = @case.ReportedOn ?? DateTime.Now;

        // DueDate is cleared in the snapshot when it is not visible. The model's DueDate reads
        // from this snapshot, so it is cleared too.
        var initialValues = new SRStandardFieldValuesSnapshot
        {
            AssignedUsers = assignedUsers,
            DueDate = isDueDateVisible ? @case.DueDate : null,
            DeviceModels = ImmutableCollectionsMarshal.AsImmutableArray(deviceModels.ToArray()),
            Location = @case.Location,
            Symptoms = notDeviceDependentSymptoms,
            Cause = @case.Cause,
            Resolution = @case.Resolution,
            JobNumber = @case.JobNumber,
            EstimatedCost = @case.EstimatedCost
        };

        // The field behavior model is told which standard fields already hold values, taken from
        // the snapshot just built.
        var currentState = new SRFieldBehaviorFormModel(category, fieldBehaviors, transitionTargetFieldBehaviors, initialValues.GetNonEmptyFields(), true);

        var settings = await InstanceSettingQueries.GetInstanceSettingAsync(dc, ct);

        // The last effective update time is queried only when backdating is enabled. Otherwise
        // GetLastUsedEffectiveTime receives null.
        var lastCaseUpdateTime = hasUserSession.IsBackdatingEnabled()
            ? await CaseQueries.GetLastCaseUpdateEffectiveTimeAsync(dc, @case.Id, ct)
            : null;

        // IsDueDateEditable is true only when CalculateDueDate returns null for this priority and
        // reported date. IsBudgetVisible and IsSelectBudgetAllowed come from the same expression.
        // The estimate is required if either the budget rules or the field behaviors demand it.
        var model = new CaseUpdateModel
        {
            EntityDetails = new EntityDetailsModel(@case.Id, @case.Number ?? string.Empty, CustomFieldEntityType.Sr, @case.SyncId),
            FieldBehaviorModel = currentState,
            InitialValues = initialValues,
            User = user,
            Name = @case.Name,
            Contract = @case.Contract,
            Category = @case.Category,
            Priority = @case.Priority,
            State = @case.State,
            Location = @case.Location,
            ReportedDate = reportedDate,
            DueDate = initialValues.DueDate,
            IsDueDateVisible = isDueDateVisible && currentState.IsVisibleFormBehavior(SRField.DueDate, true),
            IsDueDateEditable = isDueDateVisible && BaseUpdateModel.CalculateDueDate(@case.Priority, reportedDate) is null,
            CanAssignCase = user.CanAssignCase(@case.Contract.Id),
            CanBeAssignedToCase = user.CanBeAssignToCase(@case.Contract.Id),
            Transition = transition,
            Resolution = @case.Resolution,
            Cause = @case.Cause,
            IsExpectedReleaseDateVisible = transition?.Target?.AllowsReleaseDate ?? false,
            IsExpectedReleaseDateRequired = transition?.Target?.RequiresReleaseDate ?? false,
            CustomFieldsModel = customFieldsModel,
            OmittedDeviceSymptomIds = omittedDeviceIssueIds,
            OmittedDeviceIssueIds = [..omittedDeviceIssues.Select(it => it.Id)],
            IsBackdatingEnabled = hasUserSession.IsBackdatingEnabled(),
            EffectiveTime = hasUserSession.GetLastUsedEffectiveTime(lastCaseUpdateTime),
            CaseListModel = new CaseListModel(@case, @case.State?.IsOpen ?? false, null, settings)
            {
                FieldBehaviorModel = currentState,
            },
            CanCreateActivity = permissions?.CanCreateActivity ?? false,
            CanCreateBillableLabor = permissions?.CanCreateBillableActivity ?? false,
            CanCreateMaterialUsage = (permissions?.TracksMaterialUsage ?? false) && (permissions?.CanUpdateMaterialUsage ?? false),
            CanCreateMiscellaneousUsage = (permissions?.TracksMiscellaneousExpenses ?? false) && (permissions?.CanUpdateMiscellaneousExpenses ?? false),
            AreActivitiesForTargetState = permissions?.AreActivitiesForTargetState ?? false,
            TimeZoneOffset = timeZoneOffsetProvider?.GetOffsetString(@case.Contract?.Calendar?.TimeZoneId),
            Budget = @case.Budget,
            EstimatedCostAmount = @case.EstimatedCost?.Amount,
            EstimatedCostCurrency = @case.EstimatedCost?.Currency ?? InternationalCurrency.Usd,
            IsBudgetVisible = @case.Contract.AllowBilling & allowsBudgetSelection,
            IsSelectBudgetAllowed = @case.Contract.AllowBilling & allowsBudgetSelection,
            IsBudgetRequired = showBudget,
            IsEstimatedCostAllowed = canOverrideEstimatedCost,
            IsEstimatedCostVisible = currentState.IsVisibleFormBehavior(SRField.Estimate, true),
            IsEstimatedCostRequired = requireInitialEstimate || currentState.IsRequired(SRField.Estimate),
            Geolocation = geolocation,
        };

        // AreDevicesVisible is read from the finished model, so this step has to follow its
        // construction. For Problem cases with visible devices, it marks the ResolveBefore field
        // as existing.
        if (@case.Category?.Type is MaintenanceCategoryType.Problem && model.AreDevicesVisible)
        {
            model.FieldBehaviorModel.UpdateFieldExists(SRField.ResolveBefore, true);
        }

        // Assignable users are loaded per contract, independent of who is already assigned.
        var assignableUsers = await CaseCreateQueries.GetCaseAssignableUsersAsync(dc, @case.Contract.Id, ct);
        
        model.UpdateAvailableUsers(assignableUsers);

        // These Update calls run after construction and the ResolveBefore adjustment. They pass
        // the same symptom, device and assigned-user collections that went into the snapshot.
        model.UpdateSymptoms(notDeviceDependentSymptoms);
        model.UpdateDeviceModels(deviceModels);
        model.UpdateAssignedUsers(assignedUsers);
        model.UpdateNotifiedPersons(notifiedPersons);

        return model; 
    }
}
