using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Subjects;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Represents the Case Time & Material page for the app.
/// </summary>
public sealed partial class CaseDetailsTimeAndMaterialViewModel : DeferredInitializationViewModel, IDataLoadTimeoutViewModel
{
    /// <summary>
    /// The current server user login session.
    /// </summary>
    private readonly IHasUserSession hasUserSession;

    /// <summary>
    /// The event bus.
    /// </summary>
    private readonly IEventBus eventBus;

    /// <summary>
    /// The backing list of all refreshable T&M view-models.
    /// </summary>
    private readonly IEnumerable<IRefreshableCaseTimeAndMaterialsViewModel> refreshableViewModels;

    /// <summary>
    /// Initializes a new instance of the <see cref="CaseDetailsTimeAndMaterialViewModel"/> class.
    /// </summary>
    /// <param name="hasUserSession">The current server user login session.</param>
    /// <param name="eventBus">The event bus.</param>
    public CaseDetailsTimeAndMaterialViewModel(IHasUserSession hasUserSession, IEventBus eventBus)
    {
        // Both dependencies are required, and a null argument throws here rather than failing
        // later during a refresh.
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));

        // All four lists share canExecuteCommands, so a single value on that subject gates every
        // list's commands together.
        CaseMaterialUsageListViewModel = this.NewAttached<CaseMaterialUsageListViewModel>();
        CaseMaterialUsageListViewModel.SetCanExecuteCommands(canExecuteCommands);

        CaseActivityListViewModel = this.NewAttached<CaseActivityListViewModel>();
        CaseActivityListViewModel.SetCanExecuteCommands(canExecuteCommands);

        CaseBillableActivityListViewModel = this.NewAttached<CaseBillableActivityListViewModel>();
        CaseBillableActivityListViewModel.SetCanExecuteCommands(canExecuteCommands);

        CaseMiscellaneousUsageListViewModel = this.NewAttached<CaseMiscellaneousUsageListViewModel>();
        CaseMiscellaneousUsageListViewModel.SetCanExecuteCommands(canExecuteCommands);

        // This order is the refresh order: labor, material, expenses, then billable labor.
        // Sections are refreshed one after another, not in parallel.
        refreshableViewModels = new IRefreshableCaseTimeAndMaterialsViewModel[]
        {
            CaseActivityListViewModel,
            CaseMaterialUsageListViewModel,
            CaseMiscellaneousUsageListViewModel,
            CaseBillableActivityListViewModel,
        };

        // The command only records an analytics event; it does not navigate.
        OpenFullScreenCommand = ReactiveCommand.CreateFromTask(DoOpenFullScreenAsync);
    }

    /// <summary>
    /// Gets or sets the stack of visited ViewModels for navigation.
    /// </summary>
    public IImmutableStack<ViewModelBackStackEntry> BackStack { get; set; } = null!;

    /// <summary>
    /// Gets a value indicating whether data refresh failed due to data load timeout.
    /// </summary>
    [Reactive]
    private bool dataLoadTimedOut = false;

    /// <summary>
    /// Gets the Case Material Usage list view-model.
    /// </summary>
    public CaseMaterialUsageListViewModel CaseMaterialUsageListViewModel { get; }

    /// <summary>
    /// Gets the Case Activity list view-model.
    /// </summary>
    public CaseActivityListViewModel CaseActivityListViewModel { get; }

    /// <summary>
    /// Gets the Case Billable Activity list view-model.
    /// </summary>
    public CaseBillableActivityListViewModel CaseBillableActivityListViewModel { get; }

    /// <summary>
    /// Gets the Case Miscellaneous Usage list view-model.
    /// </summary>
    public CaseMiscellaneousUsageListViewModel CaseMiscellaneousUsageListViewModel { get; }

    /// <summary>
    /// Gets or sets the permissions for the contract of the case being viewed.
    /// </summary>
    public TimeAndMaterialPermissions? Permissions { get; set; } = null!;

    /// <summary>
    /// Gets a value indicating whether material usage is to be tracked.
    /// </summary>
    [Reactive]
    private bool tracksMaterialUsage = false;

    /// <summary>
    /// Gets a value indicating whether billable labor is to be tracked.
    /// </summary>
    [Reactive]
    private bool tracksBillableLabor = false;

    /// <summary>
    /// Gets a value indicating whether miscellaneous expenses are to be tracked.
    /// </summary>
    [Reactive]
    private bool tracksMiscellaneousExpenses = false;

    /// <summary>
    /// Gets or sets the database ID of the requested case.
    /// </summary>
    public long CaseId { get; set; } = 0;

    /// <summary>
    /// Gets a command that opens the Full Screen view.
    /// </summary>
    public ReactiveCommand<Unit, Unit> OpenFullScreenCommand { get; }

    /// <summary>
    /// A value indicating whether as-yet-unbound commands are to proceed.
    /// </summary>
    private readonly BehaviorSubject<bool> canExecuteCommands = new(true);

    /// <inheritdoc />
    public override Task RefreshAsync(DataContext dc, CancellationToken ct = default)
    {
        // All refreshes go through RefreshViewModelAsync, which keeps the single-refresh rule in
        // one place.
        return RefreshViewModelAsync(dc, ct);
    }

    /// <summary>
    /// Handles the openFullScreenCommand command.
    /// </summary>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>A <see cref="Task"/> representing the operation.</returns>
    private Task DoOpenFullScreenAsync(CancellationToken ct = default)
    {
        // The event name is a fixed string, so analytics sees the same key every time full screen
        // is opened.
        return eventBus.PostAnalyticsEvent(
            GetType(),
            "CaseDetailsTimeAndMaterialViewOpenFullScreen",
            nameof(DoOpenFullScreenAsync));
    }

    /// <summary>
    /// Refreshes the given list models.
    /// </summary>
    /// <param name="dc">The data context.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>A <see cref="Task"/> representing the operation.</returns>
    private async Task RefreshViewModelAsync(DataContext dc, CancellationToken ct = default)
    {
        // Ensure that only one refresh occurs
        // at a time, and that we do not queue up
        // multiple refresh requests.
        if (!await RefreshViewModelSemaphore.WaitAsync(0, ct))
        {
            // A refresh that is already running makes WaitAsync(0) fail at once, so this request
            // is dropped rather than queued behind it.
            return;
        }

        // Everything after the semaphore has been acquired runs inside this try, so the finally
        // block always releases it.
        try
        {
            // If the screen menaged to
            // attempt to run its refresh command,
            // reset the load timer.
            DataLoadTimedOut = false;

            // Load the case & contract.
            var @case = await CaseQueries.GetCaseAsync(dc, CaseId, ct);
            // A missing case or contract ends the refresh quietly. The lists keep whatever they
            // showed before, and DataLoadTimedOut stays false.
            if (@case?.Contract == null)
            {
                return;
            }

            // Load the user.
            var user = await UserQueries.GetUserForContractAsync(
                dc,
                hasUserSession,
                @case.Contract.Id,
                ct);
            // With no user for this contract, nothing is refreshed and no error is reported.
            if (user == null)
            {
                return;
            }

            // Load the contract material usage permissions and billable labor permissions.
            if (Permissions == null)
            {
                // Permissions must be assigned before a refresh. Without them the refresh stops,
                // and the problem is both logged and sent to crash tracking.
                Logger.LogError("{Permissions} == null", nameof(Permissions));
                CrashHelper.TrackError(new InvalidOperationException(nameof(Permissions)));
                return;
            }

            // The tracking flags are copied from Permissions on every refresh, so a changed
            // Permissions object shows up on the next pass.
            TracksMaterialUsage = Permissions.TracksMaterialUsage;
            TracksBillableLabor = Permissions.TracksBillableLabor;
            TracksMiscellaneousExpenses = Permissions.TracksMiscellaneousExpenses;

            // Propagate detail members
            CaseMaterialUsageListViewModel.CaseId = CaseId;
            // Each list gets the case ID, permissions and back stack before any list refreshes,
            // since every list is refreshed with these values in place.
            CaseMaterialUsageListViewModel.Permissions = Permissions;
            CaseMaterialUsageListViewModel.BackStack = BackStack;

            CaseActivityListViewModel.CaseId = CaseId;
            CaseActivityListViewModel.Permissions = Permissions;
            CaseActivityListViewModel.BackStack = BackStack;

            CaseBillableActivityListViewModel.CaseId = CaseId;
            CaseBillableActivityListViewModel.Permissions = Permissions;
            CaseBillableActivityListViewModel.BackStack = BackStack;

            CaseMiscellaneousUsageListViewModel.CaseId = CaseId;
            CaseMiscellaneousUsageListViewModel.Permissions = Permissions;
            CaseMiscellaneousUsageListViewModel.BackStack = BackStack;

            // Iterate through each model, calling refresh on each.
            foreach (var model in refreshableViewModels)
            {
                // Refresh each section with its own timeout slot.
                var refreshed = await DetailsSectionRefreshHelper.Default.RunAsync(
                    model,
                    sectionCt => model.RefreshAsync(dc, @case, user, sectionCt),
                    ct);
                // A section that does not finish in its own timeout slot does not stop the others.
                // The loop goes on, and one failure is enough to flag the whole screen.
                if (!refreshed)
                {
                    // Only ever set to true inside the loop. It is cleared at the start of the
                    // next refresh that gets past the semaphore.
                    DataLoadTimedOut = true;
                }
            }
        }
        finally
        {
            // Reached only after the semaphore was acquired, because the early return above sits
            // outside the try block. Each successful wait is released exactly once, including on
            // the early returns below.
            RefreshViewModelSemaphore.Release();
        }
    }
}
