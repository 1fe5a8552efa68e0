/*
 * Holds the editable state of a case form for creating, editing or moving a case through a
 * transition, and derives each field's visibility and editability from FieldBehaviorModel, the
 * state and the category. Activate wires the reactive subscriptions once and needs
 * CustomFieldsModel to be set first. StartChangeMonitoring registers the tracked properties that
 * IsModified reads. TrackCustomFieldsApplicability and SettleCustomFieldsApplicabilityAsync both
 * re-evaluate issue-type conditional custom fields for the current symptom set, apply the result
 * on the main thread under applicabilityGate, and flip RefreshUiToggle. Save and Restore move a
 * create draft to and from CaseCreateAutoSave, whose key comes from AutoSaveKey.
 */
using System.Collections.Immutable;
using System.Globalization;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Security.Cryptography;
using System.Text;
using DynamicData;
using Microsoft.EntityFrameworkCore;
using FluentValidation.Results;
using ValidationResult = FluentValidation.Results.ValidationResult;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models.Validators;
using LordaLin.Imms.Utilities;
using System.Reactive.Disposables;
using System.Threading;

namespace LordaLin.Imms.Models;

public sealed partial class CaseUpdateModel : BaseUpdateModel, IHasEntityCustomFieldsModel, IValidationResultProcessor, IRestorable, IAutoSave
{
    /// <summary>
    /// Section header text for notifications, read from resources once when the type is
    /// initialized.
    /// </summary>
    public static readonly string NotifiedSectionHeaderName = AppResources.NotifyViaEmail;
    /// <summary>
    /// Upper bound on evaluate-and-publish rounds in SettleCustomFieldsApplicabilityAsync; if the
    /// symptom set changes during each of the 3 evaluations, that method returns false.
    /// </summary>
    private const int MaxSettleAttempts = 3;

    /// <summary>
    /// Backing list for NotifiedPersons; UpdateNotifiedPersons replaces its whole content, and
    /// StartChangeMonitoring tracks it as a collection compared by id.
    /// </summary>
    private readonly SourceList<Person> notifiedPersonsSource = new();
    /// <summary>
    /// Guards current and disposed in TrackCustomFieldsApplicability, and makes the
    /// symptom-snapshot check and publish() in both applicability paths one step relative to each
    /// other.
    /// </summary>
    private readonly Lock applicabilityGate = new();

    /// <summary>
    /// Set at the end of Activate and cleared by a disposable registered in Disposables, so the
    /// subscriptions are wired at most once per Disposables lifetime, while base.Activate still
    /// runs on every call.
    /// </summary>
    private bool isActivated;
    /// <summary>
    /// True from StartChangeMonitoring until Disposables is disposed; it blocks re-registration and
    /// decides whether custom field changes count in IsModified.
    /// </summary>
    private bool isChangeMonitoring;

    [Reactive] private bool isMultipleCases;
    /// <summary>
    /// Makes IsModified report true after a draft restore even when no tracked property has
    /// changed; MarkCreateDraftCleared turns it off again.
    /// </summary>
    private bool hasRestoredCreateDraft;
    public override Priority? Priority
    {
        get => base.Priority;
        // The setter runs PriorityUpdated after the base assignment, so the due date and, on
        // create, the estimated cost follow each priority change, including assignments made
        // during Restore.
        set
        {
            base.Priority = value;
            PriorityUpdated();
        }
    }
    /// <summary>
    /// These ids are always merged into GetCurrentSymptomIds, whatever the device state.
    /// </summary>
    public ImmutableHashSet<long> OmittedDeviceSymptomIds { get; init; } = ImmutableHashSet<long>.Empty;
    public ImmutableHashSet<long> OmittedDeviceIssueIds { get; init; } = ImmutableHashSet<long>.Empty;
    public EntityCustomFieldsModel? CustomFieldsModel { get; set; }
    public long Id => 0; // always new
    public long? RevisionId => null;
    /// <summary>
    /// The only autosave type Restore accepts; any other type makes Restore throw.
    /// </summary>
    public Type AutoSaveType => typeof(CaseCreateAutoSave);
    public IFileManager? FileManager { get; set; }
    public bool CanAssignCase { get; init; }
    public bool CanBeAssignedToCase { get; init; }
    public bool CanUpdateReportedOnDateForCase { get; set; }
    public bool CanSelectInitialPriority { get; set; }
    public IObservableList<Person> NotifiedPersons => notifiedPersonsSource;
    [Reactive] private string problemCauseName = AppResources.NotSet;
    [Reactive] private ProblemCause? cause;
    [Reactive] private string resolutionName = AppResources.NotSet;
    [Reactive] private Resolution? resolution;
    [Reactive] private bool isJobNumberAllowed;
    [Reactive] private bool isBudgetVisible;
    [Reactive] private bool isSelectBudgetAllowed;
    [Reactive] private bool isBudgetRequired;
    [Reactive] private bool isEstimatedCostAllowed;
    [Reactive] private bool isEstimatedCostVisible;
    [Reactive] private bool isEstimatedCostRequired;
    [Reactive] private ServiceBudget? budget;
    [Reactive] private decimal? estimatedCostAmount;
    /// <summary>
    /// USD is the starting currency, and PriorityUpdated falls back to USD when the computed cost
    /// has no currency.
    /// </summary>
    [Reactive] private InternationalCurrency? estimatedCostCurrency = InternationalCurrency.Usd;
    public string? EstimatedCostString { get; set; }
    public long? RelatedTaskId { get; init; }
    public long? RelatedFormFieldId { get; init; }
    public DrawingPinModel? DrawingPinModel { get; set; }
    public CaseListModel? CaseListModel { get; init; }
    [Reactive] private bool isExternalNumberAllowed;
    [Reactive] private bool isExternalNumberRequired;
    [Reactive] private bool isExternalNumberUnique;
    [Reactive] private JobNumber? jobNumber;
    [Reactive] private string jobNumberName = AppResources.NotSet;
    [Reactive] private string? jobNumberError;
    [Reactive][property: SafeHtml] private string? externalNumber;
    /// <summary>
    /// The label switches to its required variant whenever IsExternalNumberRequired is true.
    /// </summary>
    public string ExternalNumberName => IsExternalNumberRequired ? AppResources.ExternalNumberRequired : AppResources.ExternalNumber;

