using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using ReactiveUI;
using System.Collections.Immutable;
using System.Reactive;
using static LordaLin.Imms.ViewModels.WorkTicketUpdateFormViewModel;
using Parameter = LordaLin.Imms.ViewModels.WorkTicketUpdateFormViewModel.Parameter;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Provides presentation logic and state for the work ticket update screen, managing work ticket data loading, initialization, and navigation within the ViewModel layer.
/// </summary>
/// <remarks>This ViewModel is responsible for orchestrating the loading and display of work ticket information,
/// including initialization based on new or existing work tickets, and handling navigation to the update form. It
/// belongs to the ViewModel layer and should not be used for business logic or data persistence.</remarks>
public sealed class WorkTicketUpdateViewModel : BaseUpdateViewModel
{
    private readonly Microsoft.Extensions.Logging.ILogger logger = Diagnostics.Logging.GetLogger<WorkTicketUpdateViewModel>();
    private bool initialized;
    private WorkTicketUpdateModel? workTicketUpdateModel;

    /// <summary>
    /// Initializes a new instance of the work ticket update ViewModel.
    /// </summary>
    /// <param name="hasUserSession">The user session context required to access user-specific work ticket data.</param>
    /// <param name="dataActionExecutor">The executor used to run data actions asynchronously within the ViewModel.</param>
    /// <param name="navigator">The navigator responsible for handling navigation between view models.</param>
    /// <param name="analyticsManager">The analytics manager used to track usage events for the workticket view.</param>
    /// <param name="activityActionDataProvider">The provider used to fetch activity action data for the workticket view.</param>
    /// <param name="timeZoneOffsetProvider">The provider used to fetch timezone offset data for the workticket view</param>
    /// <param name="userLocationService">The service used to obtain the current location of the user.</param>
    /// <param name="messagePresenter">The presenter used to show messages to the user.</param>
    /// <param name="eventBus">The event bus used to post application events.</param>
    public WorkTicketUpdateViewModel(
        IHasUserSession hasUserSession,
        IDataActionExecutor dataActionExecutor,
        IViewModelNavigator navigator,
        IAnalyticsManager analyticsManager,
        IActivityActionDataProvider activityActionDataProvider,
        ITimeZoneOffsetProvider timeZoneOffsetProvider,
        IUserLocationService userLocationService,
        IMessagePresenter messagePresenter,
        IEventBus eventBus)
            : base(hasUserSession, dataActionExecutor, navigator, analyticsManager, activityActionDataProvider,
                timeZoneOffsetProvider, userLocationService, messagePresenter, eventBus)
    {
        EventBus.Post(new LogMemoryEvent()).RunAndForget();
    }

    /// <summary>
    /// Asynchronously creates a new work ticket for the current case and displays the update form.
    /// </summary>
    /// <remarks>If the CaseId is not set or the case cannot be loaded, an exception is thrown. This method
    /// interacts with the work ticket display logic to prepare the necessary data before presenting the
    /// update form.</remarks>
    /// <param name="dc">The database context used to fetch case and work ticket data.</param>
    /// <param name="ct">A cancellation token to cancel the operation if needed.</param>
    /// <returns>A task that represents the asynchronous operation of creating and displaying the work ticket.</returns>
    private async Task CreateWorkTicketAsync(DbContext dc, CancellationToken ct = default)
    {
        // A new ticket can only be made from a case, so a missing case id is treated as a load
        // failure and reported to the user.
        if (!WorkTicketCaseId.HasValue) throw new InvalidOperationException("CaseId");
        ct.ThrowIfCancellationRequested();
        // A case missing locally is reported as a failure; the user message suggests
        // synchronizing.
        var @case = await GetCaseAsync(dc, WorkTicketCaseId.Value, ct) ?? throw new InvalidOperationException("case");
        await DoShowWorkTicketUpdateFormAsync(dc, @case, ct);
    }

