/*
 * Builds the edit form model for an existing case and suggests notification subscribers by copying
 * them from the user's most recent similar case. GetCaseUpdateModelForEditAsync loads the user for
 * the case's contract, the instance settings and the field behaviors, takes a snapshot of the
 * current field values, and derives the visibility and editability flags from them.
 * GetSuggestCaseNotifySubscribersAsync first checks a session flag. It then looks for cases the
 * same user created in the same contract and category, narrowed by symptom for problem categories,
 * and returns the subscribers of the newest one.
 */
using System.Collections.Immutable;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ReactiveUI;

namespace LordaLin.Imms.ViewModels;

public sealed partial class CaseUpdateViewModel : BaseUpdateViewModel, IViewModelMarkInitialization, IDisposable
{
    public static async Task<CaseUpdateModel> GetCaseUpdateModelForEditAsync(
        DataContext dc,
        SR @case,
        IHasUserSession hasUserSession,
        CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(@case);
        ArgumentNullException.ThrowIfNull(hasUserSession);

        // A missing user for the case's contract is treated as an error, not as a read-only view.
        var user = await UserQueries.GetUserForContractAsync(dc, hasUserSession, @case.Contract.Id, ct) ??
                   throw new InvalidOperationException("user");

        var instanceSetting = await GetInstanceSettingAsync(dc, ct);
        // All three conditions must hold, and && short-circuits, so the job-number database query
        // runs only when the setting and the read permission both pass.
        var allowJobNumbers = (instanceSetting?.AllowJobNumbers ?? false) &&
                              user.CanReadJobNumber(@case.Contract.Id) &&
                              await CaseCreateQueries.HasCaseJobNumbersAsync(dc, @case.Contract, ct);

        // The snapshot holds the case's current values, and its non-empty fields are passed to the
        // field behavior model below.
        var initialValues = new SRStandardFieldValuesSnapshot
        {
            AssignedUsers = ImmutableCollectionsMarshal.AsImmutableArray(@case.Assigned.Select(it => it.User).ToArray()),
            CaseDescription = @case.Description,
            DueDate = @case.DueDate,
            Location = @case.Location,
            Symptoms = ImmutableCollectionsMarshal.AsImmutableArray(@case.Symptoms.Select(it => it.Symptom).ToArray()),
            Cause = @case.Cause,
            Resolution = @case.Resolution,
            JobNumber = @case.JobNumber,
            EstimatedCost = @case.EstimatedCost
        };

        // Behaviors are looked up for the case's contract, category and current state, with no
        // external behaviors and an editable context; the Is...Allowed and Is...Visible flags
        // below are read from this model.
        var fieldBehaviorFormModel = new SRFieldBehaviorFormModel
        (
            category: @case.Category,
            fieldBehaviors: SRCategoryStateFieldBehaviorQueries.GetSRCategoryStateFieldBehaviors(dc, @case.ContractId, @case.CategoryId, @case.StateId),
            externalFieldBehaviors: null,
            nonEmptyFields: initialValues.GetNonEmptyFields(),
            isReadOnlyContext: false
        );

        // The last effective time is queried only when backdating is on; otherwise default is
        // passed to GetLastUsedEffectiveTime.
        var lastEffectiveTime = hasUserSession.IsBackdatingEnabled()
            ? await CaseQueries.GetLastCaseUpdateEffectiveTimeAsync(dc, @case.Id, ct)
            : default;

        // IsDueDateEditable is false only when the case has both a due date and a reported date
        // and its priority yields a calculated due date. A missing reported date falls back to the
        // current local time, and a missing estimated cost shows USD as the currency.
        return new CaseUpdateModel
        {
            IsEdit = true,
            EntityDetails = new EntityDetailsModel
            (
                id: @case.Id,
                name: @case.Number ?? string.Empty,
                customFieldEntityType: CustomFieldEntityType.Sr,
                customFieldEntitySyncId: @case.SyncId
            ),
            FieldBehaviorModel = fieldBehaviorFormModel,
            InitialValues = initialValues,
            User = user,
            Contract = @case.Contract,
            Category = @case.Category,
            Priority = @case.Priority,
            Name = @case.Name,
            IsCaseDescriptionAllowed = (instanceSetting?.AllowSrDescription ?? false) &&
                                       fieldBehaviorFormModel.IsVisibleFormBehavior(SRField.Description, true),
            CaseDescription = @case.Description,
            IsJobNumberAllowed = allowJobNumbers &&
                                 fieldBehaviorFormModel.IsVisibleFormBehavior(SRField.JobNumber, true),
            JobNumber = @case.JobNumber,
            IsDueDateVisible = fieldBehaviorFormModel.IsVisibleFormBehavior(SRField.DueDate, true),
            DueDate = @case.DueDate,
            IsDueDateEditable = !@case.DueDate.HasValue || !@case.ReportedOn.HasValue ||
                                BaseUpdateModel.CalculateDueDate(@case.Priority, @case.ReportedOn.Value) is null,
            ReportedDate = @case.ReportedOn ?? DateTime.Now,
            IsExternalNumberAllowed = @case.Contract.IsExternalNumberAllowed,
            IsExternalNumberRequired = @case.Contract.IsExternalNumberRequired,
            IsExternalNumberUnique = @case.Contract.IsExternalNumberUnique,
            ExternalNumber = @case.ExternalNumber,
            EstimatedCostAmount = @case.EstimatedCost?.Amount,
            EstimatedCostCurrency = @case.EstimatedCost?.Currency ?? InternationalCurrency.Usd,
            CustomFieldsModel = new EntityCustomFieldsModel(),
            IsBackdatingEnabled = hasUserSession.IsBackdatingEnabled(),
            EffectiveTime = hasUserSession.GetLastUsedEffectiveTime(lastEffectiveTime)
        };
    }