    [Reactive] private bool isCaseDescriptionAllowed;
    [Reactive][property: SafeHtml] private string? caseDescription;
    [Reactive] private string? caseDescriptionError;
    [Reactive] private string? devicesError;
    [Reactive] private string? problemCauseError;
    [Reactive] private string? resolutionError;
    [Reactive] private string? resolveBeforeError;
    [Reactive] private string? budgetError;
    [Reactive] private string? estimatedCostError;
    [Reactive] private string? estimatedCostCurrencyError;
    [Reactive] private string? externalNumberError;
    private string? autoSaveKey;

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so this reads: draft restored, or monitored changes, or
    /// (monitoring active and custom fields changed); custom field changes count only while
    /// monitoring is on.
    /// </summary>
    public override bool IsModified => (hasRestoredCreateDraft || ChangeMonitor.HasChanges) || isChangeMonitoring && CustomFieldsModel is { HasChanges: true };

    // ReSharper disable once InconsistentNaming
    public static int CaseDescriptionMaxLength => DataConstraints.GetMaxLength<SR>(it => it.Description).GetValueOrDefault();
    /// <summary>
    /// Built on first read and cached, so later changes to contract, category, devices or drawing
    /// pin do not change the key used for this model.
    /// </summary>
    public string AutoSaveKey => autoSaveKey ??= BuildCaseCreateAutoSaveKey();
    /// <summary>
    /// Activities are split by AreActivitiesForTargetState: this one needs a non-empty list that is
    /// not for the target state, HasActivitiesForTargetState the opposite, and both are false for a
    /// null or empty list.
    /// </summary>
    public bool HasActivities => ActivityUpdateModels is { } && ActivityUpdateModels.Any() && !AreActivitiesForTargetState;
    public bool HasActivitiesForTargetState => ActivityUpdateModels is { } && ActivityUpdateModels.Any() && AreActivitiesForTargetState;
    public bool HasResourceUsage => ResourceUsageUpdateModels is { } && ResourceUsageUpdateModels.Any();

    /// <summary>
    /// Create gives the Create text plus the category name, or the generic Case text when there is
    /// no category; otherwise the transition name is used, falling back to Edit or Update.
    /// </summary>
    public override string Title => !IsCreate ? $"{TransitionName ?? (IsEdit ? AppResources.Edit : AppResources.Update)}"
      : $"{AppResources.Create} {Category?.Name ?? AppResources.Case}";

    // ReSharper disable once InconsistentNaming
    public override int NameMaxLength => DataConstraints.GetMaxLength<SR>(it => it.Name).GetValueOrDefault();
    /// <summary>
    /// Shown only on create with at least two visible devices; with one device the multiple-cases
    /// choice is not offered.
    /// </summary>
    public bool IsMultipleCasesSwitchVisible => IsCreate && VisibleDevices.Count > 1;

    /// <summary>
    /// Hidden once the current user's id is among the notified persons.
    /// </summary>
    public bool IsNotifyCurrentUserButtonVisible =>
        !NotifiedPersons.Items.GetIds().Contains(User.Id);

    /// <summary>
    /// Needs either existing assignees or the right to assign, and in both cases the assignee
    /// behavior must be visible.
    /// </summary>
    public bool AreAssignedUsersVisible => (AssignedUsers.Count > 0 || CanAssignCase) && IsAssignedToBehaviorVisible;

    public bool AreNotifiedPersonsVisible => !IsEdit;

    public bool IsAssignCurrentUserButtonVisible =>
        CanBeAssignedToCase && !AssignedUsers.Items.GetIds().Contains(User.Id);

    /// <summary>
    /// Uses the transition's target state while a transition is in progress, otherwise the current
    /// state; any state that is not an SRState counts as not requiring a device.
    /// </summary>
    public override bool RequiresDevice => (Transition?.Target ?? State) is SRState { RequiresDevice: true };

    public override bool RequiresLocation => (Transition?.Target ?? State) is SRState { RequiresLocation: true };

    public bool IsDeviceSelectionRequired => !IsEdit && IsDeviceRequired;

    /// <summary>
    /// First clause: behavior is off, device behavior is visible, or there are devices with
    /// per-device cause or resolution shown. Second clause: there is something to show or a reason
    /// to pick. With behavior on, device behavior hidden, no devices, nothing required and no edit
    /// right, the result is false.
    /// </summary>
    public override bool AreDevicesVisible => (!FieldBehaviorModel.Enabled || IsDeviceBehaviorVisible ||
                                               (VisibleDevices.Any() && IsDeviceProblemCauseOrResolutionVisible)) &&
                                              (VisibleDevices.Any() || RequiresDevice || CanEditDevices || IsDeviceSelectionRequired);

    public override bool IsCompleteDiagnosis => Transition?.Target is SRState { RequiresCompleteDiagnosis: true };

    /// <summary>
    /// On create devices are always editable; otherwise the state must allow scope edit and the
    /// category must be neither Pm nor Task.
    /// </summary>
    public override bool CanEditDevices => IsCreate || (State is SRState { AllowsScopeEdit: true } && Category != null &&
                                                        Category.Type != MaintenanceCategoryType.Pm && Category.Type != MaintenanceCategoryType.Task);

    /// <summary>
    /// Case-level cause and resolution appear only for a Problem category with no visible devices;
    /// once devices are visible, cause and resolution are tracked on each device model instead.
    /// </summary>
    public bool IsProblemCauseVisible => IsProblemCategoryWithNoVisibleDevices && IsProblemCauseBehaviorEnabled;

