using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Disposables;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Models.Extensions;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using ReactiveUI;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Screen-level coordinator whose fields, filled once by SetParameter, steer NavigateAsync and are
/// later rewritten by the creation pickers (related object, billable flag, contract-activity flag)
/// before the form model is built.
/// </summary>
public sealed class ActivityUpdateViewModel : BaseDataActionViewModel<ActivityUpdateViewModel.Parameter>,
    IViewModelMarkInitialization
{
    private readonly IHasUserSession hasUserSession;
    private readonly IActivityActionDataProvider activityActionDataProvider;
    /// <summary>
    /// Completed when the form has been shown, or canceled from Dispose if that never happened;
    /// asynchronous continuations keep awaiting code from running inline inside the TrySetResult
    /// call.
    /// </summary>
    private readonly TaskCompletionSource init = new(TaskCreationOptions.RunContinuationsAsynchronously);
    /// <summary>
    /// Completed with the model on save; Dispose completes it with null when nothing was saved,
    /// which callers read as a cancel.
    /// </summary>
    private readonly TaskCompletionSource<ActivityUpdateModel> result =
        new(TaskCreationOptions.RunContinuationsAsynchronously);
    /// <summary>
    /// Guards OnViewCreated so a view that is created again does not restart the whole navigation
    /// flow.
    /// </summary>
    private bool initialized;
    private long? activityId;
    private long? contractId;
    private string? entityUpdateDescription;
    private ActivityUpdateModel? model;
    private bool isBillableList;
    private bool canCreateBillableLabor;
    private bool isContractActivity;
    private bool skipDataCreation;
    /// <summary>
    /// Case or work ticket the new activity belongs to; supplied by the caller or replaced by
    /// SetRelativeObject after an entity is picked.
    /// </summary>
    private ActivityRelatedObjectModel? relatedObjectModel;
    /// <summary>
    /// Activities tracked locally but not yet in the database; they take part in start-date and
    /// daily-time calculations alongside stored activities.
    /// </summary>
    private List<ActivityUpdateModel>? otherActivities;
    /// <summary>
    /// Cached picker data (contracts, cases, work tickets, user); fetched in CreateActivityAsync
    /// only when the caller passed none.
    /// </summary>
    private ActivityCreateOptions? createOptions;

    public Task Initialized => init.Task;

    /// <summary>
    ///     Task with ActivityUpdateModel result.
    ///     If <see langword="null"/>, create or update activity was canceled.
    /// </summary>
    public Task<ActivityUpdateModel?> Result => result.Task;

    public ActivityUpdateFormViewModel? ActivityUpdateFormViewModel { get; set; }

    public ActivityUpdateViewModel(
            IDataActionExecutor dataActionExecutor,
            IViewModelNavigator navigator,
            IHasUserSession hasUserSession,
            IActivityActionDataProvider activityActionDataProvider,
            IAnalyticsManager analyticsManager,
            IMessagePresenter messagePresenter,
            IEventBus eventBus) :
        base(dataActionExecutor, navigator, analyticsManager, messagePresenter)
    {
        this.hasUserSession = hasUserSession
            ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.activityActionDataProvider = activityActionDataProvider
            ?? throw new ArgumentNullException(nameof(activityActionDataProvider));

        // Fire-and-forget: the constructor neither waits for the event nor observes its failure.
        eventBus.Post(new LogMemoryEvent())
            .RunAndForget();
    }

    /// <summary>
    /// NavigateAsync reads the fields copied by SetParameter, so parameters have to be set before
    /// the view is created. The flow runs fire-and-forget on the dispose token so closing the
    /// screen cancels it.
    /// </summary>
    protected override void OnViewCreated(ViewStateFlags flags)
    {
        base.OnViewCreated(flags);
        if (initialized) return;
        NavigateAsync(DisposeToken).RunAndForget();
        initialized = true;
    }

    /// <summary>
    /// The edit path wins whenever an id or a ready model was supplied; only with neither does the
    /// creation picker chain run. Initialized completes after either path returns, including the
    /// early return when loading fails; an exception skips it and leaves Dispose to cancel the
    /// task.
    /// </summary>
    private async Task NavigateAsync(CancellationToken ct)
    {
        if (activityId.HasValue || model is not null)
        {
            await UpdateActivityAsync(ct);
        }
        else
        {
            await CreateActivityAsync(ct);
        }

        init.TrySetResult();
    }

    /// <summary>
    /// With no model yet, nothing can be unsaved, so the form counts as clean.
    /// </summary>
    protected override bool IsFormDirty() => model?.IsModified ?? false;

    /// <summary>
    /// Copies every parameter into a field; nothing is validated here, and the edit-or-create
    /// choice is made later in NavigateAsync.
    /// </summary>
    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);
        activityId = parameter.ActivityId;
        contractId = parameter.ContractId;
        entityUpdateDescription = parameter.EntityUpdateDescription;
        model = parameter.Model;
        isBillableList = parameter.IsBillableList;
        canCreateBillableLabor = parameter.CanCreateBillableLabor;
        skipDataCreation = parameter.SkipDataCreation;
        relatedObjectModel = parameter.RelatedObjectModel;
        otherActivities = parameter.OtherActivities;
        createOptions = parameter.CreateOptions;
    }

    public override void Dispose()
    {
        // The model is disposed even if it was just handed out through Result, so consumers have
        // to finish with it before this view model goes away.
        model?.Dispose();

        // Turn pending task into canceled
        if (!init.Task.IsCompleted) init.TrySetCanceled();

        // Emit a null value to inform model is closed.
        if (!result.Task.IsCompleted) result.SetResult(null!);

        base.Dispose();
    }

    /// <summary>
    /// Where a back stack exists (except on Android phones) going back unwinds this screen through
    /// the normal back navigation instead of closing the window directly.
    /// </summary>
    protected override Task DoCloseWindow(CancellationToken ct = default)
    {
        // Close ViewModel to perform any cleanup routine
        if (CanGoBack && !AppDeviceIdiom.IsAndroidPhone)
        {
            GoBackCommand.InvokeCommand();
            return Task.CompletedTask;
        }

        return base.DoCloseWindow(ct);
    }

    /// <summary>
    /// Lets the user pick one activity category. The category list depends on whether the activity
    /// is attached to a contract or to a case, work ticket or task, and on the billable-list mode.
    /// A dismissed picker, an empty choice or re-picking the current category leaves the model
    /// untouched; a real change also updates every labor's billable state.
    /// </summary>
    public async Task ShowActivityCategoryListAsync(CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        // True for any related object type outside the four listed, including contract-level
        // activities.
        bool contractActivity = model.RelatedObjectType is not (
            ActivityRelatedObjectType.ServiceRequest or
            ActivityRelatedObjectType.WorkTicket or
            ActivityRelatedObjectType.DeviceTask or
            ActivityRelatedObjectType.PmTask);
        var data = await activityActionDataProvider
            .GetActivityCategoriesAsync(contractActivity, isBillableList, ct);

        // With no categories there is nothing to pick, so a message is shown instead of an empty
        // picker.
        if (data.Count == 0)
        {
            await Navigator.NavigateMessage(
                AppResources.NoActivityCategoriesFound,
                ct: ct);
            return;
        }

        var items = data
            .Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.DisplayName()))
            .ToList();

        var parameter = new ItemPickerListViewModel.Parameter
        {
            Title = AppResources.Categories,
            SelectedIds = model.Category is null ? [] : [model.Category.Id],
            Items = items,
            IsSingleValue = true
        };

        // A null view model means the picker could not be opened; nothing is changed.
        if (await Navigator.Navigate<ItemPickerViewModel, ItemPickerListViewModel.Parameter>(
                parameter, GetViewPresenterOptions(), ct) is not { } viewModel)
        {
            return;
        }

        ISet<long>? selectedIds = null;

        // Dismissing the picker may cancel its result task; that is treated the same as choosing
        // nothing.
        try
        {
            selectedIds = await viewModel.Result;
        }
        catch (OperationCanceledException)
        {
        }

        if (selectedIds is null || !selectedIds.Any())
        {
            return;
        }

        // Single-value picker, so only the first selected id matters; an id no longer in the
        // fetched list is ignored.
        var activityCategory = data.FirstOrDefault(it => it.Id == selectedIds.First());
        if (activityCategory is null || activityCategory.Id == model.Category?.Id)
        {
            return;
        }

        model.Category = activityCategory;
        HandleBillableCategoryChange(activityCategory);
    }

    /// <summary>
    /// Keeps labor entries in step with the category's billable flag, but only in billable-list
    /// mode; with no form view model, or outside that mode, labors are left as they are. A billable
    /// category re-enables every labor and marks the activity billable. Any other category,
    /// including null, clears each labor's rate term and category and disables it, so stale billing
    /// data is not saved.
    /// </summary>
    private void HandleBillableCategoryChange(ActivityCategory newCategory)
    {
        if (ActivityUpdateFormViewModel?.IsBillableList != true)
        {
            return;
        }

        // Iterates a snapshot so the loops below only change each labor's properties and never
        // touch the model's collection.
        var userLabors = model.LaborModelsSnapshot();

        if (newCategory?.Billable == true)
        {
            foreach (var labor in userLabors)
            {
                labor.Disabled = false;
            }
            model.IsBillable = true;
        }
        else
        {
            foreach (var labor in userLabors)
            {
                labor.UpdateRateTermFrom(null);
                labor.Category = null;
                labor.Disabled = true;
            }
            model.IsBillable = false;
        }
    }

    /// <summary>
    /// Picks a labor category for one assignee's labor entry and then works out that labor's rate
    /// term. If another labor already carries a rate, the target gets the rate term with the same
    /// rate that is either a default or belongs to the new category (possibly none). Otherwise,
    /// when the new category has exactly one rate term, it is applied to all labors; with zero or
    /// several, rates stay unset for the user to choose.
    /// </summary>
    public async Task ShowLaborCategoryListAsync(User assignee, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        var targetLabor = model.GetLaborForUser(assignee);
        // An assignee without a labor entry cannot get a category; this is logged and skipped
        // rather than thrown.
        if (targetLabor is null)
        {
            Logger.LogWarning("Skipping labor category picker because no labor model exists for assignee {AssigneeId}",
                assignee?.Id);
            return;
        }

        var data = await activityActionDataProvider
            .GetLaborCategoriesAsync(model, ct);

        if (data.Count == 0)
        {
            await Navigator.NavigateMessage(
                AppResources.NoLaborCategoriesFound,
                ct: ct);
            return;
        }

        var items = data
            .Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name))
            .ToList();

        var parameter = new ItemPickerListViewModel.Parameter
        {
            Title = AppResources.LaborCategories,
            SelectedIds = targetLabor.Category is null ? [] : [targetLabor.Category.Id],
            Items = items,
            IsSingleValue = true
        };

        if (await Navigator.Navigate<ItemPickerViewModel, ItemPickerListViewModel.Parameter>(
                parameter, GetViewPresenterOptions(), ct) is not { } viewModel)
        {
            return;
        }

        ISet<long>? selectedIds = null;

        try
        {
            selectedIds = await viewModel.Result;
        }
        catch (OperationCanceledException)
        {
        }

        if (selectedIds is null || !selectedIds.Any())
        {
            return;
        }

        var laborCategory = data.FirstOrDefault(it => it.Id == selectedIds.First());
        if (laborCategory is null || laborCategory.Id == targetLabor.Category?.Id)
        {
            return;
        }

        // Set before rate terms are loaded, because the rate lookup below compares against
        // targetLabor.Category.
        targetLabor.Category = laborCategory;

        // Rate terms are fetched only after the category changed, since they depend on the model
        // as it now stands.
        var rateTerms = (await activityActionDataProvider
            .GetLaborRatesAsync(model, ct)).ToArray();

        var userLaborWithRate = model.GetUserLaborModelWithRate();

        if (userLaborWithRate is not null && userLaborWithRate.Rate is not null)
        {
            // Example: an existing labor at an hourly rate and a target in category 5 match the
            // first term that is a default or in category 5 and whose rate is hourly; with no
            // match the target's rate term is cleared.
            var rateTerm = rateTerms.FirstOrDefault(
                it => (it.IsDefault || it.LaborCategory.Id == targetLabor.Category.Id) &&
                    it.RateTerm == userLaborWithRate.Rate.Value);

            targetLabor.UpdateRateTermFrom(rateTerm);
        }
        else
        {
            var applicableRateTerms = rateTerms
            .Where(it => it.LaborCategory.Id == laborCategory.Id).ToArray();

            if (applicableRateTerms.Length == 1)
            {
                var selectedRateTerm = applicableRateTerms[0];
                model.ApplyRateTermToAll(selectedRateTerm, rateTerms);
            }
        }
    }

    /// <summary>
    /// Picks the rate term shared by all labors, keyed off the primary labor's category. Without a
    /// primary labor or its category there is nothing to filter by, so the no-rate-terms message is
    /// shown. Picking the term already in use does nothing; otherwise it is applied to every labor
    /// using the full unfiltered list.
    /// </summary>
    public async Task ShowRateTermListAsync(CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        var primaryLabor = model.GetPrimaryLabor();
        if (primaryLabor?.Category is null)
        {
            await Navigator.NavigateMessage(AppResources.NoRateTermsFound, ct: ct);
            return;
        }

        var allLaborRates = await activityActionDataProvider.GetLaborRatesAsync(model, ct);

        // When every rate is a default rate the category filter is skipped, because no rate would
        // match a specific category.
        var laborRates = allLaborRates.AreAllDefaultLaborRates()
            ? allLaborRates
            : allLaborRates
            .Where(it => it.LaborCategory.Id == primaryLabor.Category.Id)
            .ToList();

        if (laborRates.Count == 0)
        {
            await Navigator.NavigateMessage(AppResources.NoRateTermsFound, ct: ct);
            return;
        }

        var items = laborRates.Select(it =>
            new ItemPickerListViewModel.PickerItem(it.Id, it.RateTerm.GetEnumMemberAttributeValue())).ToList();
        var selectedIds = new HashSet<long>();

        // Pre-selects the row whose rate matches the primary labor's current rate, if that rate is
        // among the listed terms.
        if (primaryLabor.Rate is { } currentRate)
        {
            var currentRateEntity = laborRates.FirstOrDefault(it => it.RateTerm == currentRate);
            if (currentRateEntity is not null)
            {
                selectedIds = [currentRateEntity.Id];
            }
        }

        var parameter = new ItemPickerListViewModel.Parameter
        {
            Title = AppResources.RateTerms,
            SelectedIds = selectedIds,
            Items = items,
            IsSingleValue = true
        };

        if (await Navigator.Navigate<ItemPickerViewModel, ItemPickerListViewModel.Parameter>(
                parameter, GetViewPresenterOptions(), ct) is not { } viewModel)
        {
            return;
        }

        ISet<long>? selectedIdsResult = null;

        try
        {
            selectedIdsResult = await viewModel.Result;
        }
        catch (OperationCanceledException)
        {
        }

        if (selectedIdsResult is null || !selectedIdsResult.Any())
        {
            return;
        }

        var selectedRateTerm = laborRates.FirstOrDefault(it => it.Id == selectedIdsResult.First());
        if (selectedRateTerm is null)
        {
            return;
        }

        // The current rate is mapped back to a list id so re-selecting it counts as no change.
        var currentRateTermId = laborRates.FirstOrDefault(it => it.RateTerm == primaryLabor.Rate)?.Id;
        if (selectedRateTerm.Id == currentRateTermId)
        {
            return;
        }

        model.ApplyRateTermToAll(selectedRateTerm, allLaborRates);
    }

    /// <summary>
    /// Lets the user choose assignees from the users assignable on the model's contract; a contract
    /// is required and its absence throws before any data is read. Multiple assignees are allowed
    /// only while creating; editing restricts the picker to one. A dismissed picker changes
    /// nothing, while an empty set is passed on as an empty user list, and the rate-term update
    /// happens in the model.
    /// </summary>
    public async Task ShowAssigneeSelectionAsync(
        CancellationToken ct = default)
    {
        if (model.Contract is null)
        {
            throw new InvalidOperationException(nameof(model.Contract));
        }

        ct.ThrowIfCancellationRequested();

        var users = await DataActionExecutor
            .Run((dc, ct) => dc.GetActivityAssignableUsersForContractIdListAsync(
                hasUserSession, model.Contract.Id, ct), ct);

        var items = users
            .Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.FullName))
            .ToList();

        var parameter = new ItemPickerListViewModel.Parameter
        {
            Title = AppResources.Users,
            SelectedIds = model.Assignees.Items.GetIds().ToHashSet(),
            Items = items,
            IsSingleValue = !model.IsCreate
        };

        if (await Navigator.Navigate<RecentActivityUserPickerViewModel, ItemPickerListViewModel.Parameter>(
                parameter, GetViewPresenterOptions(), ct) is not { } viewModel)
        {
            return;
        }

        ISet<long>? selectedIds = null;

        try
        {
            selectedIds = await viewModel.Result;
        }
        catch (OperationCanceledException)
        {
        }

        // Unlike the category pickers, an empty selection is not filtered out here; only a missing
        // result is.
        if (selectedIds is null)
        {
            return;
        }

        // Only users from the fetched assignable list can be assigned; selected ids not in it are
        // dropped by this filter.
        await model.SetAssigneesAndUpdateRateTermIfNeededAsync(
            users.Where(it => selectedIds.Contains(it.Id)),
                activityActionDataProvider, ct);
    }

    /// <summary>
    /// Passes the work ticket id and locally tracked activities so the model can compute times
    /// around them.
    /// </summary>
    public Task SetStartDateAsync(DateTime? date, CancellationToken ct = default) =>
        model.SetStartDateAsync(DataActionExecutor, hasUserSession, date,
            model.WorkTicketListModel?.Id, otherActivities, ct);

    /// <summary>
    /// The result is published before closing, so the null that Dispose would emit is never seen by
    /// callers once a save happened.
    /// </summary>
    public async Task SaveModelAsync(CancellationToken ct = default)
    {
        result.TrySetResult(model);

        await CloseIfNotDirty(() =>
        {
            if (AppDeviceIdiom.IsAndroidPhone)
            {
                // Android phones close this view model explicitly; other devices rely on the
                // shared close logic.
                Navigator.Close(this, ct: ct).RunAndForget();
            }
        }, ct: ct);
    }

    /// <summary>
    /// Every picker opened by this screen uses the "NavigationProxy" presenter options.
    /// </summary>
    private static IViewPresenterOptions GetViewPresenterOptions() =>
        ViewPresenterOptionsProvider.GetOptions("NavigationProxy");

    /// <summary>
    /// Applies the same time-spent date to every labor, clearing it on all of them when null.
    /// </summary>
    public void SetBillableLaborTimeSpent(DateTime? dateTime)
    {
        foreach (var labor in model.LaborModelsSnapshot())
        {
            labor.SetTimeSpentDateTime(dateTime);
        }
    }

    /// <summary>
    /// Suggests start and end times for a new activity on the given date for the current user.
    /// Start, first hit wins: latest end of a same-day stored or local activity; a work ticket
    /// scheduled earlier that day and before now; the start time of the earliest activity on the
    /// previous work day if that is before now's time of day; the contract's work-day start if
    /// already passed; otherwise now's time of day minus one hour. End comes from the ticket
    /// estimate or GetDefaultEndDate, is cut before the next activity, then capped at nine hours
    /// and the day's remaining twelve-hour budget.
    /// </summary>
    public static async Task<(DateTime StartDate, DateTime? EndDate)> GetActivityStartAndEndDatesAsync(
        DataContext dc, IHasUserSession hasUserSession, DateTime date, long contractId,
        long? workTicketId, IList<ActivityUpdateModel>? otherActivities = null, CancellationToken ct = default)
    {
        // Throws InvalidOperationException when the session user, the work ticket or the contract
        // is missing.
        var user = await dc.GetUserAsync(hasUserSession, ct)
            ?? throw new InvalidOperationException("user");
        var dateNow = DateTime.Now;
        var dayStart = date.Date;
        // The day window is [dayStart, dayEnd), midnight to midnight, used for every same-day
        // query below.
        var dayEnd = dayStart.AddDays(1);

        DateTime? startDate = null;
        DateTime? endDate = null;

        // Latest-ending stored activity of the user that ends within the day; its end becomes the
        // earliest candidate start so the new activity follows it.
        var existingActivity = await dc.Set<Activity>()
            .AsNoTracking()
            .OrderByDescending(it => it.EndDate)
            .FirstOrDefaultAsync(it => it.AssigneeId == user.Id && it.EndDate >= dayStart && it.EndDate < dayEnd, ct);

        var otherActivity = (ActivityUpdateModel?) null;
        if (otherActivities is { Count: > 0 })
        {
            otherActivity = otherActivities
                .Where(it => it.Assignees.Items.GetIds().Contains(user.Id) &&
                    it.EndDate >= dayStart && it.EndDate < dayEnd)
                .MaxBy(it => it.EndDate);
        }

        // Null only when neither a stored nor a local activity ended that day.
        startDate = GetExistingActivityEndDate(existingActivity, otherActivity);

        if (workTicketId is not null)
        {
            var workTicket = await dc.Set<WT>()
                .AsNoTracking()
                .FirstOrDefaultAsync(it => it.Id == workTicketId.Value, ct)
                ?? throw new InvalidOperationException("workTicket");

            // Use WT scheduled time to set activity start date and end date
            if (workTicket.Scheduled is not null && workTicket.Scheduled.Value.Date == dayStart &&
                workTicket.Scheduled.Value < dateNow)
            {
                // An earlier same-day activity end still takes precedence over the scheduled time.
                startDate ??= workTicket.Scheduled.Value;

                // Estimated is read as minutes; example: scheduled 09:00 with 90 gives 10:30, used
                // only if after the start and already in the past.
                if (workTicket.Estimated is > 0)
                {
                    var scheduledEndDate = workTicket.Scheduled.Value.AddMinutes(workTicket.Estimated.Value);
                    if (scheduledEndDate > startDate && scheduledEndDate < dateNow)
                    {
                        endDate = scheduledEndDate < dateNow ? scheduledEndDate : dateNow;
                    }
                }
            }
        }

        var contract = await dc.Set<Contract>()
            .AsNoTrackingWithIdentityResolution()
            .Include(it => it.Calendar)
            .FirstOrDefaultAsync(it => it.Id == contractId, ct)
            ?? throw new InvalidOperationException("contract");

        // Get start date from previous working day activity or from contact work day start.
        if (startDate is null)
        {
            // Example: weekend "6,7" and a Monday date yield the preceding Friday; the earliest
            // activity started that day supplies a time of day.
            var previousWorkDayStart = GetPreviousWorkDayStart(dayStart, date, contract.Calendar?.Weekend);
            var previousWorkDayActivity = await dc.Set<Activity>()
                .AsNoTracking()
                .OrderBy(it => it.StartDate)
                .FirstOrDefaultAsync(it => it.AssigneeId == user.Id &&
                    it.StartDate >= previousWorkDayStart && it.StartDate < previousWorkDayStart.AddDays(1), ct);

            startDate = GetPreviousWorkDayActivityStart(previousWorkDayActivity, dayStart, dateNow);
        }

        // Work-day start is counted in minutes after midnight; 0 or null means the calendar gives
        // no start.
        if (startDate is null && contract.Calendar?.WorkMinutesStart is > 0)
        {
            var workStart = dayStart.AddMinutes(contract.Calendar.WorkMinutesStart);
            if (workStart < dateNow) startDate = workStart;
        }

        // Last resort, one hour before now's time of day on the date; shortly after midnight this
        // lands on the previous calendar day.
        startDate ??= dayStart.Add(dateNow.TimeOfDay).AddHours(-1);

        // Get default end date using activity start date or from contact work day end.
        endDate = GetDefaultEndDate(startDate.Value, endDate, dayStart, dateNow,
            contract.Calendar?.WorkMinutesEnd);

        // Only an end date can be shortened by a following activity; with no end there is nothing
        // to overlap.
        if (endDate is not null)
        {
            // Get ensure activity duration won't overlap with following activity start.
            var followingActivity = await dc.Set<Activity>()
                .AsNoTracking()
                .OrderBy(it => it.StartDate)
                .FirstOrDefaultAsync(it => it.AssigneeId == user.Id &&
                    it.StartDate >= startDate.Value && it.StartDate < endDate, ct);

            endDate = GetEndDateBeforeFollowingActivity(startDate.Value, endDate.Value, followingActivity);
        }

        // startDate always has a value after the fallback above, so this returns early only when
        // no end date was found, skipping the daily-hours cap.
        if (startDate is null || endDate is null)
        {
            return (startDate!.Value, endDate);
        }

        // Get time spent in work day
        var timeSpent = TimeSpan.Zero;

        // Every stored activity overlapping the day counts, even ones that started the day before
        // or end after it.
        var existingActivities = await dc.Set<Activity>()
            .AsNoTracking()
            .Where(it => it.AssigneeId == user.Id && it.StartDate < dayEnd && it.EndDate > dayStart)
            .ToListAsync(ct);

        foreach (var activity in existingActivities)
        {
            if (activity.StartDate is null || activity.EndDate is null)
            {
                continue;
            }

            // Each duration is clipped to the day; example: 22:00 yesterday to 02:00 today adds
            // two hours.
            timeSpent += (activity.EndDate > dayEnd ? dayEnd : activity.EndDate.Value) -
                (activity.StartDate < dayStart ? dayStart : activity.StartDate.Value);
        }

        // Local activities are summed in addition to stored ones, using the same overlap test and
        // clipping.
        var locallyTrackedActivities = otherActivities is not null
            ? otherActivities.Where(it => it.Assignees.Items.GetIds().Contains(user.Id) &&
                    it.StartDate < dayEnd && it.EndDate > dayStart).ToArray()
            : [];

        foreach (var activity in locallyTrackedActivities)
        {
            if (activity.StartDate is null || activity.EndDate is null)
            {
                continue;
            }

            timeSpent += (activity.EndDate > dayEnd ? dayEnd : activity.EndDate.Value) -
                (activity.StartDate < dayStart ? dayStart : activity.StartDate.Value);
        }

        // Caps the suggested span by MaxActivityDuration and by what is left of MaxWorkDayDuration
        // after the summed time.
        return (startDate.Value, GetClampedEndDate(startDate.Value, endDate.Value, timeSpent));
    }

    /// <summary>
    /// Builds the edit model for a stored activity within one data-context run. A missing activity
    /// or user throws InvalidOperationException, which UpdateActivityAsync turns into a message. A
    /// related case or work ticket, when still present, is attached as a list model and decides
    /// whether billable actions are allowed; with both, the work ticket's state applies because it
    /// is set last. Tasks are loaded only when the activity has full task data and are limited to
    /// PM and device tasks.
    /// </summary>
    private Task<ActivityUpdateModel> GetActivityUpdateModelAsync(long id, CancellationToken ct) =>
        DataActionExecutor.Run(async (dc, ct) =>
        {
            var activity = await GetActivityAsync(dc, id, ct)
                ?? throw new InvalidOperationException("activity");

            var user = await GetCurrentUserAsync(dc, ct)
                ?? throw new InvalidOperationException("user");

            var activityUpdateModel = new ActivityUpdateModel(activity, user);

            if (activity.SrId is { } srId)
            {
                var sr = await dc.GetCaseAsync(srId, ct);
                if (sr is not null)
                {
                    var instanceSetting = await dc.GetInstanceSettingAsync(ct);
                    activityUpdateModel.CaseListModel = new CaseListModel(sr, sr.State?.IsOpen ?? false,
                        null, instanceSetting)
                    {
                        FieldBehaviorModel = new SRFieldBehaviorListModel(sr.Category,
                            dc.GetSRCategoryStateFieldBehaviors(sr), false),
                    };
                    // A case with no state counts as not allowing billable actions.
                    activityUpdateModel.AreBillableActionsAllowed = sr!.State?.AllowsBillableLaborActions ?? false;
                }
            }

            if (activity.WtId is { } wtId)
            {
                var wt = await dc.Set<WT>().GetWorkTicketList()
                    .FirstOrDefaultAsync(it => it.Id == activity.WtId.Value, ct);
                if (wt is not null)
                {
                    activityUpdateModel.WorkTicketListModel = new WorkTicketListModel(wt, null);
                    activityUpdateModel.AreBillableActionsAllowed = wt.State?.AllowsBillableLaborActions ?? false;
                }
            }

            if (activity.Task is not null && activity.Task.HasFullRecordData())
            {
                var taskEntity = await GetTaskEntityAsync<ImmsTask>(
                    dc, activity.Task.Id, ct);
                var device = await taskEntity.GetDeviceAsync(dc, ct);
                // Any other task type throws here; it is not an InvalidOperationException, so
                // UpdateActivityAsync lets it propagate.
                activityUpdateModel.TaskModel = activity.Task switch
                {
                    PMTask => new EntityTaskListModel.Model(taskEntity, device, true),
                    DeviceTask => new EntityTaskListModel.Model(taskEntity, device, true),
                    _ => throw new ArgumentOutOfRangeException(nameof(activity.Task))
                };
            }

            // The per-user labor category map is filled before the model is returned, so the form
            // has it when it opens.
            await activityUpdateModel.UpdateCachedUserLaborCategoryMapAsync(hasUserSession,
                activityActionDataProvider, ct);

            return activityUpdateModel;
        }, ct);

    private static Task<Activity?> GetActivityAsync(DataContext dc, long id, CancellationToken ct) =>
        dc.Set<Activity>()
            .GetActivityDetails()
            .AsNoTrackingWithIdentityResolution()
            .FirstOrDefaultAsync(it => it.Id == id, ct);

    private Task<User?> GetCurrentUserAsync(DataContext dc, CancellationToken ct) =>
        dc.GetUserAsync(hasUserSession, ct);

    /// <summary>
    /// Returns the later of the two end dates, or whichever one exists, or null with neither.
    /// </summary>
    private static DateTime? GetExistingActivityEndDate(Activity? existingActivity, ActivityUpdateModel? otherActivity)
    {
        if (existingActivity?.EndDate is not null && otherActivity?.EndDate is not null)
        {
            return existingActivity.EndDate > otherActivity.EndDate ?
                existingActivity.EndDate.Value : otherActivity.EndDate.Value;
        }
        return existingActivity?.EndDate ?? otherActivity?.EndDate;
    }

    /// <summary>
    /// Finds the start of the most recent working day before the date, walking back over the
    /// contract calendar's weekend days. No weekend, nothing parsable, or every day marked as
    /// weekend falls back to the plain previous day. Day numbers run 1 for Monday to 7 for Sunday,
    /// because DayOfWeek's Sunday value 0 is moved to 7.
    /// </summary>
    private static DateTime GetPreviousWorkDayStart(DateTime dayStart, DateTime date, string? weekend)
    {
        var startOfLastDayOfWork = dayStart.AddDays(-1);

        if (string.IsNullOrEmpty(weekend))
        {
            return startOfLastDayOfWork;
        }

        var (mapKey, hasValidDays) = GetWeekendDays(weekend);

        if (!hasValidDays || mapKey == 0b1111111)
        {
            return startOfLastDayOfWork;
        }

        // Weekday is taken from date, while the returned value is counted back from dayStart;
        // callers pass the same day for both.
        var curWeekday = (int)date.DayOfWeek;
        if (curWeekday == 0)
        {
            curWeekday = 7;
        }

        // Seven steps cover a whole week, so a day outside the weekend mask is always found unless
        // the mask covers all days, which is handled above.
        for (int i = 1; i <= 7; i++)
        {
            curWeekday--;
            if (curWeekday == 0)
            {
                curWeekday = 7;
            }

            // Bit n-1 of the mask stands for day n; example: Monday, weekend "6,7": step 1 reaches
            // Sunday (bit 6 set), step 2 Saturday (bit 5 set), step 3 Friday, giving dayStart
            // minus three days.
            if ((mapKey & (1 << (curWeekday - 1))) == 0)
            {
                return dayStart.AddDays(-i);
            }
        }

        return startOfLastDayOfWork;
    }

    /// <summary>
    /// Parses a comma-separated list of day numbers into a bit mask; example: "6,7" sets bits 5 and
    /// 6, giving 96. Parts that are not positive integers are skipped; positive numbers above 7
    /// mark the input as valid but add no bit, so "8" yields mask 0, and the caller then treats
    /// only the day before as the previous work day.
    /// </summary>
    private static (int Value, bool HasValidDays) GetWeekendDays(string weekend)
    {
        var mapKey = 0;
        var hasValidDays = false;
        var span = weekend.AsSpan();

        while (true)
        {
            var index = span.IndexOf(',');
            var part = index >= 0 ? span.Slice(0, index) : span;
            if (int.TryParse(part, out var day) && day > 0)
            {
                hasValidDays = true;
                if (day <= 7)
                {
                    mapKey |= 1 << (day - 1);
                }
            }

            if (index < 0)
            {
                break;
            }

            span = span.Slice(index + 1);
        }

        return (mapKey, hasValidDays);
    }

    /// <summary>
    /// Moves the earlier activity's time of day onto the target day; example: it started at 07:45
    /// and it is now 10:00, so the result is dayStart plus 07:45. The comparison uses now's time of
    /// day whatever date is being filled.
    /// </summary>
    private static DateTime? GetPreviousWorkDayActivityStart(Activity? previousWorkDayActivity,
        DateTime dayStart, DateTime dateNow)
    {
        if (previousWorkDayActivity?.StartDate is null ||
            previousWorkDayActivity.StartDate.Value.TimeOfDay >= dateNow.TimeOfDay)
        {
            // Don't start resulting activity after current time.
            return null;
        }

        return dayStart.Add(previousWorkDayActivity.StartDate.Value.TimeOfDay);
    }

    /// <summary>
    /// Work-day end is counted in minutes after midnight and used only when later than the start;
    /// on the current day it is cut to now so the suggestion never lies in the future. Example:
    /// start 08:00 today, end minutes 1020 (17:00), now 14:00 gives 14:00. Without a usable
    /// calendar end, start plus eight hours is used once that is in the past, and today finally
    /// falls back to now; an earlier day may still end up without an end.
    /// </summary>
    private static DateTime? GetDefaultEndDate(DateTime startDate, DateTime? endDate,
        DateTime dayStart, DateTime dateNow, int? workMinutesEnd)
    {
        // Fallback order:
        // 1) end of day from contract work minutes end (clamped to now)
        // 2) fallback 8 hours later from computed activity start
        // 3) fallback current time when day = today and no other end exists
        if (endDate is null && (workMinutesEnd ?? 0) > 0)
        {
            var workEnd = dayStart.AddMinutes(workMinutesEnd!.Value);
            if (workEnd > startDate)
            {
                endDate = dayStart == dateNow.Date && workEnd > dateNow ? dateNow : workEnd;
            }
        }

        if (endDate is null)
        {
            var fallbackEndDate = startDate.AddHours(8);
            if (fallbackEndDate < dateNow)
            {
                endDate = fallbackEndDate;
            }
        }

        if (endDate is null && dayStart == dateNow.Date)
        {
            endDate = dateNow;
        }

        return endDate;
    }

    /// <summary>
    /// Ends one minute before the next activity starts; example: start 09:00, next at 11:30 gives
    /// 11:29. If the next one starts at the same minute as the start, the result is the start
    /// itself, a zero-length activity.
    /// </summary>
    private static DateTime GetEndDateBeforeFollowingActivity(
        DateTime startDate, DateTime endDate, Activity? followingActivity)
    {
        if (followingActivity?.StartDate is null)
        {
            return endDate;
        }

        var followingActivityStart = followingActivity.StartDate.Value.AddMinutes(-1);
        return followingActivityStart < startDate ? startDate : followingActivityStart;
    }

    /// <summary>
    /// Example: 08:00 to 18:00 is ten hours, cut to nine (17:00); with five hours already spent
    /// that day only seven remain, so the end becomes 15:00. With twelve or more hours spent, the
    /// end equals the start.
    /// </summary>
    private static DateTime GetClampedEndDate(DateTime startDate, DateTime endDate, TimeSpan timeSpent)
    {
        if (endDate - startDate > MaxActivityDuration)
        {
            endDate = startDate.Add(MaxActivityDuration);
        }

        var remainingDayDuration = MaxWorkDayDuration - timeSpent is var remaining && remaining > TimeSpan.Zero
            ? remaining
            : TimeSpan.Zero;

        if (endDate - startDate > remainingDayDuration)
        {
            return startDate.Add(remainingDayDuration);
        }

        return endDate;
    }

    /// <summary>
    /// Loads the task with its form, form data revision, linked work tickets, case and completer so
    /// the task list model can be built without further queries.
    /// </summary>
    private static Task<TEntity?> GetTaskEntityAsync<TEntity>(Microsoft.EntityFrameworkCore.DbContext dc,
        long taskId, CancellationToken ct) where TEntity : ImmsTask =>
        dc.Set<TEntity>()
            .Include(it => it.Form.Current)
            .Include(it => it.FormData.Revision)
            .Include(it => it.Wts).ThenInclude(it => it.Wt)
            .Include(it => it.Sr)
            .Include(it => it.CompletedBy)
            .FirstOrDefaultAsync(it => it.Id == taskId, ct);

    /// <summary>
    /// Longest span a single suggested activity may get.
    /// </summary>
    private static readonly TimeSpan MaxActivityDuration = TimeSpan.FromHours(9);
    /// <summary>
    /// Total hours per day that suggested activities may add up to, counting stored and local
    /// activities together.
    /// </summary>
    private static readonly TimeSpan MaxWorkDayDuration = TimeSpan.FromHours(12);
    private static Task<Contract?> GetContractAsync(Microsoft.EntityFrameworkCore.DbContext dc, long id, CancellationToken ct) =>
        dc.Set<Contract>()
            .AsNoTrackingWithIdentityResolution()
            .Include(it => it.Calendar)
            .FirstOrDefaultAsync(it => it.Id == id, ct);

    /// <summary>
    /// Edit path: a supplied id always reloads the model from the database, replacing any model
    /// passed in; with only a model, that model is edited as is. A failed load shows a message,
    /// closes this screen and returns without a form. The form navigation is awaited through its
    /// own initialization, so Initialized completes only once the form is ready.
    /// </summary>
    private async Task UpdateActivityAsync(CancellationToken ct = default)
    {
        if (!activityId.HasValue && model is null)
        {
            throw new InvalidOperationException(nameof(activityId));
        }

        ct.ThrowIfCancellationRequested();

        if (activityId.HasValue)
        {
            try
            {
                model = await GetActivityUpdateModelAsync(activityId.Value, ct);
            }
            catch (InvalidOperationException ex)
            {
                ExceptionHandler.OnIgnoredException(ex);
                await Navigator.NavigateMessage(
                    AppResources.UnableToUpdateActivity + "\n" + AppResources.PleaseTrySynchronizingTheApplication,
                    ct: ct);
                await Navigator.Close(this, ct: ct);
                return;
            }
        }

        // Non-null here: either it came with the parameters or the load above succeeded.
        model!.OtherActivities = otherActivities;
        model.EntityUpdateDescription = entityUpdateDescription;

        await Navigator.Navigate<ActivityUpdateFormViewModel, ActivityUpdateFormViewModel.Parameter>(
            new ActivityUpdateFormViewModel.Parameter
            {
                Model = model,
                ActivityUpdateViewModel = this,
                IsBillableList = isBillableList,
                SkipDataCreation = skipDataCreation
            }, ViewPresenterOptionsProvider.GetOptions(), ct).AwaitInitialization();
    }

    public string Title => AppResources.Activity;


    /// <summary>
    /// Create path. A known contract skips all pickers and goes straight to the form; a missing
    /// contract closes the screen with a message, while a missing user returns without feedback.
    /// Without a contract the user first chooses what the activity is for, from cached or freshly
    /// fetched options.
    /// </summary>
    private async Task CreateActivityAsync(CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        // Skip type and entity selection if contractId is provided
        if (contractId is not null)
        {
            await DataActionExecutor.Run(async (dc, ct) =>
            {
                var contract = await GetContractAsync(dc, contractId.Value, ct);
                if (contract is null)
                {
                    await Navigator.Close(this, ct: ct);
                    await MessagePresenter.Present(AppResources.NoAvailableContractsFound,
                        ct: ct);
                    return;
                }

                var user = await dc.GetUserAsync(hasUserSession, ct);
                if (user is null)
                {
                    return;
                }

                await DoShowActivityUpdateFormAsync(contract, user, ct);
            }, ct);
            return;
        }

        // Reuse cached options when provided, otherwise fetch for this context.
        if (createOptions is null)
        {
            createOptions = await DataActionExecutor.Run(
                    (dc, ct) => new GetActivityCreateOptionsAction
                    {
                        UserId = hasUserSession.UserSession.UserId
                    }.Execute(dc, ct), ct)
                .WithProgressMessage(Navigator, AppResources.LoadingActions);
        }

        if (createOptions is null)
        {
            return;
        }

        // Only Android phones carry the existing back stack into the pickers; elsewhere the picker
        // chain starts with an empty one.
        await DoShowTypeSelectionAsync(
            AppDeviceIdiom.IsAndroidPhone ? BackStack : ImmutableStack<ViewModelBackStackEntry>.Empty,
            ct);
    }

    /// <summary>
    /// Offers only the target types that have at least one option; each picker id is the
    /// ActivityCreateType value cast to long (Contract 0, Case 1, WorkTicket 2). Each step that
    /// opens another picker pushes its own request onto the back stack so going back returns to
    /// this list. An empty selection closes the flow through Close.
    /// </summary>
    private async Task DoShowTypeSelectionAsync(IImmutableStack<ViewModelBackStackEntry> backStack, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var items = new List<ItemPickerListViewModel.PickerItem>();

        if (createOptions.Contracts.Any())
        {
            items.Add(new ItemPickerListViewModel.PickerItem((long)ActivityCreateType.Contract, AppResources.Contract));
        }

        if (createOptions.Cases.Any())
        {
            items.Add(new ItemPickerListViewModel.PickerItem((long)ActivityCreateType.Case, AppResources.Case));
        }

        if (createOptions.WorkTickets.Any())
        {
            items.Add(new ItemPickerListViewModel.PickerItem((long)ActivityCreateType.WorkTicket, AppResources.WorkTicket));
        }

        var parameter = new ItemPickerListViewModel.Parameter
        {
            Title = AppResources.CreateActivityFor,
            Items = items,
            IsSingleValue = true,
            SelectedIds = [],
            BackStack = backStack
        };

        var request = new ViewModelRequest(
            typeof(ActivityUpdateItemPickerListViewModel),
            parameter,
            ViewPresenterOptionsProvider.GetOptions());

        await new BaseEntityUpdateNavigator<ActivityUpdateItemPickerListViewModel, HashSet<long>>
        {
            Request = request,
            ResultAction = async (selectedIds, activityNavigator, viewModel, ct) =>
            {
                if (selectedIds is null || !selectedIds.Any())
                {
                    await Close(viewModel, ct);
                    return;
                }

                var type = (ActivityCreateType)selectedIds.First();
                // Recorded here and copied into the new model by DoShowActivityUpdateFormAsync.
                isContractActivity = type == ActivityCreateType.Contract;

                switch (type)
                {
                    case ActivityCreateType.Contract:
                        // With a single contract the contract picker is skipped; the Contract type
                        // is offered only when at least one contract exists, so one is always
                        // found here.
                        if (createOptions.Contracts.Count > 1)
                        {
                            backStack = backStack.Push(
                                new ViewModelBackStackEntry(request, activityNavigator.Navigate));
                            await DoShowContractSelectionAsync(
                                backStack, createOptions.Contracts, createOptions.User, ct);
                        }
                        else
                        {
                            var contract = createOptions.Contracts.FirstOrDefault();
                            await DoShowActivityUpdateFormAsync(contract, createOptions.User, ct);
                        }
                        break;
                    case ActivityCreateType.Case:
                        backStack = backStack.Push(
                            new ViewModelBackStackEntry(request, activityNavigator.Navigate));
                        await DoShowEntitySelectionAsync(backStack, createOptions.Cases,
                            ActivityEntityType.Sr, createOptions.User, ct);
                        break;
                    case ActivityCreateType.WorkTicket:
                        backStack = backStack.Push(
                            new ViewModelBackStackEntry(request, activityNavigator.Navigate));
                        await DoShowEntitySelectionAsync(backStack, createOptions.WorkTickets,
                            ActivityEntityType.Wt, createOptions.User, ct);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(type));
                }
            }
        }.Navigate(Navigator, ct);
    }

    /// <summary>
    /// Shows the contracts sorted by name and opens the form for the chosen one; an id not in the
    /// list throws, and an empty choice closes the flow.
    /// </summary>
    private async Task DoShowContractSelectionAsync(IImmutableStack<ViewModelBackStackEntry> backStack,
        IList<Contract> contracts, User? user, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var items = contracts
            .OrderBy(it => it.Name)
            .Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name))
            .ToList();

        var parameter = new ItemPickerListViewModel.Parameter
        {
            Title = AppResources.Select + " " + AppResources.Contract,
            SelectedIds = [],
            Items = items,
            IsSingleValue = true,
            BackStack = backStack
        };

        var request = new ViewModelRequest(
            typeof(ActivityUpdateItemPickerListViewModel),
            parameter,
            ViewPresenterOptionsProvider.GetOptions());

        await new BaseEntityUpdateNavigator<ActivityUpdateItemPickerListViewModel, HashSet<long>>
        {
            Request = request,
            ResultAction = async (selectedIds, _, viewModel, ct) =>
            {
                if (selectedIds is null || !selectedIds.Any())
                {
                    await Close(viewModel, ct);
                    return;
                }

                var contract = contracts.FirstOrDefault(it => it.Id == selectedIds.First());
                if (contract is null)
                {
                    throw new InvalidOperationException(nameof(contract));
                }

                await DoShowActivityUpdateFormAsync(contract, user, ct);
            }
        }.Navigate(Navigator, ct);
    }

    /// <summary>
    /// Lets the user pick a case or work ticket, then loads its contract and whether its current
    /// state allows billable labor. A missing contract closes the flow; otherwise the picked entity
    /// becomes the related object before the form opens.
    /// </summary>
    private async Task DoShowEntitySelectionAsync(IImmutableStack<ViewModelBackStackEntry> backStack,
        IList<IEntityListModel> entities, ActivityEntityType type, User? user, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var parameter = new ActivityUpdateEntityListViewModel.Parameter
        {
            Type = type,
            Entities = entities,
            BackStack = backStack
        };

        var request = new ViewModelRequest(
            typeof(ActivityUpdateEntityListViewModel),
            parameter,
            ViewPresenterOptionsProvider.GetOptions());

        await new BaseEntityUpdateNavigator<ActivityUpdateEntityListViewModel, long>
        {
            Request = request,
            ResultAction = async (id, _, viewModel, ct) =>
            {
                // Back navigation
                if (id == 0)
                {
                    await Close(viewModel, ct);
                    return;
                }

                var contract = await DataActionExecutor.Run(
                    (dc, ct) => GetContractAsync(dc, id, type, ct), ct);

                if (contract is null)
                {
                    await Close(viewModel, ct);
                    return;
                }

                var allowBillables = await DataActionExecutor.Run(
                    (dc, ct) => GetAllowBillableActivityAsync(dc, id, type, ct), ct);

                // Overwrites the caller-supplied flag, since the picked entity's state decides
                // billable labor.
                canCreateBillableLabor = allowBillables;

                SetRelativeObject(entities, type, id);

                await DoShowActivityUpdateFormAsync(contract, user, ct);
            }
        }.Navigate(Navigator, ct);
    }

    /// <summary>
    /// Builds a fresh model for a new activity starting from now's date and opens the edit form
    /// with it. The form is awaited through its initialization, so Initialized completes once it is
    /// shown.
    /// </summary>
    private async Task DoShowActivityUpdateFormAsync(Contract contract, User? user, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var dates = await DataActionExecutor.Run(
            async (dc, ct) => await ActivityUpdateViewModel.GetActivityStartAndEndDatesAsync(dc,
                hasUserSession, DateTime.Now, contract.Id, relatedObjectModel?.WorkTicketListModel?.Id,
                otherActivities, ct),
            ct);

        // A null activity marks the model as new; billable labor is disabled unless billable labor
        // may be created for the selected target.
        model = new ActivityUpdateModel(null, user)
        {
            Contract = contract,
            EntityUpdateDescription = entityUpdateDescription,
            ShowActivityContract = !skipDataCreation,
            StartDate = dates.StartDate,
            EndDate = dates.EndDate,
            IsBillable = isBillableList,
            IsBillableLaborDisabled = !canCreateBillableLabor,
            IsContractActivity = isContractActivity,
            ShouldShowBillableLabor = isBillableList,
            OtherActivities = otherActivities
        };

        await model.UpdateCachedUserLaborCategoryMapAsync(hasUserSession, activityActionDataProvider, ct);

        // Outside billable-list mode every billable labor entry starts disabled.
        if (model.UserBillableLaborModels.Count > 0)
        {
            foreach (var labor in model.UserBillableLaborModels.Snapshot())
            {
                labor.Model.Disabled = !isBillableList;
            }
        }

        // Duration is set only when an end was suggested; otherwise it stays as the model sets it.
        if (dates.EndDate is not null)
        {
            model.Duration = dates.EndDate.Value.Subtract(dates.StartDate);
        }

        // Copies the related case, work ticket or task so the form shows the object the activity
        // is for.
        if (relatedObjectModel is not null)
        {
            model.RelatedObjectType = relatedObjectModel.RelatedObjectType;
            model.CaseListModel = relatedObjectModel.CaseListModel;
            model.WorkTicketListModel = relatedObjectModel.WorkTicketListModel;
            model.TaskModel = relatedObjectModel.TaskModel;
        }

        await Navigator.Navigate<ActivityUpdateFormViewModel, ActivityUpdateFormViewModel.Parameter>(
            new ActivityUpdateFormViewModel.Parameter
            {
                Model = model,
                ActivityUpdateViewModel = this,
                IsBillableList = isBillableList,
                SkipDataCreation = skipDataCreation
            }, ViewPresenterOptionsProvider.GetOptions(), ct).AwaitInitialization();
    }

    /// <summary>
    /// Backing out of a creation picker: tablets and other non-phones close this whole screen.
    /// Android phones first close the intermediate picker, then either go back or close this
    /// screen; other phones skip the picker close.
    /// </summary>
    private async Task Close<TViewModel>(TViewModel viewModel, CancellationToken ct)
        where TViewModel : IViewModelWithBackStack
    {
        if (AppDeviceIdiom.IsNotPhone)
        {
            await Navigator.Close(this, ct: ct);
            return;
        }

        if (AppDeviceIdiom.IsAndroidPhone)
        {
            // Android only: close intermediate picker opened with BackStack
            await Navigator.Close(viewModel, ct: ct);
        }

        if (CanGoBack)
        {
            GoBackCommand.InvokeCommand();
        }
        else
        {
            await Navigator.Close(this, ct: ct);
        }
    }

    /// <summary>
    /// Loads the contract, with its calendar, of the picked case or work ticket; returns null when
    /// the entity or its contract is missing and throws for other entity types.
    /// </summary>
    private static async Task<Contract?> GetContractAsync(
        Microsoft.EntityFrameworkCore.DbContext dc, long entityId, ActivityEntityType type, CancellationToken ct) =>
        type switch
        {
            ActivityEntityType.Sr =>
                (await dc.Set<SR>()
                    .Include(it => it.Contract.Calendar)
                    .FirstOrDefaultAsync(it => it.Id == entityId, ct))?.Contract,
            ActivityEntityType.Wt =>
                (await dc.Set<WT>()
                    .Include(it => it.Contract.Calendar)
                    .FirstOrDefaultAsync(it => it.Id == entityId, ct))?.Contract,
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
        };

    /// <summary>
    /// True when the entity's current state has a logical whose Kind equals the billable-labor enum
    /// member's string value; a missing entity or state yields false.
    /// </summary>
    private static async Task<bool> GetAllowBillableActivityAsync(
        Microsoft.EntityFrameworkCore.DbContext dc, long entityId, ActivityEntityType type, CancellationToken ct) =>
        type switch
        {
            ActivityEntityType.Sr =>
                await dc.Set<SR>()
                    .Where(it => it.Id == entityId)
                    .Join(
                        dc.Set<SRState>().Include(it => it.Logicals),
                        sr => sr.StateId,
                        state => state.Id,
                        (_, state) => state)
                    .AnyAsync(state => state.Logicals.Any(
                        logical => logical.Kind == SRLogicalStateType.SrAllowBillableLaborActions.GetEnumMemberAttributeValue()), ct),
            ActivityEntityType.Wt =>
                await dc.Set<WT>()
                    .Where(it => it.Id == entityId)
                    .Join(
                        dc.Set<WTState>().Include(it => it.Logicals),
                        sr => sr.StateId,
                        state => state.Id,
                        (_, state) => state)
                    .AnyAsync(state => state.Logicals.Any(
                        logical => logical.Kind == WTLogicalStateType.WtAllowBillableLaborActions.GetEnumMemberAttributeValue()), ct),
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
        };

    /// <summary>
    /// Replaces the related object with the picked case or work ticket. An id not in the list
    /// leaves the previous related object in place, and an entity of an unexpected list-model type
    /// ends up as a null case or work ticket model.
    /// </summary>
    private void SetRelativeObject(IList<IEntityListModel> entities, ActivityEntityType type, long entityId)
    {
        var entity = entities.FirstOrDefault(it => it.Id == entityId);
        if (entity is null)
        {
            return;
        }

        relatedObjectModel = type switch
        {
            ActivityEntityType.Sr => new ActivityRelatedObjectModel
            {
                CaseListModel = entity as CaseListModel,
                RelatedObjectType = ActivityRelatedObjectType.ServiceRequest
            },
            ActivityEntityType.Wt => new ActivityRelatedObjectModel
            {
                WorkTicketListModel = entity as WorkTicketListModel,
                RelatedObjectType = ActivityRelatedObjectType.WorkTicket
            },
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
        };
    }

    /// <summary>
    /// Values double as item ids in the type picker, so their numbers must stay distinct.
    /// </summary>
    private enum ActivityCreateType
    {
        Contract,
        Case,
        WorkTicket
    }

    /// <summary>
    /// Init-only inputs copied field by field in SetParameter; an ActivityId or Model selects the
    /// edit path, and a ContractId skips the creation pickers.
    /// </summary>
    public sealed class Parameter : ViewModelBackStackParameter
    {
        public long? ActivityId { get; init; }
        public long? ContractId { get; init; }
        public string? EntityUpdateDescription { get; init; }
        public ActivityUpdateModel? Model { get; init; }
        public bool IsBillableList { get; init; }
        public bool CanCreateBillableLabor { get; init; }
        public bool SkipDataCreation { get; init; }
        public ActivityRelatedObjectModel? RelatedObjectModel { get; init; }
        public List<ActivityUpdateModel>? OtherActivities { get; init; }
        public ActivityCreateOptions? CreateOptions { get; init; }
    }
}