    /// <summary>
    /// Asynchronously shows the work ticket update form for the specified case, loading required user, device, and symptom
    /// data.
    /// </summary>
    /// <remarks>This method prepares the work ticket update model and initializes the UI with the latest data
    /// from the database context. It aggregates device and symptom information to ensure the form accurately reflects the
    /// current state of the case.</remarks>
    /// <param name="dc">The database context used to retrieve user, device, and symptom information for the case.</param>
    /// <param name="case">The service record for which to display the work ticket update form. Cannot be null.</param>
    /// <param name="ct">A cancellation token that can be used to cancel the asynchronous operation. The default is CancellationToken.None.</param>
    /// <returns>A task that represents the asynchronous operation of displaying the update form.</returns>
    private async Task DoShowWorkTicketUpdateFormAsync(DbContext dc, SR @case, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        // The user is resolved per contract because assign and schedule permissions are
        // contract-scoped.
        var user = await UserQueries.GetUserForContractAsync(dc, HasUserSession, @case.Contract.Id, ct) ?? throw new InvalidOperationException("user");

        var deviceIssues = await GetDeviceIssuesAsync(dc, @case.Id, ct);
        // Problem-category cases are flagged separately when fetching device metadata; hierarchy
        // is not needed for this form.
        var deviceMetadata = await CaseUpdateDeviceMetadataQueries.GetCaseUpdateDeviceMetadataAsync(dc, [.. deviceIssues.Select(it => it.Device)],
            @case.State, HasUserSession, @case.Category?.Type is Client.MaintenanceCategoryType.Problem,
            includeTransitions: false, ct);
        var deviceModels = new List<BaseUpdateModel.DeviceModel>();
        foreach (var issue in deviceIssues)
        {
            // A device with no entry in the metadata gets an empty state list; ResolveBefore below
            // then becomes null, since FirstOrDefault of an empty list is null.
            var deviceStates = deviceMetadata.ResolveBeforeStatesByDeviceId.TryGetValue(issue.Device.Id,
                out var resolveBeforeStates) ?
                    resolveBeforeStates.ToList() : [];

            // Devices with no open cases or tasks get an empty string rather than null, so the
            // form never receives a null summary.
            var issuesAndTasks = deviceMetadata.OpenCasesAndTasksByDeviceId.TryGetValue(issue.Device.Id,
                out var caseOrTasks) ? caseOrTasks : string.Empty;
            var deviceModel = new BaseUpdateModel.DeviceModel
            {
                Id = issue.Device.Id,
                Name = issue.Device.ResolveName,
                Type = issue.Device.Type?.Name,
                Location = issue.Device.Location?.Name,
                Status = issue.Device.State?.Name,
                StatusColor = issue.Device.State?.Color ?? 0,
                OpenCasesAndTasks = issuesAndTasks,
                Symptoms = [.. issue.Symptoms.Select(x => x.Symptom)],
                Disabled = issue.Disabled,
                IssueOccurred = issue.TimeOccurred,
                ResolveBefore = issue.ResolveBefore is null
                ? null
                : deviceStates.Contains(issue.ResolveBefore)
                    ? issue.ResolveBefore
                    : deviceStates.FirstOrDefault(),
                ResolveBeforeStates = deviceStates
            };
            deviceModels.Add(deviceModel);
        }
        // The reported date is local device time rounded to the minute, so a ticket created at
        // 10:42:37 is stamped 10:42 and matches the minute-granular picker.
        var reportedDate = DateTimeExtensions.RoundDateToMinutes(DateTime.Now);
        workTicketUpdateModel = new WorkTicketUpdateModel
        {
            IsCreate = true,
            User = user,
            Case = @case,
            Contract = @case.Contract,
            Category = @case.Category,
            ReportedDate = reportedDate,
            CaseReportedDate = @case.ReportedOn,
            IsReportedDateVisible = @case.Category is { Type: Client.MaintenanceCategoryType.Problem },
            State = await GetCurrentStateAsync(dc, @case.Contract.Id, @case.Category?.Id ?? 0, ct),
            Location = @case.Location,
            Name = @case.Name,
            CanAddAssignee = user.CanBeAssignedToWorkTicket(@case.Contract.Id) && user.CanScheduleWorkTicket(@case.Contract.Id),
            DueDate = @case.DueDate,
            IsScheduledDateVisible = user.CanScheduleWorkTicket(@case.Contract.Id),
            IsBackdatingEnabled = HasUserSession.IsBackdatingEnabled(),
            EffectiveTime = HasUserSession.GetLastUsedEffectiveTime(),
            ShouldNavigateToObject = ShouldNavigateToObject,
            TimeZoneOffset = TimeZoneOffsetProvider.GetOffsetString(@case.Contract?.Calendar?.TimeZoneId)
        };
        // Title is read after the model is built because it comes from the model's own state, such
        // as IsCreate.
        Title = workTicketUpdateModel.Title;
        // Case-level symptoms are only loaded when the case has no device issues; with devices,
        // symptoms travel per device in each DeviceModel instead.
        if (deviceModels.Count == 0)
        {
            workTicketUpdateModel.UpdateSymptoms([.. @case.GetSymptoms()]);
        }

        var users = await GetAvailableUsersAsync(dc, @case.Contract, ct);
        workTicketUpdateModel.UpdateAvailableUsers(users);
        
        // Device models are pushed after available users; the model receives users, then devices,
        // before the form is opened with it.
        workTicketUpdateModel.UpdateDeviceModels(deviceModels);
        var args = new WorkTicketUpdateFormViewModel.Parameter
        {
            Model = workTicketUpdateModel, WorkTicketUpdateViewModel = this,
            BackStack = BackStack
        };
        // The update form owns the editing from here; this view model stays as the parent passed
        // in the parameter so closing and dirty checks come back through it.
        await Navigator.Navigate<WorkTicketUpdateFormViewModel, WorkTicketUpdateFormViewModel.Parameter>(args, ViewPresenterOptionsProvider.GetOptions(), ct);
    }