    public bool IsResolutionVisible => IsProblemCategoryWithNoVisibleDevices && IsResolutionBehaviorEnabled;
    public override bool IsResolveBeforeVisible => ResolveBeforeStates.Any() && IsResolveBeforeBehaviorVisible;

    public override bool IsDeviceResolveBeforeVisible => AreDevicesVisible && IsResolveBeforeBehaviorVisible;

    public bool IsProblemCategoryWithNoVisibleDevices => !VisibleDevices.Any() && Category is { Type: MaintenanceCategoryType.Problem };

    /// <summary>
    /// Never shown when editing; outside create it also shows when the field is read-only, so the
    /// value stays visible though not changeable.
    /// </summary>
    public bool IsLocationVisible => !IsEdit && (!FieldBehaviorModel.Enabled || IsLocationBehaviorVisible ||
                                                 (!IsCreate && FieldBehaviorModel.IsReadOnly(SRField.Location)));

    /// <summary>
    /// Each CanChange* property pairs visibility with ShouldRemainUnchanged, and FinalizeData
    /// reverts those same fields to InitialValues when ShouldRemainUnchanged holds.
    /// </summary>
    public override bool CanChangeLocation => IsLocationVisible &&
                                              !FieldBehaviorModel.ShouldRemainUnchanged(SRField.Location);

    public override bool CanChangeJobNumber => IsJobNumberAllowed &&
                                               !FieldBehaviorModel.ShouldRemainUnchanged(SRField.JobNumber);

    public override bool CanChangeAssignedUsers => !FieldBehaviorModel.ShouldRemainUnchanged(SRField.Assignee);

    public override bool CanChangeEstimatedCost => IsEstimatedCostAllowed &&
                                                    !FieldBehaviorModel.ShouldRemainUnchanged(SRField.Estimate);

    public override bool CanChangeDueDate => IsDueDateEditable &&
                                             !FieldBehaviorModel.ShouldRemainUnchanged(SRField.DueDate);

    public override bool CanChangeResolveBefore => IsResolveBeforeBehaviorVisible &&
                                                   !FieldBehaviorModel.ShouldRemainUnchanged(SRField.ResolveBefore);

    /// <summary>
    /// Deleting an assignee needs both the assign right and an assignee field that is allowed to
    /// change.
    /// </summary>
    public override bool CanDeleteAssignee => CanAssignCase && CanChangeAssignedUsers;

    public string BudgetName => AppResources.ServiceBudget.RequiredString(IsBudgetRequired);
    /// <summary>
    /// Marked required when either the field behavior or IsEstimatedCostRequired demands it; the
    /// currency title below uses the same rule.
    /// </summary>
    public string EstimatedCostTitle => AppResources.EstimatedCost.RequiredString(FieldBehaviorModel.IsRequired(SRField.Estimate) || IsEstimatedCostRequired);

    public string EstimatedCostCurrencyTitle =>
      AppResources.EstimatedCostCurrency.RequiredString(FieldBehaviorModel.IsRequired(SRField.Estimate) || IsEstimatedCostRequired);

    /// <summary>
    /// True when ChangeMonitor reports a change to either the amount or the currency.
    /// </summary>
    public bool IsEstimatedCostModified => ChangeMonitor.IsPropertyModified(this, m => m.EstimatedCostAmount) ||
                                           ChangeMonitor.IsPropertyModified(this, m => m.EstimatedCostCurrency);

    public override void Activate()
    {
        base.Activate();
        if (isActivated) return;
        // Subscriptions go into a local composite first, so if one fails partway, those already
        // made are disposed before rethrowing and isActivated stays false.
        var disposables = new CompositeDisposable();
        try
        {
            this.WhenAnyValue(m => m.ReportedDate).Subscribe(_ => ReportedDateUpdated()).DisposeWith(disposables);
            this.WhenAnyValue(m => m.Cause).Subscribe(cause => ProblemCauseName = cause?.Name ?? AppResources.NotSet).DisposeWith(disposables);
            this.WhenAnyValue(m => m.Resolution).Subscribe(resolution => ResolutionName = resolution?.Name ?? AppResources.NotSet).DisposeWith(disposables);
            this.WhenAnyValue(m => m.JobNumber).Subscribe(jobNumber => JobNumberName = jobNumber?.CompositeJobNumber ?? AppResources.NotSet).DisposeWith(disposables);
            // Throttle with no scheduler emits on Rx's default scheduler once the amount has been
            // stable for 300 ms, so a burst of keystrokes triggers one hint update.
            this.WhenAnyValue(m => m.EstimatedCostAmount).Throttle(TimeSpan.FromSeconds(0.3)).Subscribe(_ => UpdateDescriptionHintIfNeeded()).DisposeWith(disposables);
            // CustomFieldsModel must be set before Activate; if it is null, the dereference throws
            // and the catch block disposes the subscriptions made so far.
            CustomFieldsModel!.TrackConditionalFields().DisposeWith(disposables);
        }
        catch
        {
            disposables.Dispose();
            throw;
        }

        // Handed to the model's Disposables only after every subscription succeeded.
        disposables.DisposeWith(Disposables);
        isActivated = true;
        // When Disposables is disposed, the flag resets so that a later Activate wires everything
        // again.
        Disposable.Create(() => isActivated = false).DisposeWith(Disposables);
    }