    private async Task<List<Person>> GetSuggestCaseNotifySubscribersAsync(
        DbContext dc,
        Contract contract,
        SRCategory category,
        IList<Symptom>? symptoms,
        CancellationToken ct)
    {
        // When suggestions are turned off, the method returns before any user or case query runs.
        if (!HasUserSession.GetSuggestCaseNotifyEnabled())
        {
            return [];
        }
        
        var user = await UserQueries.GetUserForContractAsync(dc, HasUserSession, contract.Id, ct) ??
                   throw new InvalidOperationException("user");
                   
        // Nothing is executed yet; the includes load each case's subscribers together with their
        // persons so they can be read after the single fetch.
        var notifyQuery = dc.Set<SR>()
            .Include(it => it.PersonNotificationSubscribers)
            .ThenInclude(it => it.Person)
            .Where
            (
                it => it.CreatedById == user.Id &&
                      it.ContractId == contract.Id &&
                      it.CategoryId == category.Id
            );

        if (category.Type is MaintenanceCategoryType.Problem)
        {
            // For problem categories exactly one symptom is needed. A null, empty or multi-symptom
            // list gives no suggestions rather than a guess.
            if (symptoms is not { Count: 1 })
            {
                return [];
            }

            var symptomId = symptoms.First().Id;
            // A case matches when the symptom appears either on the case itself or on any of its
            // device issues.
            notifyQuery = notifyQuery.Where
            (
                it => it.Symptoms.Any(symptom => symptom.SymptomId == symptomId) ||
                      it.Devices.Any
                      (
                          deviceIssue =>
                              deviceIssue.Symptoms.Any(deviceSymptom => deviceSymptom.SymptomId == symptomId)
                      )
            );
        }

        // Only the newest matching case by Created is used; when none matches, the result is an
        // empty list.
        return
        (
            await notifyQuery.OrderByDescending(it => it.Created).FirstOrDefaultAsync(ct)
        )?.PersonNotificationSubscribers
            .Select(it => it.Person)
            .ToList() ?? [];
    }
}
