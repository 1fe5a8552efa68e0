/*
 * Loads the work-ticket variant of the pending-work details screen and turns its clicks into
 * analytics and navigation. The model comes from a data action keyed by the entity id and the
 * current user. Clicks lead to the update, task, workflow and optional-task views. Most
 * navigations pass the current back stack on Android phones and an empty stack otherwise. The
 * injected form-task manager opens tasks that are not PM tasks.
 */
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using static LordaLin.Imms.Models.TaskModel;

namespace LordaLin.Imms.ViewModels;

public sealed class WorkTicketDetailsPendingWorkViewModel : BaseDetailsPendingWorkViewModel
{
    private readonly IWorkTicketFormTaskActionManager workTicketFormTaskActionManager;

    public WorkTicketDetailsPendingWorkViewModel(IViewModelNavigator navigator,
        IHasUserSession hasUserSession,
        IWorkTicketFormTaskActionManager workTicketFormTaskActionManager,
        IAnalyticsManager analyticsManager)
        : base(navigator, hasUserSession, analyticsManager)
    {
        // A null manager is rejected here so that DoShowTaskClickedAsync can call it without a
        // check.
        this.workTicketFormTaskActionManager = workTicketFormTaskActionManager ?? throw new ArgumentNullException(nameof(workTicketFormTaskActionManager));
    }

    protected override async Task InitializeModelAsync(DataContext dc, CancellationToken ct)
    {
        var getWorkTicketEvents = new GetWorkTicketPendingWorkDataAction
        {
            WorkTicketId = EntityId,
            UserId = HasUserSession.UserSession.UserId,
        };

        // Model is replaced with the action's result; the click handlers below read
        // Model.EntitySyncId and Model.Tasks, so they depend on this having run first.
        Model = await getWorkTicketEvents.Execute(dc, ct);
    }

    [SuppressMessage("Style", "VSTHRD200:Use \"Async\" suffix for async methods", Justification = "Fire and forget, no need for the async suffix.")]
    protected override Task HandleCreateUpdateClickedAsync(long? transitionId = null, CancellationToken ct = default)
    {
        // The analytics call is started with RunAndForget, so navigation does not wait on it and
        // the returned task is only the navigation's.
        AnalyticsManager
            .Add(GetType(),
                "WorkTicketDetailsPendingWorkViewHandleCreateUpdateClicked",
                nameof(HandleCreateUpdateClickedAsync),
                eventProperties: AnalyticsEventProperties.
                    WithId(Model.EntitySyncId, "SyncId")
                    .WithId(transitionId, "WorKTicketUpdateTransitionId")
            )
            .RunAndForget();

        // On Android phones the update view inherits the current back stack; on other idioms it
        // starts with an empty one.
        return Navigator.Navigate<WorkTicketUpdateViewModel, BaseUpdateViewModel.Parameter>(new BaseUpdateViewModel.Parameter
        {
            EntityId = EntityId,
            TransitionId = transitionId,
            BackStack = AppDeviceIdiom.IsAndroidPhone ? BackStack
                        : ImmutableStack<ViewModelBackStackEntry>.Empty
        }, options: ViewPresenterOptionsProvider.GetOptions(), ct: ct);
    }

    protected override async Task DoShowTaskClickedAsync((long EntityId, Point ButtonLocation) @params, CancellationToken ct)
    {
        // The clicked id is looked up in the loaded tasks; an id that is not found makes the click
        // do nothing.
        var task = Model.Tasks.FirstOrDefault(it => it.Id == @params.EntityId);
        if (task is null)
        {
            return;
        }

        // PM tasks open through ShowPmTaskAsync, and every other type goes to the form-task
        // manager along with the button location for placing the form.
        if (task.Type is TaskType.Pm)
        {
            await ShowPmTaskAsync(task.Id, ct);
            return;
        }

        await workTicketFormTaskActionManager.
            ShowTask(@params.EntityId,
                        AppDeviceIdiom.IsAndroidPhone ? BackStack : ImmutableStack<ViewModelBackStackEntry>.Empty,
                        formButtonLocation: @params.ButtonLocation,
                        ct);
    }

    protected override Task DoShowWorkflowAsync(CancellationToken ct)
    {
        // Unlike the other navigations here, the workflow view gets BackStack on every idiom and
        // allows duplicate view models.
        return Navigator.Navigate<WorkTicketWorkflowViewModel, BaseWorkflowViewModel.Parameter>(
            new BaseWorkflowViewModel.Parameter
            {
                EntityId = EntityId,
                BackStack = BackStack,
            }, options: ViewPresenterOptionsProvider.GetOptions(
                duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct: ct);
    }

    protected override Task DoShowOptionalTasksAsync(Point buttonLocation, CancellationToken ct)
    {
        // A null Model or a null OptionalTasks list yields an empty collection rather than an
        // exception.
        return Navigator.Navigate<WorkTicketOptionalTasksViewModel, BaseOptionalTasksViewModel.Parameter>(new BaseOptionalTasksViewModel.Parameter
        {
            EntityId = EntityId,
            OptionalTasks = Model?.OptionalTasks ?? [],
            FormButtonLocation = buttonLocation,
            BackStack = AppDeviceIdiom.IsAndroidPhone ? BackStack
                        : ImmutableStack<ViewModelBackStackEntry>.Empty
        }, options: ViewPresenterOptionsProvider.GetOptions(
                duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct: ct);
    }
}