    // Called after activation. When Symptoms list or device selection changes,
    // re-evaluate issue-type-dependent conditional fields and refresh the UI toggle.
    public void TrackCustomFieldsApplicability(IDataActionExecutor dataActionExecutor, CompositeDisposable? disposables, CancellationToken ct)
    {
        // Locals shared by the pipeline and the teardown below; they are read and written only
        // under applicabilityGate.
        ApplicabilityRequest? current = null;
        var disposed = false;
        var trackingDisposables = new CompositeDisposable();
        // Teardown marks the tracking as disposed and cancels and disposes any outstanding
        // request; after this, new requests are cancelled as soon as they are created.
        Disposable.Create(() =>
        {
            ApplicabilityRequest? previous;
            using (applicabilityGate.EnterScope())
            {
                disposed = true;
                previous = current;
                current = null;
            }
            // Cancel and dispose run outside the lock, on the request taken out while holding it.
            previous?.Cancellation.Cancel();
            previous?.Cancellation.Dispose();
        }).DisposeWith(trackingDisposables);

        // Any change to the symptom or device lists, plus one initial tick from StartWith,
        // produces a fresh symptom snapshot.
        Symptoms.Connect().Select(_ => Unit.Default)
            .Merge(DeviceModels.Connect().Select(_ => Unit.Default))
            .StartWith(Unit.Default)
            .Select(_ => GetCurrentSymptomIds())
            .DistinctUntilChanged(HashSet<long>.CreateSetComparer())
            .Select(symptomIds =>
            {
                // Linked to ct, so cancelling the caller's token also cancels every request built
                // from it.
                var cancellation = CancellationTokenSource.CreateLinkedTokenSource(ct);
                var request = new ApplicabilityRequest(symptomIds, cancellation, cancellation.Token);
                ApplicabilityRequest? previous;
                using (applicabilityGate.EnterScope())
                {
                    if (disposed)
                    {
                        request.Cancellation.Cancel();
                        request.Cancellation.Dispose();
                        // After disposal the request is cancelled at once and null is returned,
                        // which the Where below drops.
                        return null!;
                    }
                    previous = current;
                    current = request;
                }
                // The superseded request is cancelled, so an evaluation still running for an older
                // set sees cancellation; requests the throttle drops were already cancelled here
                // when the next one replaced them.
                previous?.Cancellation.Cancel();
                previous?.Cancellation.Dispose();
                return request;
            })
            .Where(request => request != null)
            .Publish(shared => shared.Take(1).Merge(shared.Skip(1).Throttle(TimeSpan.FromSeconds(0.3))))
            .Subscribe(request =>
            {
                using (applicabilityGate.EnterScope())
                {
                    // Drops a request that was superseded or cancelled while it waited in the
                    // throttle.
                    if (disposed || current != request || request.Token.IsCancellationRequested)
                    {
                        return;
                    }
                }
                // Both the executor call and the later main-thread publish are started with
                // RunAndForget, so this subscriber does not wait for either.
                dataActionExecutor.Run(
                    (dc, _) => CustomFieldsModel!.EvaluateIssueTypeFieldsApplicabilityAsync(
                        dc, request.SymptomIds, request.Token, publish =>
                        {
                            // EvaluateIssueTypeFieldsApplicabilityAsync hands over publish, which
                            // is applied on the main thread instead of the executor's thread.
                            PublishOnMainThreadAsync(() =>
                            {
                                using (applicabilityGate.EnterScope())
                                {
                                    // Checks both that the request is still current and that its
                                    // symptom set still equals the live one; if either check
                                    // fails, the result is silently dropped.
                                    if (!disposed && current == request && !request.Token.IsCancellationRequested &&
                                        request.SymptomIds.SetEquals(GetCurrentSymptomIds()))
                                    {
                                        publish();
                                        // The same conditions are checked again after publish()
                                        // ran, and the toggle flips only if this request is still
                                        // current.
                                        if (!disposed && current == request && !request.Token.IsCancellationRequested)
                                        {
                                            // Toggle forces UI rebinding.
                                            RefreshUiToggle = !RefreshUiToggle;
                                        }
                                    }
                                }

                                // The returned value is not observed on this path because the task
                                // is not awaited.
                                return true;
                            }).RunAndForget();
                        }),
                    request.Token).RunAndForget();
            })
            .DisposeWith(trackingDisposables);
        // Tracking is attached to the given disposables, or to the model's own Disposables when
        // none are given.
        trackingDisposables.DisposeWith(disposables ?? Disposables);
    }