    /// <summary>
    /// Closes the work ticket update window, provided there are no unsaved changes or the current view state is not dirty.
    /// </summary>
    /// <remarks>If there are unsaved changes or the view is marked as dirty, this method initiates the close
    /// process only after confirming that no further changes will occur. If CanGoBack is true, the close operation
    /// attempts to invoke the go back command; otherwise, it executes the close window action for the current
    /// viewmodel.</remarks>
    public void CloseWindow()
        => CloseIfNotDirty().RunAndForget();

    /// <summary>
    /// Releases all resources used by the current instance of the work ticket update ViewModel.
    /// </summary>
    /// <remarks>Call this method when the work ticket update ViewModel is no longer needed to free unmanaged
    /// resources and perform cleanup. After calling dispose, the instance should not be used further.
    /// Overrides the base class implementation to include cleanup of work ticket update resources.</remarks>
    public override void Dispose()
    {
        // The model is created by this view model and handed to the form, so it is disposed here.
        // It may be null if loading failed or has not finished.
        workTicketUpdateModel?.Dispose();
        base.Dispose();
    }

    /// <summary>
    /// Determines whether the form has unsaved changes that would make it dirty.
    /// </summary>
    /// <remarks>A form is considered modified if the update model or any of its underlying data has been
    /// changed since the last save. This method is typically used to prompt the user to save changes before navigating
    /// away or performing actions that could result in data loss.</remarks>
    /// <returns>True if an update model exists and has been modified; otherwise, false.</returns>
    protected override bool IsFormDirty()
        => workTicketUpdateModel is { IsModified: true };

