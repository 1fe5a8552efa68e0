/*
 * Defines FluentValidation rules for a case form model that is used to create, edit or update a
 * case. All rules are registered once in the constructor and nested under When conditions that
 * read the model's mode flags (IsCreate, IsEdit, IsUpdate), visibility flags and field-behavior
 * settings. The largest group applies only to problem-category cases. It uses case-level rules
 * when no devices are visible and per-device rules over VisibleDevices when some are. Later groups
 * check dates against the clock and the reported date, budget scope, estimated cost, external
 * number uniqueness, custom fields, backdated effective time and transition activities. Three
 * MustAsync rules query the DbContext given to the constructor, so once any of them applies,
 * validation has to go through ValidateAsync.
 */
using System.Linq.Expressions;

using FluentValidation;

using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Utilities;

using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Models.Validators;

/// <summary>
/// Sealed validator; every rule lives in the constructor, so each instance carries the same rule
/// set, bound to the one DbContext it was built with.
/// </summary>
public sealed class CaseUpdateModelValidator : BaseUpdateModelValidator<CaseUpdateModel>
{
    /// <summary>
    /// The DbContext is captured by the asynchronous rule lambdas and by CustomFieldValidator, so
    /// it must stay usable for as long as this validator instance is used.
    /// </summary>
    public CaseUpdateModelValidator(DbContext dc) : base(dc)
    {
        // Fails fast on a null context, since the async rules below would otherwise only fail
        // later, when they first query the database.
        ArgumentNullException.ThrowIfNull(dc);

        // ASSIGNED TO
        When(model => model.AreAssignedUsersVisible && model.FieldBehaviorModel.IsRequired(SRField.Assignee), () =>
        {
            // The rule is keyed to "Assignees" rather than the AssignedUsers property path, so the
            // error attaches to whichever UI field binds that name.
            RuleFor(model => model.AssignedUsers)
                .Must(assignedUsers => assignedUsers.Items.Any())
                .OverridePropertyName("Assignees")
                .WithName(AppResources.AssignedTo)
                .WithMessage(AppResources.PropertyNameDashValueIsNotSet);
        });

        // DUE DATE
        When(model => model.IsDueDateVisible && model.FieldBehaviorModel.IsRequired(SRField.DueDate), () =>
        {
            // NotNull only rejects a missing date here; whether a present date is in the future or
            // after the report time is checked by the create and due-date rules further down.
            RuleFor(model => model.DueDate).NotNull()
                .WithMessage(AppResources.PropertyNameDashValueIsNotSet);
        });

        // Every rule inside this block applies only when the case has a category whose Type is
        // Problem; a null Category never enters it.
        When(model => model is { Category.Type: MaintenanceCategoryType.Problem }, () =>
        {
            // DESCRIPTION (single-line)
            When(model => model.IsCaseDescriptionAllowed && model.FieldBehaviorModel.IsRequired(SRField.Description), () =>
            {
                // IsNullOrEmpty rejects null and "" but accepts a whitespace-only description.
                RuleFor(model => model.CaseDescription)
                    .Must(caseDescription => !String.IsNullOrEmpty(caseDescription))
                    .WithName(AppResources.Description)
                    .WithMessage(AppResources.PropertyNameDashValueIsNotSet);
            });

            // JOB NUMBER
            When(model => model.IsJobNumberAllowed && model.FieldBehaviorModel.IsRequired(SRField.JobNumber), () =>
            {
                // JobNumber is only checked for null, so any non-null value passes.
                RuleFor(model => model.JobNumber).NotNull()
                    .WithMessage(AppResources.PropertyNameDashValueIsNotSet);
            });

            // ISSUES
            When(model => model.FieldBehaviorModel.IsCurrentlyRequiredForFormValidation(SRField.Symptom, true), () =>
            {
                // The case-level symptom list is only required on a new (non-edit) form with no
                // visible devices; when devices are visible, each device's own Symptoms are
                // checked by the rule under the same condition further down.
                When(model => !model.IsEdit && !model.VisibleDevices.Any(), () =>
                {
                    // The whole model is validated so the rule can read Symptoms.Items, and
                    // OverridePropertyName moves the error onto "Symptoms".
                    RuleFor(model => model)
                        .Must(model => model.Symptoms.Items.Any())
                        .OverridePropertyName("Symptoms")
                        .WithName(AppResources.Issues)
                        .WithMessage(AppResources.PropertyNameDashValueIsNotSet);
                });
            });

            // SUMMARY
            When(model => model is { IsCreate: true }, () =>
            {
                // Summary is required only on create; an empty string fails just like null.
                RuleFor(model => model.Name)
                    .Must(name => !String.IsNullOrEmpty(name))
                    .WithName(AppResources.Summary)
                    .WithMessage(AppResources.PropertyNameDashValueIsNotSet);
                // When devices are visible, ResolveBefore is required either once for the case or
                // per device, depending on whether the case-level field is shown.
                When(model => model.VisibleDevices.Any(), () =>
                {
                    // The case-level field wins: if it is visible, only model.ResolveBefore is
                    // checked and device values are ignored.
                    When(model => model.IsResolveBeforeVisible, () =>
                    {
                        When(model => model.FieldBehaviorModel.IsRequired(SRField.ResolveBefore), () =>
                        {
                            RuleFor(model => model.ResolveBefore).NotNull()
                                .WithMessage(AppResources.PropertyNameDashValueIsNotSet);
                        });
                    }).Otherwise(() =>
                    {
                        // Otherwise the requirement moves to the devices, and only those that show
                        // their own ResolveBefore field are checked.
                        When(model => model.FieldBehaviorModel.IsRequired(SRField.ResolveBefore), () =>
                        {
                            // Where filters the collection before Must runs, so hidden-field
                            // devices never produce an error; with no matching device the rule
                            // passes.
                            RuleForEach(model => model.VisibleDevices)
                                .Where(deviceModel => deviceModel.IsResolveBeforeVisible)
                                .Must((_, deviceModel) => deviceModel.ResolveBefore is not null)
                                .WithMessage(AppResources.PropertyNameDashValueIsNotSet)
                                .OverridePropertyName("Device.ResolveBefore")
                                .WithName(AppResources.ResolveBefore);
                        });
                    });
                });
            });

            // Per-device counterpart of the case-level Issues rule: each visible device needs at
            // least one symptom. An empty VisibleDevices list yields no errors here.
            When(model => model.FieldBehaviorModel.IsCurrentlyRequiredForFormValidation(SRField.Symptom, true), () =>
            {
                RuleForEach(model => model.VisibleDevices)
                    .Must(deviceModel =>
                        deviceModel.Symptoms.Count != 0)
                    .WithMessage(AppResources.PropertyNameDashValueIsNotSet)
                    .OverridePropertyName("Device.Symptoms")
                    .WithName(AppResources.Issues);
            });

            // The two per-device IssueOccurred rules share this gate, and a device with a null
            // date fails only the second one, because the first accepts null.
            When(model => model.CanUpdateOccuredOnDateForCase && !model.FieldBehaviorModel.IsHidden(SRField.OccurredOn), () =>
            {
                // A device's occurrence may equal the reported date but not follow it; for
                // example, occurred 10:05 with reported 10:00 fails.
                RuleForEach(model => model.VisibleDevices)
                    .Must((model, deviceModel) =>
                        deviceModel.IssueOccurred is null ||
                        deviceModel.IssueOccurred <= model.ReportedDate)
                    .WithMessage(AppResources.PropertyNameDashCannotBeAfterTimeReported)
                    .OverridePropertyName("Device.IssueOccurred")
                    .WithName(AppResources.IssueOccurred);
                // Makes IssueOccurred mandatory for every visible device while the field is
                // editable and not hidden.
                RuleForEach(model => model.VisibleDevices)
                    .Must((_, deviceModel) => deviceModel.IssueOccurred is not null)
                    .WithMessage(AppResources.PropertyNameDashValueIsNotSet)
                    .OverridePropertyName("Device.IssueOccurred")
                    .WithName(AppResources.IssueOccurred);
            });

            // Without visible devices, cause and resolution are required on the case itself; with
            // devices they are required per device instead, in the next block.
            When(model => model.VisibleDevices.Any() is false, () =>
            {
                // The second argument, true only outside update mode on a complete diagnosis, is
                // passed straight to the field-behavior check together with the field.
                When(model => model.FieldBehaviorModel.IsCurrentlyRequiredForFormValidation(SRField.ProblemCause, !model.IsUpdate && model.IsCompleteDiagnosis), () =>
                {
                    // Reported under "ProblemCause", so the key matches the per-device
                    // "Device.ProblemCause" naming.
                    RuleFor(model => model.Cause)
                        .NotNull()
                        .OverridePropertyName("ProblemCause")
                        .WithName(AppResources.ProblemCause)
                        .WithMessage(AppResources.PropertyNameDashValueIsNotSet);
                });

                // For those categories WITHOUT device support.
                When(model => model.FieldBehaviorModel.IsCurrentlyRequiredForFormValidation(SRField.Resolution, !model.IsUpdate && model.IsCompleteDiagnosis), () =>
                {
                    // Unlike the cause rule, this one keeps the default property name, so the
                    // error is keyed to Resolution.
                    RuleFor(model => model.Resolution)
                        .NotNull().WithMessage($"{AppResources.PropertyNameDashValueIsNotSet}");
                });
            });

            // Per-device version of the cause and resolution requirements, using the same required
            // check as the case-level block above.
            When(model => model.VisibleDevices.Any(), () =>
            {
                When(model => model.FieldBehaviorModel.IsCurrentlyRequiredForFormValidation(SRField.ProblemCause, !model.IsUpdate && model.IsCompleteDiagnosis), () =>
                {
                    // Each visible device is checked separately, so one device missing a cause
                    // produces its own error entry.
                    RuleForEach(model => model.VisibleDevices)
                        .Must((_, deviceModel) => deviceModel.Cause is not null)
                        .WithMessage(AppResources.PropertyNameDashValueIsNotSet)
                        .OverridePropertyName("Device.ProblemCause")
                        .WithName(AppResources.ProblemCause);
                });

                // Same per-device pattern for Resolution; devices with a resolution set pass
                // regardless of their cause.
                When(model => model.FieldBehaviorModel.IsCurrentlyRequiredForFormValidation(SRField.Resolution, !model.IsUpdate && model.IsCompleteDiagnosis), () =>
                {
                    RuleForEach(model => model.VisibleDevices)
                        .Must((_, deviceModel) => deviceModel.Resolution is not null)
                        .WithMessage(AppResources.PropertyNameDashValueIsNotSet)
                        .OverridePropertyName("Device.Resolution")
                        .WithName(AppResources.Resolution);
                });
            });

            // Update-mode rules for device-level resolve-before and issue-restored times; they run
            // only when at least one device is visible.
            When(model => model.IsUpdate && model.VisibleDevices.Any(), () =>
            {
                //////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
                // RESOLVE BEFORE
                //////////////////////////////////////////////////////////////////////////////////////////////////////////////////////

                When(model => !model.IsResolveBeforeVisible && model.FieldBehaviorModel.IsRequired(SRField.ResolveBefore), () =>
                {
                    // Same per-device ResolveBefore check as the create branch, applied in update
                    // mode when the case-level field is hidden.
                    RuleForEach(model => model.VisibleDevices)
                        .Where(deviceModel => deviceModel.IsResolveBeforeVisible)
                        .Must((_, deviceModel) => deviceModel.ResolveBefore is not null)
                        .WithMessage(AppResources.PropertyNameDashValueIsNotSet)
                        .OverridePropertyName("Device.ResolveBefore")
                        .WithName(AppResources.ResolveBefore);
                });

                //////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
                // ISSUE RESTORED
                //////////////////////////////////////////////////////////////////////////////////////////////////////////////////////

                RuleForEach(model => model.VisibleDevices)
                    .Must((model, deviceModel, context) =>
                    {
                        // Cases are tried in order, so a missing restore time is handled first.
                        // The DateTime patterns then only match non-null values, so the
                        // before-occurred check needs both dates. Example: occurred 10:00,
                        // restored 09:30 gives the before-occurred message even if 09:30 also lies
                        // in the future.
                        switch (deviceModel.IssueRestored, deviceModel.IssueOccurred)
                        {
                            case (null, _): // Validation error if empty, but optional
                                // A null restore time passes unless the model marks it required.
                                if (!model.IsIssueRestoredRequired)
                                {
                                    return true;
                                }

                                // The argument fills the "{errorText}" placeholder used by the
                                // rule's WithMessage, so each failing case can report its own text
                                // through one rule.
                                context.MessageFormatter.AppendArgument("errorText",
                                    AppResources.IssueResolved + " " + AppResources.DashValueIsNotSet);
                                return false;
                            // Equal restore and occurrence times pass; only a strictly earlier
                            // restore fails.
                            case (DateTime restored, DateTime occurred) when restored < occurred:
                                context.MessageFormatter.AppendArgument("errorText",
                                    AppResources.IssueResolved + " " + AppResources.DashCannotBeBeforeIssueOccurred);
                                return false;
                            // Compared with local DateTime.Now at validation time, so a restore
                            // time a minute ahead fails.
                            case (DateTime restored, _) when restored > DateTime.Now:
                                context.MessageFormatter.AppendArgument("errorText",
                                    AppResources.IssueResolved + " " + AppResources.DashCannotBeInTheFuture);
                                return false;
                            // Reached by a restore time with a null occurrence that is not in the
                            // future, or one that is neither before occurrence nor ahead of now.
                            default:
                                return true;
                        }
                    })
                    .WithMessage("{errorText}")
                    .OverridePropertyName("Device.IssueRestored");
            });
        });

        // SYSTEM ELEMENTS
        When(model => model.IsDeviceSelectionRequired, () =>
        {
            // Requires at least one visible device whenever device selection is mandatory,
            // whatever the category type.
            RuleFor(model => model.VisibleDevices)
                .Must(devices => devices.Any())
                .OverridePropertyName("Devices")
                .WithName(AppResources.SystemElements)
                .WithMessage(AppResources.PropertyNameDashValueIsNotSet);
        });

        // LOCATION
        When(model => model is { IsLocationVisible: true } and not { IsLocationRequired: false }, () =>
        {
            RuleFor(model => model.Location).NotNull()
                .WithMessage($"{AppResources.PropertyNameDashValueIsNotSet}");
        });
        // OCCURRED ON
        When(model => model is { Category: null } or { Category.Type: not MaintenanceCategoryType.Problem }, () =>
        {
            RuleForEach(model => model.VisibleDevices)
                .Must((_, deviceModel) => deviceModel.IssueOccurred is null)
                .WithMessage(AppResources.PropertyNameDashCannotBeSetForNonProblemCategoryCases)
                .OverridePropertyName("Device.IssueOccurred")
                .WithName(AppResources.IssueOccurred);
        });
        // This rule has no When gate and iterates DeviceModels.Items rather than VisibleDevices,
        // so every device model is checked for a future occurrence time; null passes.
        RuleForEach(model => model.DeviceModels.Items)
            .Must((_, deviceModel) =>
                deviceModel.IssueOccurred is null ||
                deviceModel.IssueOccurred <= DateTime.Now)
            .OverridePropertyName("Device.IssueOccurred")
            .WithName(AppResources.IssueOccurred)
            .WithMessage("{PropertyName} " + AppResources.DashCannotBeInTheFuture);
        // REPORTED DATE
        When(model => model is { IsCreate: true }, () =>
        {
            // The time-zone-adjusted reported value must be strictly before now; the error is
            // keyed to "ReportedDate".
            RuleFor(model => model.ReportedDateInTimeZone)
                .Must(reportedDate => reportedDate < DateTime.Now)
                .WithMessage("{PropertyName} " + AppResources.DashCannotBeInTheFuture)
                .OverridePropertyName("ReportedDate")
                .WithName(AppResources.TimeReported);
        });
        // DUE DATE
        When(model => model is { IsCreate: true, IsDueDateEditable: true, DueDate: DateTime }, () =>
        {
            // Runs only on create with an editable, non-null due date, which must lie strictly
            // after the current time.
            RuleFor(model => model.DueDate)
                .Must((_, dueDate) => dueDate > DateTime.Now)
                .WithMessage(AppResources.PropertyNameDashCannotBeInThePast)
                .WithName(AppResources.DueDate);
        });
        // The or-alternatives are grouped first and then combined with and, so every mode also
        // needs an editable due date that is non-null (the DateTime type pattern rejects null).
        When(model => model is (
                  { IsCreate: true } or
                  { IsEdit: true } or
                  { IsUpdate: true, IsDueDateVisible: true, CanChangeDueDate: true }) and {
                      IsDueDateEditable: true, DueDate: DateTime
                  }, () =>
        {
            // A due date equal to the reported date passes. The message appends the reported date
            // in 12-hour form, for example (03/04/25 02:30 PM).
            RuleFor(model => model.DueDate)
                .Must((model, dueDate) => dueDate >= model.ReportedDate)
                .WithMessage(model => $"{AppResources.DueDate} {String.Format(AppResources.DashShouldBeAfter, AppResources.TimeReported)} ({model.ReportedDate:MM/dd/yy hh:mm tt})");
        });
        // SERVICE BUDGET
        When(model => model is { IsBudgetRequired: true }, () =>
        {
            // Only presence is checked here; the budget's scope and dates are checked in the next
            // block whenever a budget is set.
            RuleFor(model => model.Budget).Must(budget => budget is not null)
                .WithName(AppResources.ServiceBudget)
                .WithMessage("{PropertyName} " + AppResources.DashValueIsNotSet);
        });
        // Each budget restriction below is skipped when the budget leaves it empty or null, so an
        // unrestricted budget accepts any case.
        When(model => model is { Budget: not null }, () =>
        {
            When(model => model is { Category: not null, Budget.Categories: not null and { Count: not 0 } }, () =>
            {
                // The case's category Id must appear among the budget's scoped categories.
                RuleFor(model => model.Budget.Categories)
                    .Must((model, categories) => categories.Any(sbc => sbc.CategoryId == model.Category.Id))
                    .OverridePropertyName("Budget")
                    .WithName(AppResources.ServiceBudget)
                    .WithMessage($"{AppResources.PropertyNameDashCategoryMustBeWithinBudgetsScopedCaseCategories}");
            });
            When(model => model is { Location.MaterializedPath.Path: { }, Budget.Locations: not null and { Count: not 0 } }, () =>
            {
                // Prefix matching on materialized paths accepts the budget location itself and any
                // location below it. Budget entries whose location or path is null are skipped
                // rather than matched.
                RuleFor(model => model.Budget.Locations)
                    .Must((model, locations) => locations.Any(sbl => sbl.Location?.MaterializedPath?.Path is not null &&
                                                                     model.Location.MaterializedPath.Path.StartsWith(sbl.Location.MaterializedPath.Path)))
                    .OverridePropertyName("Budget")
                    .WithName(AppResources.ServiceBudget)
                    .WithMessage($"{AppResources.PropertyNameDashLocationMustBeWithinBudgetsScopedLocations}");
            });
            When(model => model is { Budget.Start: not null }, () =>
            {
                // Strict comparison: a case reported exactly at the budget start time fails.
                RuleFor(model => model.Budget.Start)
                    .Must((model, start) => start < model.ReportedDate)
                    .OverridePropertyName("Budget")
                    .WithName(AppResources.ServiceBudget)
                    .WithMessage($"{AppResources.PropertyNameDashReportedDateMustBeAfterBudgetStartDate}");
            });
            When(model => model is { Budget.End: not null }, () =>
            {
                // Also strict, so a report time equal to the budget end fails.
                RuleFor(model => model.Budget.End)
                    .Must((model, end) => model.ReportedDate < end)
                    .OverridePropertyName("Budget")
                    .WithName(AppResources.ServiceBudget)
                    .WithMessage($"{AppResources.PropertyNameDashReportedDateMustBeBeforeBudgetEndDate}");
            });
        });
        // ESTIMATED COST
        When(model => model is { IsEstimatedCostAllowed: true }, () =>
        {
            // Either the model flag or the field-behavior setting is enough to require an amount.
            When(model => model.IsEstimatedCostRequired || model.FieldBehaviorModel.IsRequired(SRField.Estimate), () =>
            {
                RuleFor(model => model.EstimatedCostAmount).Must(estimatedCost => estimatedCost.HasValue)
                    .OverridePropertyName("EstimatedCost")
                    .WithName(AppResources.EstimatedCost)
                    .WithMessage(AppResources.PropertyNameDashValueIsNotSet);
            });

            When(model => !String.IsNullOrWhiteSpace(model.EstimatedCostString), () =>
            {
                // Text that fails to parse as decimal (with the current culture) is reported, even
                // though EstimatedCostAmount may still be null.
                RuleFor(model => model.EstimatedCostString).Must(estimatedCost => Decimal.TryParse(estimatedCost, out _))
                    .OverridePropertyName("EstimatedCost")
                    .WithName(AppResources.EstimatedCost)
                    .WithMessage(AppResources.PropertyNameDashValueMustBeANumber);
            });
            When(model => model is { EstimatedCostAmount: not null }, () =>
            {
                // The two range rules and the currency rule apply only once an amount exists, so
                // Value is never read on a null amount.
                RuleFor(model => model.EstimatedCostAmount.Value).Must(estimatedCost => estimatedCost >= 0)
                    .OverridePropertyName("EstimatedCost")
                    .WithName(AppResources.EstimatedCost)
                    .WithMessage(AppResources.PropertyNameDashValueMustBeGreaterThanOrEqualTo0);
                // The upper bound is inclusive: 9,999,999.9 passes and 9,999,999.91 fails.
                RuleFor(model => model.EstimatedCostAmount.Value).Must(estimatedCost => estimatedCost is <= 9_999_999.9m)
                    .OverridePropertyName("EstimatedCost")
                    .WithName(AppResources.EstimatedCost)
                    .WithMessage(AppResources.PropertyNameDashValueMustBeLessThan9999999Point9);
                // A currency is required only once an amount is present.
                RuleFor(model => model.EstimatedCostCurrency).Must((_, currency) => currency is not null)
                    .WithName(AppResources.EstimatedCostCurrency)
                    .WithMessage(AppResources.PropertyNameDashValueIsNotSet);
            });

            // On existing cases whose category enforces budget funding, the estimated cost is
            // frozen once the state is closed or committed; any modification fails.
            When(model => model is { IsCreate: false, Category: { EnforceBudgetFunding: true }, State: SRState { IsClosed: true } or SRState { IsCommitted: true } }, () =>
            {
                RuleFor(model => model.IsEstimatedCostModified).Must(estimatedCostModified => !estimatedCostModified)
                    .OverridePropertyName("EstimatedCost")
                    .WithName(AppResources.EstimatedCost)
                    .WithMessage(AppResources.PropertyNameDashCannotChangeCostWhenCaseCommitted);
            });
        });
        // EXTERNAL NUMBER
        When(model => model is { IsExternalNumberRequired: true }, () =>
        {
            // Required check only; uniqueness is handled by the asynchronous rule that follows.
            RuleFor(model => model.ExternalNumber).Must(externalNumber => !String.IsNullOrEmpty(externalNumber))
                .WithName(AppResources.ExternalNumber)
                .WithMessage(AppResources.PropertyNameDashValueIsNotSet);
        });
        // Uniqueness is enforced only when a case is created and the model asks for unique
        // external numbers.
        When(model => model is { IsExternalNumberUnique: true, IsCreate: true }, () =>
        {
            RuleFor(model => model)
                .MustAsync(async (model, ct) =>
                {
                    // A missing contract throws instead of failing validation, since the lookup is
                    // scoped to the contract's Id.
                    var contract = model.Contract ?? throw new InvalidOperationException(nameof(model.Contract));
                    // An empty external number skips the database query and passes; whether one is
                    // required is decided by the rule above.
                    if (String.IsNullOrEmpty(model.ExternalNumber)) return true;
                    // The rule fails when the lookup finds an existing case in the same contract
                    // with a matching number.
                    return !await IsExternalNumberUsedAsync(dc, contract.Id, model.ExternalNumber, ct);
                })
                .WithName(AppResources.ExternalNumber)
                .WithMessage(AppResources.PropertyNameDashShouldBeUnique)
                .OverridePropertyName("ExternalNumber");
        });

        When(model => model is { CustomFieldsModel: not null }, () =>
        {
            // All custom fields across every group type are flattened into one list. Each field is
            // validated with the required check, whatever mode the form is in.
            RuleForEach(model => model.CustomFieldsModel.GroupTypeMap.SelectMany(x => x.Value).ToList())
                .SetValidator(new CustomFieldValidator(dc, true))
                .WithName(AppResources.CustomFields);
        });

        // EFFECTIVE TIME
        When(model => model is { IsBackdatingEnabled: true } and ({ EffectiveTime: not null }) and not { IsCreate: true }, () =>
        {
            // The checks run in order and stop at the first failure, writing its text to
            // model.EffectiveTimeError. The WithMessage lambda reads that field, so the message
            // always matches the check that failed.
            RuleFor(model => model)
                .MustAsync(async (model, ct) =>
                {
                    // Both throws are guarded by the When clause only for EffectiveTime; a model
                    // without EntityDetails still throws rather than failing.
                    var effectiveTime = model.EffectiveTime ?? throw new InvalidOperationException(nameof(model.EffectiveTime));
                    var caseId = model.EntityDetails?.Id ?? throw new InvalidOperationException(nameof(model.EntityDetails.Id));

                    // 1) Must be after last saved update's EffectiveTime
                    var lastEffective = await CaseQueries.GetLastCaseUpdateEffectiveTimeAsync(dc, caseId, ct);
                    // A time equal to the last saved effective time passes; only an earlier one
                    // fails.
                    if (lastEffective.HasValue && effectiveTime < lastEffective.Value)
                    {
                        var latest = lastEffective.Value;
                        // The last effective time is shown in 24-hour form, unlike the 12-hour
                        // format in the due-date message.
                        var latestText = latest.ToString("MM/dd/yy HH:mm");
                        model.EffectiveTimeError = AppResources.EffectiveTimeAfterLastUpdateEffectiveTime + " (" + latestText + ")";
                        return false;
                    }

                    // 2) Must be after case's effective minimum
                    var caseTimes = await GetCaseCreatedAndReportedOnAsync(dc, caseId, ct);
                    // The reported time falls back to the creation time. If the case row is
                    // missing, the helper returns two nulls and this line throws.
                    var reportedOn = caseTimes.ReportedOn ?? caseTimes.Created ?? throw new InvalidOperationException("reportedOn");
                    // This check runs before the creation check, so a time before both reports the
                    // reported-on message.
                    if (effectiveTime < reportedOn)
                    {
                        model.EffectiveTimeError = AppResources.EffectiveTimeAfterCaseReportedOnTime;
                        return false;
                    }

                    // Creation time must exist even when ReportedOn was present, because it is
                    // checked separately.
                    var created = caseTimes.Created ?? throw new InvalidOperationException("created");
                    if (effectiveTime < created)
                    {
                        model.EffectiveTimeError = AppResources.EffectiveTimeAfterCaseCreatedTime;
                        return false;
                    }

                    // 3) effective time cannot be after now
                    if (DateTime.Now < effectiveTime)
                    {
                        model.EffectiveTimeError = AppResources.EffectiveTimeCannotBeInTheFuture;
                        return false;
                    }

                    return true;
                })
                .WithName(AppResources.EffectiveTime)
                .WithMessage(model => model.EffectiveTimeError)
                .OverridePropertyName("EffectiveTime");
        });

        When(model => model is { Transition: not null }, () =>
        {
            RuleFor(model => model)
                .MustAsync(async (model, ct) =>
                {
                    // A transition of any other type fails the rule outright.
                    if (model.Transition is not SRMachineTransition transition) return false;

                    // Activities are required only when a logical state on the transition's target
                    // has a Kind equal to the string value of the SrRequireActivityCreate enum
                    // member.
                    var isActivityRequired = transition.Target.Logicals.Any(it =>
                        Equals(it.Kind, SRLogicalStateType.SrRequireActivityCreate.GetEnumMemberAttributeValue()));

                    if (isActivityRequired is false)
                    {
                        return true;
                    }

                    // Ok, so far so good, but if there are no new activities present in the model,
                    // we need to check the database to see if any are present.
                    if (model.Activities.Count > 0)
                    {
                        return true;
                    }

                    // If we get here, the user did not enter any new activities.
                    // But maybe there are already activities present, so check database, too.
                    return await dc.Set<Activity>()
                        .Where(it => it.SrId == model.EntityDetails.Id && !it.Disabled)
                        .AnyAsync(ct);
                })
                .OverridePropertyName("Activities")
                .WithName(AppResources.Activities)
                .WithMessage(AppResources.PropertyNameDashAreRequiredToTransitionTheCase);
        });
    }

    /// <summary>
    /// Projects just the two timestamps, so the whole case entity is not loaded. It returns (null,
    /// null) when no case has the Id.
    /// </summary>
    private static async Task<(DateTime? Created, DateTime? ReportedOn)> GetCaseCreatedAndReportedOnAsync(
        DbContext dc,
        long id,
        CancellationToken ct)
    {
        var result = await dc.Set<SR>()
            .Where(it => it.Id == id)
            .Select(it => new { it.Created, it.ReportedOn })
            .FirstOrDefaultAsync(ct);

        return result is null
            ? (null, null)
            : (result.Created, result.ReportedOn);
    }

    /// <summary>
    /// The input is trimmed and lowercased and compared with the lowercased stored value, so "ab-1
    /// " matches a stored "AB-1" in the same contract.
    /// </summary>
    private static Task<bool> IsExternalNumberUsedAsync(
        DbContext dc,
        long contractId,
        string externalNumber,
        CancellationToken ct) =>
        dc.Set<SR>()
            .Where(it => it.Contract.Id == contractId &&
                         it.ExternalNumber.ToLower() == externalNumber.Trim().ToLower())
            .AnyAsync(ct);
}