    // Evaluate and publish keep flags on the main thread. The applicability
    // chain is asynchronous, so loop until the selected-symptom snapshot is
    // still current when the keep flags are published.
    public async Task<bool> SettleCustomFieldsApplicabilityAsync(IDataActionExecutor dataActionExecutor, CancellationToken ct)
    {
        // With no issue-type conditional fields there is nothing to evaluate, so this counts as
        // settled.
        if (CustomFieldsModel is not { HasIssueTypeConditionalFields: true })
        {
            return true;
        }
        for (var attempt = 0; attempt < MaxSettleAttempts; attempt++)
        {
            var symptomIds = GetCurrentSymptomIds();
            // Starts as true, so an evaluation that never calls the publish callback counts as
            // settled in this attempt.
            var published = Task.FromResult(true);
            // The evaluation is awaited, so any publish callback it invoked has already replaced
            // published before published is awaited below.
            await dataActionExecutor.Run(
                (dc, ct2) => CustomFieldsModel!.EvaluateIssueTypeFieldsApplicabilityAsync(
                    dc, symptomIds, ct2, publish =>
                    {
                        published = PublishOnMainThreadAsync(() =>
                        {
                            using (applicabilityGate.EnterScope())
                            {
                                // The snapshot is compared under the same gate as the tracking
                                // path, so the two paths never interleave their check-and-publish
                                // steps.
                                if (!symptomIds.SetEquals(GetCurrentSymptomIds()))
                                {
                                    return false;
                                }

                                publish();
                                // Unlike the tracking path, this path flips the toggle
                                // unconditionally after a successful publish.
                                RefreshUiToggle = !RefreshUiToggle;
                                return true;
                            }
                        });
                    }),
                ct);
            // Waits for the main-thread step; false means the symptoms changed meanwhile, so the
            // loop takes a new snapshot and evaluates again.
            if (await published)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Schedules publish on RxApp.MainThreadScheduler and completes the task with its return value
    /// or exception; RunContinuationsAsynchronously keeps awaiting code from running inline on the
    /// main thread inside SetResult.
    /// </summary>
    private static Task<bool> PublishOnMainThreadAsync(Func<bool> publish)
    {
        var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        RxApp.MainThreadScheduler.Schedule(() =>
        {
            try
            {
                completion.SetResult(publish());
            }
            catch (Exception exception)
            {
                completion.SetException(exception);
            }
        });

        return completion.Task;
    }

    /// <summary>
    /// Builds a new set each call: the omitted ids united with the symptoms of enabled devices, for
    /// example omitted {5} and devices {7} give {5, 7}. Only when that union is empty does it fall
    /// back: outside create with an enabled device it uses the initial symptoms, otherwise the
    /// case-level Symptoms.
    /// </summary>
    private HashSet<long> GetCurrentSymptomIds()
    {
        var currentSymptomIds = OmittedDeviceSymptomIds.ToHashSet();
        currentSymptomIds.UnionWith(DeviceModels.Items
            .Where(device => !device.Disabled)
            .SelectMany(device => device.Symptoms.Select(symptom => symptom.Id)));

        if (currentSymptomIds.Count > 0)
        {
            return currentSymptomIds;
        }

        return !IsCreate && DeviceModels.Items.Any(device => !device.Disabled)
            ? InitialValues.Symptoms.GetIds().ToHashSet()
            : Symptoms.Items.GetIds().ToHashSet();
    }

    /// <summary>
    /// Registers each tracked property and collection once, between BeginTransaction and
    /// EndTransaction, with the comparer and flags given per entry. Disposing Disposables detaches
    /// the OnChange handler, resets the monitor and allows this method to run again.
    /// </summary>
    public override void StartChangeMonitoring()
    {
        if (isChangeMonitoring) return;
        base.StartChangeMonitoring();
        ChangeMonitor.BeginTransaction(false);
        // With StringNullEqualsEmpty, going from null to an empty description does not count as a
        // change; ExternalNumber uses the same comparer.
        ChangeMonitor.TrackProperty(this, m => m.CaseDescription, EqualityComparers.StringNullEqualsEmpty).DisposeWith(Disposables);
        ChangeMonitor.TrackProperty(this, m => m.JobNumber, EqualityComparers.IdComparer, true)
            .DisposeWith(Disposables);
        ChangeMonitor.TrackProperty(this, m => m.EstimatedCostAmount).DisposeWith(Disposables);
        ChangeMonitor.TrackProperty(this, m => m.EstimatedCostCurrency, null, true)
            .DisposeWith(Disposables);
        ChangeMonitor.TrackProperty(this, m => m.ExternalNumber, EqualityComparers.StringNullEqualsEmpty).DisposeWith(Disposables);
        ChangeMonitor.TrackProperty(this, m => m.Cause, EqualityComparers.IdComparer, true).DisposeWith(Disposables);
        ChangeMonitor.TrackProperty(this, m => m.Resolution, EqualityComparers.IdComparer, true).DisposeWith(Disposables);
        ChangeMonitor.TrackProperty(this, m => m.Budget, EqualityComparers.IdComparer, true).DisposeWith(Disposables);
        ChangeMonitor.TrackProperty(this, m => m.ResolveBefore, EqualityComparers.IdComparer, true).DisposeWith(Disposables);
        ChangeMonitor.TrackProperty(this, m => m.IsMultipleCases, null, true).DisposeWith(Disposables);
        ChangeMonitor.TrackCollection(NotifiedPersons, EqualityComparers.IdComparer).DisposeWith(Disposables);
        // Device membership and the per-device fields below are tracked over VisibleDeviceModels
        // only, so changes on devices that are not visible are not counted.
        ChangeMonitor.TrackCollection(VisibleDeviceModels, EqualityComparers.VisibleDeviceModelComparer).DisposeWith(Disposables);
        ChangeMonitor.TrackPropertyInCollection(VisibleDeviceModels, it => it.IssueOccurred, EqualityComparers.DateTimeExceptSecondsNullable, true)
            .DisposeWith(Disposables);
        ChangeMonitor.TrackPropertyInCollection(VisibleDeviceModels, it => it.IssueRestored, EqualityComparers.DateTimeExceptSecondsNullable, true)
            .DisposeWith(Disposables);
        ChangeMonitor.TrackPropertyInCollection(VisibleDeviceModels, it => it.Cause, EqualityComparers.IdComparer, true)
            .DisposeWith(Disposables);
        ChangeMonitor.TrackPropertyInCollection(VisibleDeviceModels, it => it.Resolution, EqualityComparers.IdComparer, true)
            .DisposeWith(Disposables);
        ChangeMonitor.TrackPropertyInCollection(VisibleDeviceModels, it => it.ResolveBefore, EqualityComparers.IdComparer, true)
            .DisposeWith(Disposables);
        ChangeMonitor.TrackPropertyInCollection(VisibleDeviceModels, it => it.SelectedTransition, EqualityComparers.StringNullEqualsEmpty, true)
            .DisposeWith(Disposables);
        ChangeMonitor.EndTransaction();
        // Every change the monitor reports requests a UI refresh.
        ChangeMonitor.OnChange += SetNeedsUiRefresh;
        isChangeMonitoring = true;
        Disposable.Create(() =>
        {
            ChangeMonitor.OnChange -= SetNeedsUiRefresh;
            ChangeMonitor.Reset();
            isChangeMonitoring = false;
        }).DisposeWith(Disposables);
    }

    /// <summary>
    /// Snapshots the current form into a new CaseCreateAutoSave.
    /// </summary>
    public IAutoSave Save() => new CaseCreateAutoSave(this);

    public void MarkCreateDraftRestored() => hasRestoredCreateDraft = true;

    public void MarkCreateDraftCleared() => hasRestoredCreateDraft = false;

    /// <summary>
    /// Order matters: Priority and ReportedDate trigger due-date and cost recalculation, so DueDate
    /// and the estimated cost are assigned after them and the saved values win. Devices are rebuilt
    /// from the current DeviceModels, and files and custom fields are restored last.
    /// </summary>
    public void Restore(IAutoSave autoSave)
    {
        if (autoSave is not CaseCreateAutoSave caseCreateAutoSave)
        {
            // Any autosave of another type is rejected, and the parameter name becomes the
            // exception message.
            throw new InvalidOperationException(nameof(autoSave));
        }

        Name = caseCreateAutoSave.Name;
        CaseDescription = caseCreateAutoSave.CaseDescription;
        ExternalNumber = caseCreateAutoSave.ExternalNumber;
        // Keeps the current priority when the draft has none; the setter, and with it
        // PriorityUpdated, runs either way.
        Priority = caseCreateAutoSave.Priority?.ToPriority() ?? Priority;
        // ReportedDate is only overwritten when the draft has one; otherwise the current date
        // stays.
        if (caseCreateAutoSave.ReportedDate != null)
        {
            ReportedDate = caseCreateAutoSave.ReportedDate!.Value;
        }
        DueDate = caseCreateAutoSave.DueDate;
        IsLocalTimeZone = caseCreateAutoSave.IsLocalTimeZone;
        Location = caseCreateAutoSave.Location?.ToLocation();
        JobNumber = caseCreateAutoSave.JobNumber?.ToJobNumber();
        Budget = caseCreateAutoSave.Budget?.ToServiceBudget();
        EstimatedCostAmount = caseCreateAutoSave.EstimatedCostAmount;
        EstimatedCostCurrency = caseCreateAutoSave.EstimatedCostCurrency;
        IsMultipleCases = caseCreateAutoSave.IsMultipleCases;
        DrawingPinModel = caseCreateAutoSave.DrawingPin?.ToDrawingPinModel();
        // A null list in the draft becomes an empty one, so assignees, notified persons and
        // symptoms are cleared rather than kept.
        UpdateAssignedUsers(caseCreateAutoSave.AssignedUsers?.Select(it => it.ToUser()) ?? Array.Empty<User>());
        UpdateNotifiedPersons(caseCreateAutoSave.NotifiedPersons?.Select(it => it.ToPerson()) ?? Array.Empty<Person>());
        UpdateSymptoms(caseCreateAutoSave.Symptoms ?? Array.Empty<Symptom>());
        UpdateDeviceModels(RestoreCaseCreateDeviceModels(caseCreateAutoSave.DeviceModels));
        Cause = caseCreateAutoSave.Cause?.ToProblemCause();
        Resolution = caseCreateAutoSave.Resolution?.ToResolution();
        RestoreCaseCreateFiles(caseCreateAutoSave.Files);
        RestoreCaseCreateCustomFields(caseCreateAutoSave.CustomFieldsValuesMap);
    }
    public void UpdateNotifiedPersons(IEnumerable<Person> persons) => notifiedPersonsSource.Set(persons);

    /// <summary>
    /// Clears every case-level error text and the errors of all device models, not only the visible
    /// ones.
    /// </summary>
    public override void ResetErrors()
    {
        base.ResetErrors();

        BudgetError = null;
        CaseDescriptionError = null;
        CategoryError = null;
        ContractError = null;
        DevicesError = null;
        DueDateError = null;
        EstimatedCostError = null;
        EstimatedCostCurrencyError = null;
        ExternalNumberError = null;
        JobNumberError = null;
        NameError = null;
        PriorityError = null;
        ProblemCauseError = null;
        ResolutionError = null;
        ResolveBeforeError = null;

        DeviceModels.Items.ForAll(deviceModel => deviceModel.ResetErrors());
    }

    /// <summary>
    /// Passes the entity update to each resource usage child; does nothing when there are none.
    /// </summary>
    public void UpdateResourceUsageIds(ImmsEntityUpdate update)
    {
        if (ResourceUsageUpdateModels is null) return;
        foreach (var resourceUsageUpdateModel in ResourceUsageUpdateModels) resourceUsageUpdateModel.Update(update);
    }

    /// <summary>
    /// Passes the entity update to each activity child; does nothing when there are none.
    /// </summary>
    public void UpdateActivityIds(ImmsEntityUpdate update)
    {
        if (ActivityUpdateModels is null) return;
        foreach (var activityUpdateModel in ActivityUpdateModels) activityUpdateModel.Update(update);
    }

    /// <summary>
    /// Runs the base and custom field finalization first, then reverts every field flagged
    /// ShouldRemainUnchanged to its InitialValues value.
    /// </summary>
    public override void FinalizeData(bool resetChangeMonitor = true)
    {
        base.FinalizeData(resetChangeMonitor);
        CustomFieldsModel!.FinalizeData();
        if (FieldBehaviorModel.ShouldRemainUnchanged(SRField.Assignee))
            UpdateAssignedUsers(InitialValues.AssignedUsers);

        if (FieldBehaviorModel.ShouldRemainUnchanged(SRField.DueDate)) DueDate = InitialValues.DueDate;

        if (FieldBehaviorModel.ShouldRemainUnchanged(SRField.Description))
            CaseDescription = InitialValues.CaseDescription;

        if (FieldBehaviorModel.ShouldRemainUnchanged(SRField.Device)) UpdateDeviceModels(InitialValues.DeviceModels);
        if (FieldBehaviorModel.ShouldRemainUnchanged(SRField.Location)) Location = InitialValues.Location;
        if (FieldBehaviorModel.ShouldRemainUnchanged(SRField.Symptom)) UpdateSymptoms(InitialValues.Symptoms);
        if (FieldBehaviorModel.ShouldRemainUnchanged(SRField.ProblemCause)) Cause = InitialValues.Cause;
        if (FieldBehaviorModel.ShouldRemainUnchanged(SRField.Resolution)) Resolution = InitialValues.Resolution;
        if (FieldBehaviorModel.ShouldRemainUnchanged(SRField.JobNumber)) JobNumber = InitialValues.JobNumber;
        if (FieldBehaviorModel.ShouldRemainUnchanged(SRField.Estimate))
        {
            EstimatedCostAmount = InitialValues.EstimatedCost?.Amount;
            EstimatedCostCurrency = InitialValues.EstimatedCost?.Currency;
        }

        // On create for a non-Problem category with a blank name, the name is built from the
        // enabled devices, for example "Pump A, Pump B"; this reads Category.Type, so Category is
        // expected to be set on create.
        if (IsCreate && Category.Type != MaintenanceCategoryType.Problem && string.IsNullOrWhiteSpace(Name))
            Name = string.Join(", ", DeviceModels.Items.Where(it => !it.Disabled).Select(it => it.Name));
    }

    /// <summary>
    /// Runs the validator, writes its errors onto the model's properties, and sets ErrorMessages to
    /// an empty array when the result is valid.
    /// </summary>
    public override async Task<IList<string>> ValidateModelAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ValidationResult result = await new CaseUpdateModelValidator(dc).ValidateAsync(this, ct);
        result.SetErrors(this);
        ErrorMessages = result.IsValid == true ? [] : result.GetValidationErrors().ToArray();
        UpdateFilesAfterValidation();
        // Feeds the same device models back in so that their new validation errors are shown.
        UpdateDeviceModels(DeviceModels.Items); // Refresh validation errors.
        if (ErrorMessages.Any()) SetNeedsUiRefresh(true);
        return ErrorMessages;
    }

    /// <summary>
    /// Does nothing when no devices are visible. Otherwise each visible device gets the errors
    /// under the "Device." prefix with its position, so index i refers to the i-th visible device
    /// in enumeration order.
    /// </summary>
    public void ProcessValidationErrors(ValidationResult result)
    {
        if (result is null) throw new ArgumentNullException(nameof(result));
        switch (true)
        {
            case true when !VisibleDevices.Any():
                break;
            case true:
                var deviceIndex = 0;
                // ReSharper disable once NotDisposedResourceIsReturned
                foreach (var deviceModel in VisibleDevices)
                {
                    result.SetErrors(deviceModel, "Device.", deviceIndex++);
                }

                break;
        }
    }

    protected override ActivityListModel GetActivityListModel(ActivityUpdateModel model)
    {
        // The activity list entry is tied to the current entity id, which is null while the case
        // has no details yet.
        return new(model, EntityDetails?.Id);
    }

    protected override void UpdateActivityEntityModel(ActivityUpdateModel model)
    {
        model.CaseListModel = CaseListModel;
    }

    /// <summary>
    /// Skipped when editing or while ReportedDate is unset. The due date is computed from priority
    /// and reported date and stays editable only when no date was computed.
    /// </summary>
    private void PriorityUpdated()
    {
        if (IsEdit || ReportedDate == default) return;
        DueDate = CalculateDueDate(Priority!, ReportedDate);
        IsDueDateEditable = DueDate == null;
        if (!IsUpdate)
        {
            UpdateFieldBehavior(SRField.DueDate, DueDate.HasValue, visible => IsDueDateVisible = visible && CanSelectInitialPriority);
        }

        if (Priority != null && IsCreate)
        {
            // On create, the cost is derived from the priority and also written into
            // InitialValues, so FinalizeData's Estimate revert restores this computed cost rather
            // than an older one.
            var createdPrice = CalculateEstimatedCost(Priority!);
            EstimatedCostAmount = createdPrice?.Amount;
            EstimatedCostCurrency = createdPrice?.Currency ?? InternationalCurrency.Usd;
            InitialValues = InitialValues.Clone(estimatedCost: createdPrice);
            const SRField field = SRField.Estimate;
            var hasValue = EstimatedCostAmount != null;
            UpdateFieldBehavior(field, hasValue, visible => IsEstimatedCostVisible = visible);
        }
    }

    /// <summary>
    /// Parts are joined with "-"; for example contract 12, category 3 and devices 9 and 4 give
    /// "case-create-contract-12-category-3-devices-2-" followed by the hash of "4-9". An id is used
    /// only when it is positive, otherwise SyncId, and with no context parts the key ends in
    /// "standalone".
    /// </summary>
    private string BuildCaseCreateAutoSaveKey()
    {
        var parts = new List<string> { "case-create" };
        if (Contract?.Id is > 0)
            parts.Add($"contract-{Contract.Id}");
        else if (Contract?.SyncId is > 0)
            parts.Add($"contract-sync-{Contract.SyncId}");

        if (Category?.Id is > 0)
            parts.Add($"category-{Category.Id}");
        else if (Category?.SyncId is > 0)
            parts.Add($"category-sync-{Category.SyncId}");

        if (RelatedTaskId != null)
            parts.Add($"task-{RelatedTaskId.Value}");

        if (RelatedFormFieldId != null)
            parts.Add($"field-{RelatedFormFieldId.Value}");

        if (DrawingPinModel != null)
            parts.Add("drawing-pin-" + BuildDrawingPinAutoSaveKey(DrawingPinModel));

        // Only positive device ids are used, and they are sorted, so the same devices in any order
        // give the same key.
        var orderedDeviceIds = VisibleDevices.Select(it => it.Id).Where(id => id > 0).OrderBy(id => id).ToArray();
        if (orderedDeviceIds.Length > 0)
            parts.Add($"devices-{orderedDeviceIds.Length}-{StableHash(string.Join("-", orderedDeviceIds))}");

        if (parts.Count == 1)
            parts.Add("standalone");

        return string.Join("-", parts);
    }

    private static string BuildDrawingPinAutoSaveKey(DrawingPinModel drawingPinModel)
    {
        // Invariant culture and the "R" round-trip format keep the seed identical across locales
        // and for equal coordinates.
        var seed = string.Join("-",
          drawingPinModel!.DrawingId.ToString(CultureInfo.InvariantCulture),
          drawingPinModel.DrawingPinId.ToString(CultureInfo.InvariantCulture),
          drawingPinModel.X.ToString("R", CultureInfo.InvariantCulture),
          drawingPinModel.Y.ToString("R", CultureInfo.InvariantCulture));

        return StableHash(seed);
    }

    private static string StableHash(string value)
    {
        // The first 8 bytes of SHA-256 give 16 lowercase hex characters; unlike
        // string.GetHashCode, which is randomized per process in .NET, this value is the same
        // across runs, so saved drafts can still be found.
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(value))[..8]).ToLowerInvariant();
    }

    private void RestoreCaseCreateFiles(IEnumerable<FeedbackFileAutoSave>? files)
    {
        // Clears the current files first, so only the restored files remain.
        Files.Clear();
        var restored = (files ?? Array.Empty<FeedbackFileAutoSave>())
          .Select(it => it.ToFileMetaData())
          .Where(ShouldRestoreFile);
        foreach (var item in restored)
        {
            Files.Add(item);
        }
    }

    /// <summary>
    /// With no FileManager every file is restored; otherwise only files whose digest exists in the
    /// file store.
    /// </summary>
    private bool ShouldRestoreFile(FileMetaData file) =>
      FileManager == null || FileManager.Exists(FileManagerType.File, file.Digest!);

    private IEnumerable<DeviceModel> RestoreCaseCreateDeviceModels(IEnumerable<CaseCreateDeviceAutoSave>? deviceAutoSaves)
    {
        // ToDictionary throws if the draft holds two devices with the same Id.
        var autoSaveDevicesById = (deviceAutoSaves ?? Array.Empty<CaseCreateDeviceAutoSave>()).ToDictionary(it => it.Id);
        // Current devices with a saved entry are restored in place, and saved devices not present
        // now are appended as new models.
        var restored = DeviceModels.Items.Select(deviceModel =>
            autoSaveDevicesById.TryGetValue(deviceModel.Id, out var autoSave)
              ? autoSave.RestoreToDeviceModel(deviceModel)
              : deviceModel).ToList();
        var restoredIds = restored.Select(it => it.Id).ToHashSet();
        restored.AddRange(autoSaveDevicesById.Values.Where(it => !restoredIds.Contains(it.Id)).Select(it => it.ToDeviceModel()));
        return restored;
    }
    private void RestoreCaseCreateCustomFields(IDictionary<string, CustomFieldValue[]>? customFieldsValuesMap)
    {
        // Does nothing without saved values or a custom fields model; saved keys with no matching
        // field are ignored.
        if (customFieldsValuesMap == null || CustomFieldsModel == null)
            return;

        // ToDictionary throws if two fields map to the same key.
        var customFields = CustomFieldsModel.GetAllCustomFields().ToDictionary(CaseCreateCustomFieldKey, it => it);
        // ReSharper disable once NotDisposedResourceIsReturned
        foreach (var keyValuePair in customFieldsValuesMap.Where(autoSavePair => customFields.ContainsKey(autoSavePair.Key)))
        {
            var customField = customFields[keyValuePair.Key];
            var attribute = customField.TypeAttributeModel.Attribute;
            foreach (var customFieldValue in keyValuePair.Value)
            {
                customFieldValue.Attribute = attribute;
                customFieldValue.NormalizeDynamicValues();
                // A file value is marked deleted when it has no digest or its file is no longer
                // stored, so missing attachments are not restored.
                if (attribute.IsFile && customFieldValue.IsDeleted != true)
                {
                    customFieldValue.IsDeleted = customFieldValue.FileData?.Digest == null || !ShouldRestoreFile(customFieldValue.FileData);
                }
            }
            // The saved values replace the field's current values entirely.
            customField.Values.Clear();
            customField.Values.AddRange(keyValuePair.Value);
        }
    }

    private static string CaseCreateCustomFieldKey(CustomField customField)
    {
        var attribute = customField.TypeAttributeModel.Attribute;
        // The Uuid is used as the key when present, otherwise the numeric id in string form.
        return string.IsNullOrEmpty(attribute.Uuid) ? attribute.Id.ToString() : attribute.Uuid;
    }

    private void ReportedDateUpdated()
    {
        // Skipped when editing or when there is no priority; the due date stays editable only when
        // no date is computed.
        if (IsEdit || Priority == null) return;
        var updatedDueDate = CalculateDueDate(Priority!, ReportedDate);
        IsDueDateEditable = updatedDueDate == null;
        if (updatedDueDate == null) return;
        // During a transition of a Configuration category with a configured due-date behavior, an
        // existing initial due date is kept instead of being replaced.
        if (IsUpdate && Transition?.Target != null && Category is
            { Type: MaintenanceCategoryType.Configuration } &&
            FieldBehaviorModel is { Enabled: true } &&
            FieldBehaviorModel.HasConfiguredBehavior(SRField.DueDate) &&
            InitialValues.DueDate != null)
            return;
        DueDate = updatedDueDate;
        if (!IsUpdate)
        {
            UpdateFieldBehavior(SRField.DueDate, true, visible => IsDueDateVisible = visible && CanSelectInitialPriority);
        }
    }

    private void UpdateFieldBehavior(SRField field, bool exists, Action<bool>? update)
    {
        // Does nothing when field behavior is disabled; otherwise it records whether the field has
        // a value, then passes the resulting visibility to update.
        if (!FieldBehaviorModel.Enabled)
            return;
        FieldBehaviorModel.UpdateFieldExists(field, exists);
        update?.Invoke(FieldBehaviorModel.IsVisibleFormBehavior(field, true));
    }

    /// <summary>
    /// Token is stored apart from Cancellation because reading Token from a disposed
    /// CancellationTokenSource throws, and superseded requests are disposed while later checks may
    /// still read their token.
    /// </summary>
    private sealed record ApplicabilityRequest(ISet<long> SymptomIds, CancellationTokenSource Cancellation, CancellationToken Token);
}
