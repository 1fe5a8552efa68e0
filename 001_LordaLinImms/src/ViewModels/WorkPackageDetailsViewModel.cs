/*
 * Shows a work package's details model and offers two actions: opening its top drawing, and
 * switching to the full task list for the package. The task-list action looks up the package's
 * sync id once and keeps it in a field. It then navigates to a CaseTaskListViewModel whose back
 * stack and target frame depend on the device idiom. Afterwards it posts an analytics event and a
 * task-list-mode event, and on non-phones closes the right frame and hides the sidebar. BackStack
 * is set by the container and is used as the task list's back stack on phones.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.ViewModels;

public sealed partial class WorkPackageDetailsViewModel : BaseWorkPackageDetailsViewModel
{
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IEventBus eventBus;

    /// <summary>
    /// Null before the first lookup and also when the lookup returns null; in both cases the next
    /// DoShowAllTasksAsync queries again.
    /// </summary>
    private long? workPackageSyncId;

    [Reactive]
    private WorkPackageDetailsModel? model;

    public static string LoadingText => AppResources.LoadingColonDetails;

    public ReactiveCommand<Unit, Unit> OpenTopDrawingCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowAllTasksCommand { get; }

    public IImmutableStack<ViewModelBackStackEntry> BackStack { get; set; } = ImmutableStack<ViewModelBackStackEntry>.Empty;

    public WorkPackageDetailsViewModel(
            IViewModelNavigator navigator,
            IDataActionExecutor dataActionExecutor,
            IDrawingNavigator drawingNavigator,
            IEventBus eventBus)
        : base(navigator, drawingNavigator)
    {
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));

        OpenTopDrawingCommand = LockableReactiveCommand.CreateFromTask(
            DoOpenTopDrawingAsync,
            CanExecuteCommands);
        ShowAllTasksCommand = LockableReactiveCommand.CreateFromTask(
            DoShowAllTasksAsync,
            CanExecuteCommands);
    }

    public override async Task RefreshAsync(DataContext dc, CancellationToken ct = default)
    {
        Model = await new GetWorkPackageDetailsModelAction(WorkPackageId).Execute(dc, ct);
    }

    private async Task DoOpenTopDrawingAsync(CancellationToken ct = default)
    {
        // The pattern matches only a non-null TopDrawingId, so with no model or no top drawing the
        // command does nothing.
        if (Model?.TopDrawingId is { } topDrawingId)
        {
            await DoDisplayDrawingForWorkPackageAsync(topDrawingId, startSweep: false, ct);
        }
    }

    private async Task DoShowAllTasksAsync(CancellationToken ct = default)
    {
        // The ?? skips the database query once a sync id is cached.
        workPackageSyncId = workPackageSyncId ?? await dataActionExecutor
            .Run(async (dc, ct) => await dc
                .Set<SR>()
                .Where(it => it.Id == WorkPackageId)
                .Select(it => it.SyncId)
                .FirstOrDefaultAsync(ct)
            , ct);

        // On phones the task list reuses this view's BackStack; otherwise it takes the back stack
        // of the centre list view, or null when none is found. The frame tag is RightFrame only on
        // Apple phones, so other phones pass BackStack but target CenterFrame.
        await Navigator.Navigate(
            new ViewModelRequest(
                typeof(CaseTaskListViewModel),
                new BaseTaskListViewModel.Parameter
                {
                    CaseId = WorkPackageId,
                    CaseSyncId = workPackageSyncId,
                    BackStack = AppDeviceIdiom.IsPhone ? BackStack : GetCenterViewModel()?.ToBackStack(),
                    SidebarBackStack = Navigator.ViewPresenter.FindBackStackByTag("RightFrame"),
                    IsCenterFrame = true
                },
                new ViewPresenterOptions
                {
                    Tag = AppDeviceIdiom.IsApplePhone ? "RightFrame" : "CenterFrame",
                    DuplicateViewModelPolicy = DuplicateViewModelPolicy.ReturnExisting
                }),
            ct);

        // The analytics post is awaited, while the mode-change event is fire-and-forget.
        await eventBus.PostAnalyticsEvent(GetType(), "WorkPackageDetailsViewShowFullList");
        eventBus.Post(new TaskListModeChangeEvent()).RunAndForget();

        // Runs only after navigation has finished, so the task list already exists in the centre
        // frame when the right frame closes.
        if (!AppDeviceIdiom.IsPhone)
        {
            await Navigator.ViewPresenter.CloseViewModelByTagAsync("RightFrame", ct);
            eventBus.Post(new DisplaySideBarEvent(false)).RunAndForget();
        }
    }

    /// <summary>
    /// Returns the first stored view model with a back stack that is one of the listed list,
    /// calendar or search types, or null if there is none.
    /// </summary>
    private IViewModelWithBackStack? GetCenterViewModel()
    {
        return Navigator.ViewPresenter.ViewModelStore
            .OfType<IViewModelWithBackStack>()
            .FirstOrDefault(it =>
                it is CaseListViewModel or LotoCaseListViewModel or PlansAndPermitsListViewModel or IssuesListViewModel
                    or PreventiveMaintenanceListViewModel or WorkTicketListViewModel or CalendarViewModel
                    or SearchResultsViewModel or WorkPackageListViewModel);
    }

    /// <summary>
    /// Uses the model's WorkPackageId text as the name, or empty before the model loads.
    /// </summary>
    protected override string GetWorkPackageName() => Model?.WorkPackageId ?? string.Empty;
    protected override string? GetP6ActivityId() => Model?.P6ActivityId;
}