    /// <summary>
    /// Performs the operation to close the window associated with this ViewModel. If navigation is possible, initiates
    /// navigation backward instead of closing the window.
    /// </summary>
    /// <remarks>If navigation backward is supported, this method triggers the backward navigation command
    /// rather than closing the window. Otherwise, the base DoCloseWindow method is called to close the window. This
    /// method is intended for ViewModel implementations that need to handle window close logic, including conditional
    /// navigation.</remarks>
    /// <param name="ct">A cancellation token that can be used to cancel the close operation.</param>
    /// <returns>A task that represents the asynchronous operation of closing the window or navigating backward.</returns>
    protected override Task DoCloseWindow(CancellationToken ct = default)
    {
        // Inside a back stack the screen pops back instead of closing the whole window.
        if (!CanGoBack)
            return base.DoCloseWindow(ct);

        // navigate backward instead of closing window
        GoBackCommand.InvokeCommand(Unit.Default);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Performs additional initialization when the view is created and ready to be displayed.
    /// </summary>
    /// <remarks>This method is typically overridden to perform setup work that requires the view to be
    /// created, such as loading data or subscribing to events. It is called after the view's constructor and before it
    /// is displayed to the user. Implementations should not assume that the view is visible or interactive at the time
    /// this method is called.</remarks>
    /// <param name="flags">A set of flags that indicate the current view state. This provides context about how the view is being presented
    /// and what state it should be initialized in.</param>
    protected override void OnViewCreated(ViewStateFlags flags)
    {
        base.OnViewCreated(flags);
        // OnViewCreated can run again when the view is recreated; the flag keeps the ticket from
        // being loaded and the form from being opened a second time.
        if (initialized) { return; }
        // Loading runs in the background; the flag below is set as soon as the work is queued, not
        // when it succeeds, so a failed load is never retried by recreating the view.
        DataActionExecutor.Run(async (dc, ct) =>
        {
            // New work ticket
            if (!EntityId.HasValue)
            {
                try
                {
                    await CreateWorkTicketAsync(dc, ct);
                }
                catch (InvalidOperationException iox)
                {
                    logger.LogError(iox, "Unable to create work ticket");
                    // This screen closes before the message is shown so the user is not left on an
                    // empty update screen behind the error.
                    await Navigator.Close(this, ct: ct);
                    await Navigator.NavigateMessage($"{AppResources.UnableToCreateWorkTicket} {AppResources.PleaseTrySynchronizingTheApplication} {AppResources.IfTheProblemPersistsPleaseContactYourSystemAdministrator}", null, ct: ct);
                }
            }
            // Edit work ticket
            else
            {
                try
                {
                    await UpdateWorkTicketAsync(dc, ct);
                }
                catch (InvalidOperationException iox)
                {
                    logger.LogError(iox, "Unable to update work ticket with ID:{Id}", EntityId.Value);
                    await Navigator.Close(this, ct: ct);
                    await Navigator.NavigateMessage($"{AppResources.UnableToUpdateWorkTicket} {AppResources.PleaseTrySynchronizingTheApplication} {AppResources.IfTheProblemPersistsPleaseContactYourSystemAdministrator}", null, ct: ct);
                }
            }
        }).RunAndForget();
        initialized = true;
    }

    /// <summary>
    /// Asynchronously retrieves a distinct list of users assigned permissions to a contract.
    /// </summary>
    private static Task<List<User>> GetAvailableUsersAsync(DbContext dc, Contract contract, CancellationToken ct)
        => dc.Set<UserPermission>().Join(dc.Set<User>(),
            userPermission => userPermission.UserId,
            user => user.Id,
            (userPermission, user) => new { UserPermission = userPermission, User = user })
        .Where(it => it.UserPermission.Mode == Client.PermissionMode.Read &&
            it.UserPermission.Entity == Client.PermissionTypes.WtCanBeAssigned &&
            (it.UserPermission.Global || it.UserPermission.Contracts.Any(upc => upc.ContractId == contract.Id)))
        .Select(it => it.User)
        .OrderBy(it => it.FullName)
        .ToListAsync(ct);

    /// <summary>
    /// Asynchronously retrieves the specified work ticket along with its associated details.
    /// </summary>
    private static Task<WT?> GetWorkTicketAsync(DbContext dc, long id, CancellationToken ct)
        => dc.Set<WT>().GetDetails()
            .Include(it => it.Contract.Calendar)
            .FirstOrDefaultAsync(it => it.Id == id, ct);

    /// <summary>
    /// Asynchronously retrieves a work ticket machine transition by its unique identifier, including related target states
    /// and reasons.
    /// </summary>
    /// <remarks>The returned transition includes navigation properties for the target state and its
    /// associated reasons, allowing for retrieval and display.</remarks>
    /// <param name="dc">The database context used to query the work ticket transition.</param>
    /// <param name="workTicketTransitionId">The unique identifier of the work ticket transition to retrieve.</param>
    /// <param name="ct">A cancellation token that can be used to cancel the asynchronous operation.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the <see
    /// cref="WTMachineTransition"/> matching the specified identifier, or <see langword="null"/> if no such transition
    /// exists.</returns>
    private static Task<WTMachineTransition?> GetTransitionAsync(DbContext dc, long workTicketTransitionId, CancellationToken ct)
        => dc.Set<WTMachineTransition>()
            .Include(it => it.Target.Reasons)
            .Include(it => it.Target.Logicals)
            .FirstOrDefaultAsync(it => it.Id == workTicketTransitionId, ct);

    /// <summary>
    /// Asynchronously retrieves the service record (SR) case for the specified work ticket, including related symptoms,
    /// devices, and contract information.
    /// </summary>
    private static Task<SR?> GetCaseAsync(DbContext dc, long workTicketCaseId, CancellationToken ct)
        => dc.Set<SR>()
            .Include(it => it.Priority)
            .Include(it => it.Contract)
                .ThenInclude(it => it.Calendar)
            .Include(it => it.Category)
            .Include(it => it.Location)
            .Include(it => it.Symptoms).ThenInclude(it => it.Symptom)
            .Include(it => it.Devices).ThenInclude(it => it.Symptoms).ThenInclude(it => it.Symptom)
            .FirstOrDefaultAsync(it => it.Id == workTicketCaseId, ct);

    /// <summary>
    /// Asynchronously retrieves the default initial state for a work ticket based on the specified contract and category
    /// identifiers.
    /// </summary>
    private static async Task<WTState> GetCurrentStateAsync(DbContext dc, long contractId, long categoryId, CancellationToken ct)
    {
        var machine = await dc.Set<WTStateMachineLink>()
            .Include(it => it.Machine).ThenInclude(it => it.DefaultInitialState)
            .Where(it => it.ContractId == contractId && it.CategoryId == categoryId)
            .Select(it => it.Machine)
            .FirstOrDefaultAsync(ct) ?? throw new InvalidOperationException("machine");
        // The machine's default initial state becomes the new ticket's state; later transitions
        // are not considered when creating.
        return machine.DefaultInitialState;
    }

    /// <summary>
    /// Asynchronously retrieves a work ticket update model containing the specified work ticket, transition, user, and
    /// session information.
    /// </summary>
    /// <remarks>The returned model includes information about user permissions and billing actions available
    /// for the work ticket. If optional providers are not supplied, related permission flags will have default values.
    /// Navigation properties such as Contract, Calendar, and Category must be included in the workTicket entity
    /// prior to invoking this method to ensure accurate results.</remarks>
    /// <param name="dc">The database context used to access work ticket and transition data.</param>
    /// <param name="workTicket">The work ticket for which to create the update model. Cannot be null. Related entities such as Contract,
    /// Calendar, and Category within the workTicket must be included to ensure all relevant data is populated.</param>
    /// <param name="transition">The transition associated with the work ticket, or null if there is none.</param>
    /// <param name="user">The user performing the update. Cannot be null.</param>
    /// <param name="hasUserSession">An object that provides access to the current user session.</param>
    /// <param name="timeZoneOffsetProvider">An optional provider for retrieving time zone offset information. If null, no time zone
    /// offset is set.</param>
    /// <param name="activityActionDataProvider">An optional provider for retrieving activity action data related to time and material permissions. If
    /// null, default permissions are assumed.</param>
    /// <param name="ct">Cancellation Token</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a WorkTicketUpdateModel populated
    /// with relevant information about the work ticket and user permissions.</returns>
    /// <exception cref="ArgumentNullException">Thrown when workTicket or user is null.</exception>
    public static async Task<WorkTicketUpdateModel> GetWorkTicketUpdateModel(
        DataContext dc,
        WT workTicket,
        WTMachineTransition? transition,
        User user,
        IHasUserSession hasUserSession,
        IUserLocationService userLocationService,
        ITimeZoneOffsetProvider? timeZoneOffsetProvider = null,
        IActivityActionDataProvider? activityActionDataProvider = null,
        CancellationToken ct = default)
    {
        // Both values are dereferenced below, so null fails early with a clear argument name.
        ArgumentNullException.ThrowIfNull(workTicket, nameof(workTicket));
        ArgumentNullException.ThrowIfNull(user, nameof(user));

        // Without a provider every time-and-material flag stays false, so the activity, labor,
        // material and miscellaneous options are all hidden.
        TimeAndMaterialPermissions? tmPermissions = null;
        if (activityActionDataProvider is not null)
        {
            // Get time and material permissions
            tmPermissions = await new Actions.GetTimeAndMaterialPermissionsAction(activityActionDataProvider)
            {
                UserId = hasUserSession.UserSession.UserId,
                WorkTicketId = workTicket.Id 
            }.Execute(dc, ct);
        }
        //  Get users location as implicit geolocation for this view model
        var location = await userLocationService.GetLocation(ct: ct);
        // Create update model
        var effectiveTime = hasUserSession.IsBackdatingEnabled()
            ? await WorkTicketQueries.GetLastWorkTicketUpdateEffectiveTimeAsync(dc, workTicket.Id, ct)
            : null;
        var workTicketUpdateModel = new WorkTicketUpdateModel
        {
            EntityDetails = new EntityDetailsModel(workTicket.Id, string.Empty, CustomFieldEntityType.NoCustomFields, null),
            User = user,
            Case = workTicket.Sr,
            Contract = workTicket.Contract,
            Category = workTicket.Category,
            Priority = workTicket.Priority,
            ReportedDate = workTicket.Created ?? DateTime.Now,
            CaseReportedDate = workTicket.Sr?.ReportedOn,
            CanAddAssignee = user.CanBeAssignedToWorkTicket(workTicket.Contract.Id) &&
                user.CanScheduleWorkTicket(workTicket.Contract.Id),
            Transition = transition,
            IsExpectedReleaseDateVisible = transition?.Target?.AllowsReleaseDate ?? false,
            IsExpectedReleaseDateRequired = transition?.Target?.RequiresReleaseDate ?? false,
            Location = workTicket.Location,
            DueDate = workTicket.Due,
            ScheduledDate = workTicket.Scheduled,
            IsScheduledDateVisible = user.CanScheduleWorkTicket(workTicket),
            IsBackdatingEnabled = hasUserSession.IsBackdatingEnabled(),
            EffectiveTime = hasUserSession.GetLastUsedEffectiveTime(effectiveTime),
            WorkTicketListModel = new WorkTicketListModel(workTicket, null),
            CanCreateActivity = tmPermissions?.CanCreateActivity ?? false,
            CanCreateBillableLabor = tmPermissions?.CanCreateBillableActivity ?? false,
            CanCreateMaterialUsage = tmPermissions?.TracksMaterialUsage ?? false,
            CanCreateMiscellaneousUsage = tmPermissions?.TracksMiscellaneousExpenses ?? false,
            TimeZoneOffset = timeZoneOffsetProvider?.GetOffsetString(workTicket.Contract?.Calendar?.TimeZoneId),
            Geolocation = location
        };
        var users = await GetAvailableUsersAsync(dc, workTicket.Contract, ct);
        workTicketUpdateModel.UpdateAvailableUsers(users);


        // add assignee models
        workTicketUpdateModel.UpdateAssignedUsers([.. workTicket.GetAssignees()]);
        return workTicketUpdateModel;
    }

    /// <summary>
    /// Asynchronously loads the work ticket associated with the current view model using the provided database context
    /// and shows the update form for it.
    /// </summary>
    /// <remarks>The method throws an exception if required data is missing, such as the entity ID. Exceptions are
    /// thrown for invalid operations or missing data, and cancellation is supported via the provided cancellation
    /// token.</remarks>
    /// <param name="dc">The database context used to query work ticket data. Must not be null.</param>
    /// <param name="ct">A cancellation token that can be used to cancel the asynchronous operation.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    /// <exception cref="InvalidOperationException">Thrown if the required EntityId is not set or if user or work ticket data cannot be found.</exception>
    private async Task UpdateWorkTicketAsync(DataContext dc, CancellationToken ct)
    {
        // Checked again here because this method can be called apart from the branch in
        // OnViewCreated; the discard only forces the throw.
        _ = EntityId ?? throw new InvalidOperationException(nameof(EntityId));
        ct.ThrowIfCancellationRequested();

        var workTicket = await GetWorkTicketAsync(dc, EntityId.Value, ct)
            ?? throw new InvalidOperationException("workTicket");
        var user = await UserQueries.GetUserForContractAsync(dc, HasUserSession, workTicket.Contract.Id, ct)
            ?? throw new InvalidOperationException("user");

        // A transition is optional; without one the form edits fields without a state change. An
        // unknown id also gives null here, with no exception.
        var transition = TransitionId.HasValue
            // Load the transition from the database.
            ? await GetTransitionAsync(dc, TransitionId.Value, ct)
            : null;

        workTicketUpdateModel = await GetWorkTicketUpdateModel(
            dc,
            workTicket,
            transition,
            user,
            HasUserSession,
            UserLocationService,
            TimeZoneOffsetProvider,
            ActivityActionDataProvider,
            ct);

        Title = workTicketUpdateModel.Title;
        var args = new WorkTicketUpdateFormViewModel.Parameter
        {
            Model = workTicketUpdateModel, WorkTicketUpdateViewModel = this,
            BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : ImmutableStack<ViewModelBackStackEntry>.Empty
        };
        await Navigator.Navigate<WorkTicketUpdateFormViewModel, WorkTicketUpdateFormViewModel.Parameter>(args, ViewPresenterOptionsProvider.GetOptions(), ct);
    }

}
