/*
 * Holds the editable state of one activity: contract, category, start, end, duration, mileage,
 * description, assignees and one billable labor row per assignee, plus the display strings and
 * error fields the UI binds to. StartChangeMonitoring must run once the initial values are loaded.
 * It registers change tracking on the core fields and wires reactive pipelines that format display
 * strings, decide whether billable labor is shown, push the activity duration into labor rows, and
 * keep IsBillable in step with each row's Disabled flag. Assignee changes go through SetAssignees
 * into UpdateBillableLabors, which adds, removes and reorders rows and fills in cached labor
 * categories. Date setters call PerformDateSynchronization so start, end and duration stay
 * consistent. Subscriptions and handlers live in Disposables and are released by Dispose.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using FluentValidation.Results;
using ValidationResult = FluentValidation.Results.ValidationResult;
using Microsoft.EntityFrameworkCore;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models.Extensions;
using LordaLin.Imms.Models.Validators;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Models;

/// <summary>
///     Shared activity/labor editor state for addendum workflows (SR, PM, work ticket, device task).
///     Per-domain models implement <see cref="GetRelatedObjectId" /> and <see cref="GetAssigneeIdsList" />.
/// </summary>
public abstract partial class BaseActivityActionModel : ReactiveObject, ISanitizable, IDisposable, IValidationResultProcessor
{
    /// <summary>
    /// Backing list for the read-only Assignees view; SetAssignees replaces its contents sorted by
    /// full name.
    /// </summary>
    private readonly SourceList<User> assigneesSource = new();
    /// <summary>
    /// Labor rows, normally one per assignee. The pipeline set up in StartChangeMonitoring hooks
    /// each added row and unhooks each removed one.
    /// </summary>
    protected readonly SourceList<UserBillableLaborModel> UserBillableLaborsSource = new();

    /// <summary>
    /// Cached labor category per user, keyed by user sync id (SyncId).
    /// </summary>
    public Dictionary<long, LaborCategory> CachedLaborCategories { get; set; } = [];

    /// <summary>
    /// Passed to CalculateShouldShowBillableLabor; when true, billable labor is never shown
    /// regardless of contract or category.
    /// </summary>
    [Reactive] private bool isContractActivity;

    /// <summary>
    /// When non-blank, the copy-description option is shown, and SetDescriptionIfNeeded copies it
    /// into an empty Description.
    /// </summary>
    [Reactive] private string? entityUpdateDescription;

    /// <summary>
    /// Tells PerformDateSynchronization which date field was just edited, so it recomputes one of
    /// the other two and leaves the edited one alone.
    /// </summary>
    protected enum FieldChanged
    {
        StartDate,
        Duration,
        EndDate
    }

    /// <summary>
    /// Owns every subscription created in StartChangeMonitoring, plus the cleanup action that
    /// detaches handlers; disposed by Dispose.
    /// </summary>
    protected readonly CompositeDisposable Disposables = [];
    /// <summary>
    /// Tracks the fields registered in StartChangeMonitoring; IsModified reads HasChanges from it.
    /// </summary>
    protected readonly ChangeMonitor ChangeMonitor = new();

    /// <summary>
    /// Sanitize runs SafeHtmlPropertyProcessor over this model, which processes properties carrying
    /// this attribute.
    /// </summary>
    [Reactive] [property: SafeHtml] private string? description;

    [Reactive] private Contract? contract;

    [Reactive] private ActivityCategory? category;

    [Reactive] private TimeSpan? duration;

    [Reactive] private DateTime? endDate;

    [Reactive] private int? mileage;

    [Reactive] private DateTime? startDate;

    [Reactive] private ActivityRelatedObjectType relatedObjectType;

    [Reactive] private bool shouldShowBillableLabor;

    [Reactive] private bool isActivityInLocalTimeZone;

    /// <summary>
    /// Only its flips matter: SetNeedsUiRefresh inverts it so bound views see a change and redraw.
    /// </summary>
    [Reactive] private bool refreshUiToggle;

    /// <summary>
    /// Display strings start as NotSet and are overwritten by the StartChangeMonitoring pipelines
    /// once monitoring starts.
    /// </summary>
    [Reactive] private string? activityContractString = AppResources.NotSet;

    [Reactive] private string? activityCategoryString = AppResources.NotSet;

    [Reactive] private string? assigneeName = AppResources.NotSet;

    [Reactive] private string? startDateString = AppResources.NotSet;

    /// <summary>
    /// Time strings start empty rather than NotSet, because the StartDateAndTimeString pipeline
    /// tests for an empty time string to detect a missing time.
    /// </summary>
    [Reactive] private string? startDateTimeString = string.Empty;

    [Reactive] private string? startDateAndTimeString = string.Empty;

    [Reactive] private string? durationString;

    [Reactive] private string? timeSpentString = AppResources.NotSet;

    [Reactive] private string? endDateString = AppResources.NotSet;

    [Reactive] private string? endDateTimeString = string.Empty;

    [Reactive] private bool isActivityMileageRequired;

    [Reactive] private bool isBillable;

    [Reactive] private bool isContractTimeZoneDifferent;

    [Reactive] private bool shouldShowCopyEntityUpdateDescription;

    /// <summary>
    /// Pending-error flag written by SetNeedsUiRefresh and consumed by HasNewErrors.
    /// </summary>
    private bool hasNewErrors;

    [Reactive] private IList<string> errorMessages = [];

    /// <summary>
    /// Per-field error messages set during validation and cleared together by ResetErrors.
    /// </summary>
    [Reactive] private string? contractError;

    [Reactive] private string? categoryError;

    [Reactive] private string? startDateError;

    [Reactive] private string? durationError;

    [Reactive] private string? endDateError;

    [Reactive] private string? mileageError;

    [Reactive] private string? assigneesError;

    [Reactive] private string? activityOverlapError;

    [Reactive] private string? descriptionError;

    protected BaseActivityActionModel()
    {
    }

    /// <summary>
    /// Read-only view of the assignees; callers change it only through SetAssignees.
    /// </summary>
    public IObservableList<User> Assignees => assigneesSource.AsObservableList();

    public IObservableList<UserBillableLaborModel> UserBillableLaborModels => UserBillableLaborsSource.AsObservableList();

    /// <summary>
    /// Read-once flag. The getter returns the current value and clears it, so a second read returns
    /// false until the setter or SetNeedsUiRefresh(true) sets it again.
    /// </summary>
    public bool HasNewErrors
    {
        get
        {
            var toReturn = hasNewErrors;
            hasNewErrors = false;
            return toReturn;
        }
        set => hasNewErrors = value;
    }

    /// <summary>
    /// Changes several rules: the billable-labor decision, whether SetStartDateAsync queries the
    /// server, and whether a category change re-evaluates ShouldShowBillableLabor.
    /// </summary>
    public bool IsCreate { get; protected init; }

    /// <summary>
    ///     returns true if the model has unsaved state. dispose disregards changes and the model should likely be
    ///     discarded
    /// </summary>
    public bool IsModified => ChangeMonitor.HasChanges || this.LaborModelsSnapshot().Any(m => m.IsModified);

    public long Id { get; protected set; }
    public string? Uuid { get; init; }

    public bool Disabled { get; set; }

    public bool ShowActivityContract { get; init; }

    /// <summary>
    ///     When true, billable labor is never shown.
    /// </summary>
    public bool IsBillableLaborDisabled { get; init; }

    /// <summary>
    ///     When false, billable labor is hidden on update. Create is unaffected.
    /// </summary>
    public bool AreBillableActionsAllowed { get; set; }

    /// <summary>
    /// Disposing Disposables also runs the cleanup action from StartChangeMonitoring, which
    /// detaches refresh handlers and resets this model's and each row's ChangeMonitor, discarding
    /// unsaved change state.
    /// </summary>
    public virtual void Dispose()
    {
        Disposables.Dispose();
    }

    /// <summary>
    /// True when the branch requires an activity description.
    /// </summary>
    public bool IsDescriptionRequired =>
        BranchBehaviors.IsActivityDescriptionRequired;

    /// <summary>
    /// Hint text for the Description control, depending on whether a description is required.
    /// </summary>
    public string DescriptionHint =>
        IsDescriptionRequired ? AppResources.DescriptionRequired : AppResources.Description;

    /// <summary>
    /// Id of the service request, work ticket or task the activity belongs to;
    /// GetRelatedCaseIdAsync interprets it according to RelatedObjectType.
    /// </summary>
    public abstract long? GetRelatedObjectId();

    public abstract List<long> GetAssigneeIdsList();

    /// <summary>
    /// Registers tracking for the core fields between BeginTransaction and EndTransaction, then
    /// wires the reactive pipelines. Dates ignore seconds and a null description equals an empty
    /// one, so those differences don't count as changes.
    /// </summary>
    public virtual void StartChangeMonitoring()
    {
        ChangeMonitor.BeginTransaction(true);

        ChangeMonitor.TrackProperty(this,
                m => m.Contract, EqualityComparers.IdComparer)
            .DisposeWith(Disposables);

        ChangeMonitor.TrackProperty(this,
                m => m.Category, EqualityComparers.IdComparer)
            .DisposeWith(Disposables);

        ChangeMonitor.TrackProperty(this,
                m => m.StartDate, EqualityComparers.DateTimeExceptSecondsNullable)
            .DisposeWith(Disposables);

        ChangeMonitor.TrackProperty(this,
                m => m.Duration, EqualityComparers.TimeSpanNullable)
            .DisposeWith(Disposables);

        ChangeMonitor.TrackProperty(this,
                m => m.EndDate, EqualityComparers.DateTimeExceptSecondsNullable)
            .DisposeWith(Disposables);

        ChangeMonitor.TrackProperty(this,
                m => m.Description, EqualityComparers.StringNullEqualsEmpty)
            .DisposeWith(Disposables);

        ChangeMonitor.TrackProperty(this,
                m => m.Mileage)
            .DisposeWith(Disposables);

        ChangeMonitor.EndTransaction();

        // A contract change re-evaluates billable-labor visibility and whether the contract's time
        // zone differs from the local one.
        this.WhenAnyValue(m => m.Contract)
            .Select(contract => CalculateShouldShowBillableLabor(contract, IsContractActivity))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(shouldShowBillableLabor =>
            {
                ShouldShowBillableLabor = shouldShowBillableLabor;
                IsContractTimeZoneDifferent = CalculateContractTimeZoneDifferent();
            })
            .DisposeWith(Disposables);

        this.WhenAnyValue(m => m.Contract)
            .Select(activityContract => activityContract?.Name ?? AppResources.NotSet)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(activityContractName => { ActivityContractString = activityContractName; })
            .DisposeWith(Disposables);

        // Only new activities re-evaluate ShouldShowBillableLabor on a category change; on update
        // it is recomputed only when Contract changes.
        if (IsCreate)
        {
            this.WhenAnyValue(m => m.Category)
                .Select(_ => CalculateShouldShowBillableLabor(Contract, IsContractActivity))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(shouldShowBillableLabor => { ShouldShowBillableLabor = shouldShowBillableLabor; })
                .DisposeWith(Disposables);
        }

        // A non-blank entity update description shows the copy option and triggers a redraw.
        this.WhenAnyValue(m => m.EntityUpdateDescription)
            .Select(description => !string.IsNullOrWhiteSpace(description))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(shouldShow =>
            {
                ShouldShowCopyEntityUpdateDescription = shouldShow;
                SetNeedsUiRefresh();
            })
            .DisposeWith(Disposables);

        this.WhenAnyValue(m => m.Category)
            .Select(activityCategory => activityCategory?.DisplayName() ?? AppResources.NotSet)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(activityCategoryName => { ActivityCategoryString = activityCategoryName; })
            .DisposeWith(Disposables);

        // Re-fan-out current assignees when the category changes.
        this.WhenAnyValue(m => m.Category)
            .Select(_ => CalculateShouldShowBillableLabor(Contract, IsContractActivity))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateBillableLabors(Assignees.Items.ToArray()))
            .DisposeWith(Disposables);

        // Mileage is required only for the Travel category type; a null category yields false.
        this.WhenAnyValue(m => m.Category)
            .Select(activityCategory => activityCategory?.Type == ActivityCategoryType.Travel)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isActivityMileageRequired => { IsActivityMileageRequired = isActivityMileageRequired; })
            .DisposeWith(Disposables);


        // The category text change alone forces a redraw, since the bound views react to
        // RefreshUiToggle.
        this.WhenAnyValue(m => m.ActivityCategoryString)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => { SetNeedsUiRefresh(); })
            .DisposeWith(Disposables);

        // Formats the start date as two-digit month, day and year, or NotSet when no date is set.
        this.WhenAnyValue(m => m.StartDate)
            .Select(startDate => startDate?.ToString("MM/dd/yy") ?? AppResources.NotSet)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(startDateString => { StartDateString = startDateString; })
            .DisposeWith(Disposables);

        // Formats the start time in 12-hour form with AM/PM, or an empty string when no date is
        // set, which the combining pipeline below relies on.
        this.WhenAnyValue(m => m.StartDate)
            .Select(startDate => startDate?.ToString("hh:mm tt") ?? string.Empty)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(startDateTimeString =>
            {
                StartDateTimeString = startDateTimeString;
            })
            .DisposeWith(Disposables);

        // Joins date and time only when both are present; if either is missing, the combined
        // string is empty rather than partially filled.
        this.WhenAnyValue(m => m.StartDateString, m => m.StartDateTimeString, (dateString, timeString) => (dateString, timeString))
            .Select(dateStringValues => dateStringValues.dateString != AppResources.NotSet && dateStringValues.timeString != string.Empty
                ? dateStringValues.dateString + " " + dateStringValues.timeString
                : string.Empty)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(startDateAndTimeString =>
            {
                StartDateAndTimeString = startDateAndTimeString;
            })
            .DisposeWith(Disposables);

        // Formats Duration through GetTimeSpanStringFromDuration, passing NotSet as the fallback
        // text.
        this.WhenAnyValue(m => m.Duration)
            .Select(duration => duration.GetTimeSpanStringFromDuration(AppResources.NotSet))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(durationString => { DurationString = durationString; })
            .DisposeWith(Disposables);

        // TimeSpentString falls back to NotSet whenever DurationString is null or empty.
        this.WhenAnyValue(m => m.DurationString)
            .Select(durationString => !string.IsNullOrEmpty(durationString) ? durationString : AppResources.NotSet)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(timeSpentRequiredString => { TimeSpentString = timeSpentRequiredString; })
            .DisposeWith(Disposables);

        // WhenAnyValue emits the current Duration immediately on subscribe. On that first
        // callback, rows that already hold a positive duration keep it, so durations loaded per
        // row survive. Later changes overwrite every row. Example: activity 2h and a row loaded
        // with 1h keeps 1h; if the user then sets 3h, the row becomes 3h.
        var isInitialDurationEmission = true;
        this.WhenAnyValue(m => m.Duration)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(duration =>
            {
                var isFirstCallback = isInitialDurationEmission;
                // The flag is cleared before the row-count check, so if no rows exist at the first
                // emission, rows added later get no first-callback protection.
                isInitialDurationEmission = false;

                if (UserBillableLaborModels.Count == 0)
                {
                    return;
                }

                foreach (var model in this.LaborModelsSnapshot())
                {
                    // Rows already holding the same duration are skipped, so unchanged rows don't
                    // record a change.
                    if (model is null || model.Duration == duration)
                    {
                        continue;
                    }

                    // A first-callback row with a null or zero duration still receives the
                    // activity duration.
                    if (isFirstCallback && model.Duration > TimeSpan.Zero)
                    {
                        continue;
                    }

                    model.Duration = duration;
                }
            })
            .DisposeWith(Disposables);

        // Hooks each added row and, on removal, disposes that row's subscriptions and detaches its
        // refresh handler so removed rows no longer trigger redraws.
        UserBillableLaborModels.Connect()
            .OnItemAdded(HookUserBillableLabor)
            .OnItemRemoved(removed =>
            {
                if (removed?.Model is null) return;
                if (removed.IsHooked)
                {
                    removed.Subscriptions.Dispose();
                    removed.IsHooked = false;
                }

                removed.Model.ChangeMonitor.OnChange -= SetNeedsUiRefresh;
            })
            .Subscribe()
            .DisposeWith(Disposables);

        this.WhenAnyValue(m => m.EndDate)
            .Select(endDate => endDate?.ToString("MM/dd/yy") ?? AppResources.NotSet)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(endDateString => { EndDateString = endDateString; })
            .DisposeWith(Disposables);

        this.WhenAnyValue(m => m.EndDate)
            .Select(endDate => endDate?.ToString("hh:mm tt") ?? string.Empty)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(endDateTimeString =>
            {
                EndDateTimeString = endDateTimeString;
            })
            .DisposeWith(Disposables);

        // When billable labor becomes hidden and stays hidden for 150 ms, IsBillable is forced
        // off. A change to shown does not turn IsBillable back on here.
        this.WhenAnyValue(m => m.ShouldShowBillableLabor)
            .DistinctUntilChanged()
            // Coalesce overlapping flips to one emit.
            .Throttle(TimeSpan.FromMilliseconds(150), RxApp.MainThreadScheduler)
            .Where(shouldShow => !shouldShow)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => { IsBillable = false; })
            .DisposeWith(Disposables);

        // Derives IsBillable from the rows: true when any row is enabled. StartWith seeds the
        // current state. The Count filter ignores an empty list, so clearing all rows leaves
        // IsBillable unchanged. DistinctUntilChanged with a 150 ms throttle collapses bursts of
        // per-row toggles into one update.
        UserBillableLaborModels.Connect()
            .Transform(ubl => ubl.Model)
            .AutoRefresh(m => m.Disabled)
            .QueryWhenChanged(models =>
                new
                {
                    Count = models.Count,
                    HasEnabled = models.Any(m => m is not null && !m.Disabled)
                })
            .StartWith(new
            {
                Count = UserBillableLaborModels.Items.Count,
                HasEnabled = UserBillableLaborModels.Items.Any(ubl => ubl?.Model is { Disabled: false })
            })
            .Where(x => x.Count > 0)
            .Select(x => x.HasEnabled)
            .DistinctUntilChanged()
            // Debounce live per-row disabled toggles so bursts coalesce.
            .Throttle(TimeSpan.FromMilliseconds(150), RxApp.MainThreadScheduler)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(anyEnabled =>
            {
                IsBillable = anyEnabled;
            })
            .DisposeWith(Disposables);

        // Skip(1) ignores the value emitted on subscribe, so setup doesn't overwrite the loaded
        // per-row Disabled flags. Afterwards, toggling IsBillable enables or disables every row,
        // and enabling fills null row durations from the activity duration. The row-driven
        // pipeline above then sees a matching state, and DistinctUntilChanged stops it from
        // feeding back.
        this.WhenAnyValue(m => m.IsBillable)
            .Skip(1)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isBillable =>
            {
                foreach (var model in this.LaborModelsSnapshot())
                {
                    model.Disabled = !isBillable;
                    if (isBillable)
                    {
                        if (model.Duration is null)
                        {
                            model.Duration = Duration;
                        }
                    }
                }

                SetNeedsUiRefresh();
            })
            .DisposeWith(Disposables);

        // Any tracked change on this model triggers a redraw; the cleanup action below removes
        // this handler.
        ChangeMonitor.OnChange += SetNeedsUiRefresh;

        // Runs when Disposables is disposed. It detaches the handlers added here and in
        // HookUserBillableLabor, then resets every change monitor.
        Disposable.Create(() =>
            {
                foreach (var model in this.LaborModelsSnapshot())
                {
                    model.ChangeMonitor.OnChange -= SetNeedsUiRefresh;
                    model.ChangeMonitor.Reset();
                }

                ChangeMonitor.OnChange -= SetNeedsUiRefresh;
                ChangeMonitor.Reset();
            })
            .DisposeWith(Disposables);
    }

    /// <summary>
    /// Plain redraw, which also clears any unread pending-error flag because it passes false.
    /// </summary>
    protected void SetNeedsUiRefresh()
    {
        SetNeedsUiRefresh(false);
    }

    /// <summary>
    /// Overwrites the pending-error flag instead of OR-ing into it, then flips the toggle so bound
    /// views redraw.
    /// </summary>
    protected void SetNeedsUiRefresh(bool hasErrors)
    {
        hasNewErrors = hasErrors;
        RefreshUiToggle = !RefreshUiToggle;
    }

    /// <summary>
    /// Sets the start date and, for new activities on another day, looks up the start and end times for that day.
    /// </summary>
    public async Task SetStartDateAsync(IDataActionExecutor dataActionExecutor, IHasUserSession hasUserSession,
        DateTime? date, long? workTicketId = null, List<ActivityUpdateModel>? otherActivities = null,
        CancellationToken ct = default)
    {
        // Both dependencies are checked up front, even on paths that return early without using
        // them.
        ArgumentNullException.ThrowIfNull(dataActionExecutor);
        ArgumentNullException.ThrowIfNull(hasUserSession);

        // The server lookup runs only for a new activity moving to a different calendar day.
        // Updates, clearing the date, a missing contract, and time changes within the same day just
        // set the value and resynchronize End and Duration locally.
        if (!IsCreate || date is null || Contract is null
            || (StartDate.HasValue && date.Value.Date == StartDate.Value.Date))
        {
            SetStartDate(date);
            return;
        }

        // Asks the server, through a data context from the executor, for suggested start and end
        // times for the new day, taking the work ticket and other activities into account.
        await dataActionExecutor.Run(async (dc, ct) =>
        {
            // Contract is set here, because the check above returns early without one.
            var (startDate, endDate) = await ActivityUpdateViewModel.GetActivityStartAndEndDatesAsync(
                dc, hasUserSession, date.Value, Contract!.Id, workTicketId, otherActivities, ct);

            // New DateTimes with Second = 0.
            var normalizedStartDate = new DateTime(startDate.Year, startDate.Month, startDate.Day,
                startDate.Hour, startDate.Minute, 0);
            // Duration is set before SetStartDate so the synchronization there computes EndDate
            // from the new duration. Example: lookup returns 08:00:30 to 10:15:00, normalized to
            // 08:00 and 10:15, giving Duration 2:15 and End 10:15. With no end date, the previous
            // Duration is kept.
            if (endDate.HasValue)
            {
                var normalizedEndDate = new DateTime(endDate.Value.Year, endDate.Value.Month, endDate.Value.Day,
                    endDate.Value.Hour, endDate.Value.Minute, 0);
                Duration = normalizedEndDate.Subtract(normalizedStartDate);
            }

            SetStartDate(normalizedStartDate);
        }, ct);
    }

    /// <summary>
    /// Copies validation errors onto each labor row, using the property path prefix of that row's
    /// index in the snapshot.
    /// </summary>
    public void ProcessValidationErrors(ValidationResult result)
    {
        ArgumentNullException.ThrowIfNull(result);

        var models = this.LaborModelsSnapshot();
        for (var i = 0; i < models.Length; i++)
        {
            result.SetErrors(models[i], $"UserBillableLaborModels.Items[{i}].Model.", -1);
        }
    }

    /// <summary>
    /// Keeps Duration and moves EndDate to match, when both start and duration are set.
    /// </summary>
    public void SetStartDate(DateTime? startDate)
    {
        StartDate = startDate;
        PerformDateSynchronization(FieldChanged.StartDate);
    }

    /// <summary>
    /// The time-spent picker encodes a duration as an offset from DateTime.MinValue, the inverse of
    /// TimeSpentDateTime. Example: MinValue plus 1:30 gives a 1:30 duration, and EndDate moves
    /// accordingly.
    /// </summary>
    public void SetTimeSpentDateTime(DateTime? dateTime)
    {
        Duration = dateTime is not null ? dateTime.Value - DateTime.MinValue : null;
        PerformDateSynchronization(FieldChanged.Duration);
    }

    /// <summary>
    /// Replaces the picked end's seconds with the start's seconds, so the derived duration is in
    /// whole minutes. Example: start 09:00:20 and picked end 10:30:00 give end 10:30:20 and a
    /// duration of 1:30.
    /// </summary>
    public void SetEndDate(DateTime? endDate)
    {
        EndDate = endDate is not null
            ? endDate.Value.AddSeconds(-endDate.Value.Second).AddSeconds(StartDate?.Second ?? 0)
            : endDate;
        PerformDateSynchronization(FieldChanged.EndDate);
    }

    /// <summary>
    /// Converts Duration for the time-spent picker; null counts as zero, and both zero and negative
    /// give DateTime.MinValue.
    /// </summary>
    public DateTime TimeSpentDateTime()
    {
        var duration = Duration ?? TimeSpan.Zero;
        // DateTime.MinValue + TimeSpan.Negative throws; clamp negative durations.
        return duration < TimeSpan.Zero
            ? DateTime.MinValue
            : DateTime.MinValue.Add(duration);
    }


    /// <summary>
    /// Returns StartDate unchanged unless the activity isn't flagged as local time and its contract
    /// names a time zone that differs from the local one. Only then is StartDate converted from
    /// that zone.
    /// </summary>
    public DateTime? GetUtcStartDate()
    {
        if (StartDate is null) return null;

        // When IsActivityInLocalTimeZone is true, return StartDate as-is
        if (IsActivityInLocalTimeZone) return StartDate;

        // Without a contract calendar time zone there is nothing to convert from.
        if (string.IsNullOrWhiteSpace(Contract?.Calendar?.TimeZoneId)) return StartDate;

        TimeZoneInfo contractTimeZone;
        try
        {
            contractTimeZone = TimeZoneConverter.TZConvert.GetTimeZoneInfo(Contract.Calendar.TimeZoneId);
        }
        catch
        {
            // An unrecognized time zone id falls back to the local zone, which makes the method
            // return StartDate unchanged.
            contractTimeZone = TimeZoneInfo.Local;
        }

        // StartDate is read as a time in the contract zone and converted with that zone to local
        // time, the frame the other branches return and stored case dates are read in.
        return !contractTimeZone.Equals(TimeZoneInfo.Local)
            ? TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(StartDate.Value, DateTimeKind.Unspecified),
                contractTimeZone, TimeZoneInfo.Local)
            : StartDate;
    }

    /// <summary>
    /// Gets the time zone models for this activity's contract.
    /// </summary>
    /// <returns>A list of TimeZoneModel representing the contract's time zone options.</returns>
    public List<TimeZoneModel> GetTimeZoneModels() =>
        !IsContractTimeZoneDifferent ? [] : TimeZoneModel.GetModels(Contract);

    /// <summary>
    /// Gets the labor amount for this activity.
    /// Amount is calculated by summing all enabled billable labor lines.
    /// </summary>
    public virtual decimal GetAmount()
    {
        // Sums rate times hours over enabled rows. Example: an enabled 1.5h row at 80 plus an
        // enabled 0.5h row at 100 give 170; a disabled row adds nothing.
        var laborLines = this.LaborModelsSnapshot();
        if (laborLines is null || laborLines.Length == 0)
        {
            return 0m;
        }

        var amount = 0m;
        foreach (var laborLine in laborLines)
        {
            if (laborLine is null || laborLine.Disabled)
            {
                continue;
            }

            // A row without an hourly rate counts as rate zero and is skipped below.
            var rate = laborLine.HourlyRate?.Amount ?? 0m;
            var hours = (decimal)(laborLine.Duration ?? TimeSpan.Zero).TotalHours;
            // Rows with zero or negative hours, or zero or negative rates, add nothing, so a
            // negative duration can't reduce the total.
            if (hours <= 0m || rate <= 0m)
            {
                continue;
            }

            amount += rate * hours;
        }

        return amount;
    }

    /// <summary>
    /// Returns the id of the most relevant case for this activity.
    /// </summary>
    public async Task<long?> GetRelatedCaseIdAsync(DbContext dc, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // A service request's own id is the case id. For work tickets and tasks, the linked
        // service request's id is read from the database.
        var relatedObjectId = GetRelatedObjectId();

        // Unknown yields null; any other enum value throws.
        return RelatedObjectType switch
        {
            ActivityRelatedObjectType.ServiceRequest => relatedObjectId,
            ActivityRelatedObjectType.WorkTicket => await dc.Set<WT>()
                .Include(i => i.Sr)
                .Where(it => it.Id == relatedObjectId)
                .Select(it => it.Sr.Id)
                .FirstOrDefaultAsync(ct),
            ActivityRelatedObjectType.DeviceTask => await dc.Set<DeviceTask>()
                .Include(i => i.Sr)
                .Where(it => it.Id == relatedObjectId)
                .Select(it => it.Sr.Id)
                .FirstOrDefaultAsync(ct),
            ActivityRelatedObjectType.PmTask => await dc.Set<PMTask>()
                .Include(i => i.Sr)
                .Where(it => it.Id == relatedObjectId)
                .Select(it => it.Sr.Id)
                .FirstOrDefaultAsync(ct),
            ActivityRelatedObjectType.Unknown => null,
            _ => throw new ArgumentOutOfRangeException(nameof(RelatedObjectType))
        };
    }

    /// <summary>
    /// Null users are dropped. The observable Assignees list is sorted by full name, but labor rows
    /// follow the order given by the caller, since the unsorted array is passed on.
    /// </summary>
    public void SetAssignees(IEnumerable<User> assignees)
    {
        ArgumentNullException.ThrowIfNull(assignees);

        var assigneeArray = assignees.Where(user => user is not null).ToArray();
        assigneesSource.Set(assigneeArray.OrderBy(it => it.FullName ?? string.Empty));
        UpdateBillableLabors(assigneeArray);
    }

    public async Task SetAssigneesAndUpdateRateTermIfNeededAsync(IEnumerable<User> assignees,
        IActivityActionDataProvider activityActionDataProvider, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(assignees);
        ArgumentNullException.ThrowIfNull(activityActionDataProvider);

        SetAssignees(assignees);

        // Rate terms are copied only while billable labor is enabled.
        if (!IsBillable)
        {
            return;
        }

        await ApplySimilarRatesToNewAssigneesAsync(activityActionDataProvider, ct);
    }

    /// <summary>
    /// Reconciles labor rows with the assignee list: rows for removed users go, existing rows are
    /// kept with their edits, new users get new rows, and rows end in assignee order. An empty list
    /// removes every row.
    /// </summary>
    private void UpdateBillableLabors(User[] assignees)
    {
        if (assignees is null || assignees.Length == 0)
        {
            ClearUserBillableLabors();
            return;
        }

        var assigneeList = assignees;
        var assigneeIds = assigneeList.GetIdsSet();

        UserBillableLaborsSource.Edit(list =>
        {
            // Iterates backwards so removing an item doesn't shift indexes that are yet to be
            // visited.
            for (var i = list.Count - 1; i >= 0; i--)
            {
                if (!assigneeIds.Contains(list[i].UserId))
                {
                    list.RemoveAt(i);
                }
            }

            var userIdBillableLaborModelMap = new Dictionary<long, UserBillableLaborModel>(list.Count);
            foreach (var existingModel in list)
            {
                // TryAdd keeps the first row when two rows share a user id.
                userIdBillableLaborModelMap.TryAdd(existingModel.UserId, existingModel);
            }

            foreach (var assignee in assigneeList)
            {
                // An existing row keeps its data; only a missing category is filled from the
                // cache.
                if (userIdBillableLaborModelMap.TryGetValue(assignee.Id, out var existingModel))
                {
                    // Backfill a missing category for existing models.
                    if (existingModel?.Model is not null && existingModel.Model.Category is null)
                    {
                        var resolvedCategory = ResolveCachedCategoryForUser(assignee);
                        if (resolvedCategory is not null)
                        {
                            existingModel.Model.Category = resolvedCategory;
                        }
                    }

                    continue;
                }

                // New rows take the cached category for the user and start disabled unless the
                // activity is currently billable.
                BillableLaborModel model = new(null) { Category = ResolveCachedCategoryForUser(assignee), Disabled = !IsBillable };
                var newModel = new UserBillableLaborModel(assignee, model);
                list.Add(newModel);
                // Recording the new row makes a duplicate user later in the assignee list find it
                // and add no second row.
                userIdBillableLaborModelMap[assignee.Id] = newModel;
            }

            // The reorder step only runs when two or more rows exist and any position differs from
            // the assignee order. When it does, rows are moved into assignee order in one
            // pass.
            if (list.Count <= 1)
            {
                return;
            }

            // Compares positions over the shorter of the two lists and stops at the first
            // mismatch.
            var needsReorder = false;
            for (var i = 0; i < assigneeList.Length && i < list.Count; i++)
            {
                if (list[i].UserId != assigneeList[i].Id)
                {
                    needsReorder = true;
                    break;
                }
            }

            if (!needsReorder)
            {
                return;
            }

            // Every assignee has a row at this point, so each map lookup succeeds. Rows are moved
            // forward into place one position at a time. Example: rows B,A with assignees A,B move
            // A from index 1 to 0.
            var reordered = assigneeList.Select(u => userIdBillableLaborModelMap[u.Id]).ToArray();
            for (var i = 0; i < reordered.Length && i < list.Count; i++)
            {
                var currentIndex = list.IndexOf(reordered[i]);
                // Positions before i are already final, so a row is only ever moved from a later
                // index to an earlier one.
                if (currentIndex > i)
                {
                    list.Move(currentIndex, i);
                }
            }
        });
    }

    /// <summary>
    /// Resolves the cached labor category for a given assignee user, or null when the user carries
    /// no sync id or has no cached entry in <see cref="CachedLaborCategories"/>.
    /// </summary>
    private LaborCategory? ResolveCachedCategoryForUser(User? user)
    {
        // Users without a sync id can't be looked up, because the cache is keyed by sync id.
        if (user?.SyncId is not { } syncId)
        {
            return null;
        }

        return !CachedLaborCategories.TryGetValue(syncId, out var category) ? null : category;
    }

    public void ClearUserBillableLabors()
    {
        UserBillableLaborsSource.Clear();
    }

    /// <summary>
    /// Appends a row without checking whether the user already has one.
    /// </summary>
    public void AddUserBillableLabor(User user, BillableLaborModel model)
    {
        UserBillableLaborsSource.Add(new UserBillableLaborModel(user, model));
    }

    /// <summary>
    /// Rebuilds <see cref="CachedLaborCategories"/> from the labor categories last used per
    /// user id, matched by name against the contract's labor categories.
    /// </summary>
    public async Task UpdateCachedUserLaborCategoryMapAsync(IHasUserSession hasUserSession,
        IActivityActionDataProvider activityActionDataProvider, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(hasUserSession);
        ArgumentNullException.ThrowIfNull(activityActionDataProvider);

        // If nothing was cached, or the contract has no categories, the existing map is left as it
        // is rather than cleared.
        var cachedLaborCategories = hasUserSession.GetLastUsedLaborCategoryPerUser();
        if (cachedLaborCategories.Count == 0)
        {
            return;
        }

        var contractLaborCategories = await activityActionDataProvider.GetLaborCategoriesAsync(this, ct);
        if (contractLaborCategories is null || contractLaborCategories.Count == 0)
        {
            return;
        }

        // Names match by exact, case-sensitive comparison; for duplicate names, the first category
        // wins.
        var contractLaborCategoryByName = new Dictionary<string, LaborCategory>(StringComparer.Ordinal);
        foreach (var contractLaborCategory in contractLaborCategories)
        {
            if (contractLaborCategory?.Name is not null)
            {
                contractLaborCategoryByName.TryAdd(contractLaborCategory.Name, contractLaborCategory);
            }
        }

        var resolvedCategoryByUserId = new Dictionary<long, LaborCategory>();
        foreach (var (userId, categoryName) in cachedLaborCategories)
        {
            if (string.IsNullOrWhiteSpace(categoryName))
            {
                continue;
            }

            if (contractLaborCategoryByName.TryGetValue(categoryName, out var matchingCategory))
            {
                resolvedCategoryByUserId[userId] = matchingCategory;
            }
        }

        // Replaces the map wholesale, so users whose last-used category name no longer matches a
        // contract category drop out.
        CachedLaborCategories = resolvedCategoryByUserId;
    }

    /// <summary>
    /// Clears every field error on this model and on each labor row.
    /// </summary>
    public void ResetErrors()
    {
        ContractError = null;
        CategoryError = null;
        StartDateError = null;
        DurationError = null;
        EndDateError = null;
        MileageError = null;
        AssigneesError = null;
        ActivityOverlapError = null;
        DescriptionError = null;

        foreach (var item in this.LaborModelsSnapshot())
        {
            item.ResetErrors();
        }
    }

    public void Sanitize()
    {
        SafeHtmlPropertyProcessor.Instance.Process(this);
    }

    /// <summary>
    /// Fills an empty or whitespace description from the entity update description; a non-blank
    /// description is kept.
    /// </summary>
    public void SetDescriptionIfNeeded()
    {
        if (string.IsNullOrWhiteSpace(Description))
        {
            Description = EntityUpdateDescription;
        }
    }

    /// <summary>
    /// Default of no lower bound on dates; derived models can override it.
    /// </summary>
    protected virtual DateTime? GetMinimumDate(bool inTimeZone = false) =>
        null;

    /// <summary>
    /// Checks run in order and the first match decides. Disabled labor or a contract activity
    /// always hides it, and so does an update without billable actions allowed. On update, a
    /// non-billable category still shows labor while any row is enabled. On create, a billable
    /// category on a contract that tracks labor shows it without the rate-list and object-type
    /// checks.
    /// </summary>
    protected bool CalculateShouldShowBillableLabor(Contract? contract, bool isContractActivity)
    {
        if (IsBillableLaborDisabled || isContractActivity)
        {
            return false;
        }

        if (!IsCreate && !AreBillableActionsAllowed)
        {
            return false;
        }

        if (!IsCreate && Category is not null && !Category.Billable)
        {
            var anyEnabledModel = this.LaborModelsSnapshot().Any(it => it is not null && !it.Disabled);
            if (anyEnabledModel)
            {
                return true;
            }
        }

        if (IsCreate && Category is null)
        {
            return false;
        }

        if (IsCreate && Category?.Billable == true && contract is { TrackBillableLabor: true })
        {
            return true;
        }

        if (IsCreate && Category?.Billable == false)
        {
            return false;
        }

        // Contract-level off-switch.
        if (contract?.TrackBillableLabor != true)
        {
            // Reached only when the earlier checks didn't decide; a contract that doesn't track
            // billable labor hides it.
            return false;
        }

        // A contract with an empty labor rate list can't price new lines.
        if (contract.ContractServiceTerms?.LaborRates?.Any() == false)
        {
            // An explicitly empty labor rate list hides labor; a missing service-terms or rate
            // list doesn't.
            return false;
        }

        // Only service requests and work tickets allow billing; see
        // GetRelatedObjectTypeAllowsBilling.
        if (!GetRelatedObjectTypeAllowsBilling(RelatedObjectType))
        {
            return false;
        }

        return Category is { Billable: true };
    }

    /// <summary>
    /// Precedence is task, then work ticket, then service request; a PM task is told apart from a
    /// device task by its runtime type.
    /// </summary>
    protected static ActivityRelatedObjectType GetRelatedObjectType(Activity activity)
    {
        if (activity.Task is not null)
        {
            return activity.Task is PMTask
                ? ActivityRelatedObjectType.PmTask
                : ActivityRelatedObjectType.DeviceTask;
        }

        if (activity.Wt is not null)
        {
            return ActivityRelatedObjectType.WorkTicket;
        }

        return activity.Sr is not null
            ? ActivityRelatedObjectType.ServiceRequest
            : ActivityRelatedObjectType.Unknown;
    }

    /// <summary>
    /// A start or duration change moves EndDate; an end change recomputes Duration. The field that
    /// was edited is never rewritten.
    /// </summary>
    protected void PerformDateSynchronization(FieldChanged fieldChanged)
    {
        switch (fieldChanged)
        {
            case FieldChanged.StartDate:
                if (StartDate is not null && Duration is not null)
                {
                    EndDate = StartDate.Value.Add(Duration.Value);
                }

                break;

            case FieldChanged.EndDate:
                // An end at or before the start leaves Duration unchanged, so Duration is never
                // set to zero or negative from here.
                if (StartDate is not null && EndDate is not null && EndDate.Value > StartDate.Value)
                {
                    // Rebuilding from whole components drops sub-second ticks, so the difference
                    // is in whole seconds.
                    var start = new DateTime(StartDate.Value.Year, StartDate.Value.Month,
                        StartDate.Value.Day, StartDate.Value.Hour, StartDate.Value.Minute, StartDate.Value.Second);
                    var end = new DateTime(EndDate.Value.Year, EndDate.Value.Month, EndDate.Value.Day,
                        EndDate.Value.Hour, EndDate.Value.Minute, EndDate.Value.Second);
                    var duration = end - start;
                    Duration = duration;
                }

                break;

            case FieldChanged.Duration:
                if (StartDate is not null && Duration is not null)
                {
                    EndDate = StartDate.Value.Add(Duration.Value);
                }

                break;

            default:
                throw new ArgumentOutOfRangeException(nameof(fieldChanged), fieldChanged, null);
        }
    }

    private static bool GetRelatedObjectTypeAllowsBilling(ActivityRelatedObjectType relatedObjectType)
    {
        return relatedObjectType switch
        {
            ActivityRelatedObjectType.ServiceRequest => true,
            ActivityRelatedObjectType.WorkTicket => true,
            _ => false
        };
    }

    /// <summary>
    /// Missing or unrecognized time zone ids count as not different, so no time zone choice is
    /// offered.
    /// </summary>
    private bool CalculateContractTimeZoneDifferent()
    {
        var timeZoneId = Contract?.Calendar?.TimeZoneId;
        if (string.IsNullOrWhiteSpace(timeZoneId))
        {
            return false;
        }

        try
        {
            var timeZone = TimeZoneConverter.TZConvert.GetTimeZoneInfo(timeZoneId);
            return !timeZone.Equals(TimeZoneInfo.Local);
        }
        catch
        {
            return false;
        }
    }

    private void HookUserBillableLabor(UserBillableLaborModel ubl)
    {
        // IsHooked stops a row re-added or seen twice from getting duplicate subscriptions.
        if (ubl?.Model is null) return;

        if (ubl.IsHooked) return;

        var model = ubl.Model;

        model.StartChangeMonitoring();
        // Removing before adding keeps a single copy of the handler on the row's change monitor.
        model.ChangeMonitor.OnChange -= SetNeedsUiRefresh;
        model.ChangeMonitor.OnChange += SetNeedsUiRefresh;

        // On a billable activity, a newly hooked row with no duration takes the activity duration.
        if (IsBillable)
        {
            if (model.Duration is null && Duration is not null)
            {
                model.Duration = Duration;
            }
        }

        // A redraw requested by the row also redraws this model.
        model.WhenAnyValue(x => x.RefreshUiToggle)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                SetNeedsUiRefresh();
            })
            .DisposeWith(ubl.Subscriptions);

        // Disposing the row's subscriptions on removal also detaches the change handler.
        Disposable.Create(() => { model.ChangeMonitor.OnChange -= SetNeedsUiRefresh; })
            .DisposeWith(ubl.Subscriptions);

        ubl.IsHooked = true;
    }

    /// <summary>
    /// Gives assignees without a rate the rate term of an assignee that already has one.
    /// </summary>
    private async Task ApplySimilarRatesToNewAssigneesAsync(IActivityActionDataProvider activityActionDataProvider,
        CancellationToken ct)
    {
        // Needs at least two rows, one of which supplies the rate term to copy.
        var laborModels = UserBillableLaborModels.Snapshot();
        if (laborModels.Count <= 1)
        {
            return;
        }

        var existingAssigneeWithRate =
            laborModels.FirstOrDefault(userBillableLabor => userBillableLabor.Model?.Rate is not null);
        if (existingAssigneeWithRate?.Model?.Rate is not { } rateTerm)
        {
            return;
        }

        // Only rows with a category and no rate are candidates, since matching needs the category
        // id.
        var assigneesWithoutRate = laborModels
            .Where(userBillableLabor => userBillableLabor?.Model is not null
                                        && userBillableLabor.Model.Category is not null
                                        && userBillableLabor.Model.Rate is null)
            .ToArray();
        if (assigneesWithoutRate.Length == 0)
        {
            return;
        }

        var laborRates = await activityActionDataProvider.GetLaborRatesAsync(this, ct);
        if (laborRates is null || laborRates.Count == 0)
        {
            return;
        }

        foreach (var userBillableLaborModel in assigneesWithoutRate)
        {
            // A rate matches when it is the default or belongs to the row's category, and it has
            // the same rate term.
            var matchingRate = laborRates.FirstOrDefault(it =>
                (it.IsDefault || it.LaborCategory.Id == userBillableLaborModel.Model!.Category!.Id)
                && it.RateTerm == rateTerm);
            if (matchingRate is null)
            {
                // If any row has no matching rate, ApplyRateTermToAll is called with a null term
                // and the method returns without processing the remaining rows.
                this.ApplyRateTermToAll(null, laborRates);
                return;
            }

            userBillableLaborModel.Model!.UpdateRateTermFrom(matchingRate);
        }
    }
}
