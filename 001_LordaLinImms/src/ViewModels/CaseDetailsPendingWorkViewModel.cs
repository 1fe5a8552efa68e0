/*
 * Drives the pending work panel of a case details screen. InitializeModelAsync loads the case's
 * pending work for the session user into Model, and the click handlers then read Model to navigate
 * to the case update, the workflow, the optional tasks or a single task. On Android phones the
 * current back stack is passed to the next view model. Elsewhere the update, task and optional
 * task screens get an empty stack, while the workflow screen always receives it.
 */
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using System.Collections.Immutable;
using System.Drawing;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// The case details pending work view model.
/// </summary>
public sealed class CaseDetailsPendingWorkViewModel(
    IViewModelNavigator navigator,
    IHasUserSession hasUserSession,
    IFileManager fileManager,
    ICaseFormTaskActionManager caseFormTaskActionManager,
    IAnalyticsManager analyticsManager) : BaseDetailsPendingWorkViewModel(
        navigator,
        hasUserSession,
        analyticsManager)
{
    private readonly IFileManager fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
    private readonly ICaseFormTaskActionManager caseFormTaskActionManager = caseFormTaskActionManager ?? throw new ArgumentNullException(nameof(caseFormTaskActionManager));

    protected override async Task InitializeModelAsync(DataContext dc, CancellationToken ct)
    {
        // The action gets the case id and the session user id, and its result replaces Model as a
        // whole.
        var model = await new GetCasePendingWorkDataAction(fileManager)
        {
            CaseId = EntityId,
            UserId = HasUserSession.UserSession.UserId
        }.Execute(dc, ct);

        // set the model...
        Model = model;
    }

    /// <summary>
    /// Update navigation uses the ReturnNull duplicate policy, whereas the optional tasks screen
    /// uses Allow.
    /// </summary>
    protected override Task HandleCreateUpdateClickedAsync(long? transitionId = default, CancellationToken ct = default)
    {
        // The analytics call is not awaited, so navigation is not delayed by it. The event carries
        // the case sync id and the transition id.
        AnalyticsManager.Add(GetType(), "CaseDetailsPendingWorkViewCreateUpdateClicked", nameof(HandleCreateUpdateClickedAsync), AnalyticsEventProperties.WithId(Model?.EntitySyncId)
            .WithId(transitionId, key: "CaseUpdateTransitionId")).RunAndForget();

        // handle over to the update view model
        return Navigator.Navigate<CaseUpdateViewModel, BaseUpdateViewModel.Parameter>(new BaseUpdateViewModel.Parameter
        {
            EntityId = EntityId,
            TransitionId = transitionId,
            BackStack = AppDeviceIdiom.IsAndroidPhone ? BackStack : ImmutableStack<ViewModelBackStackEntry>.Empty
        },
        ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.ReturnNull), ct);
    }

    protected override async Task DoShowTaskClickedAsync((long EntityId, Point ButtonLocation) @params, CancellationToken ct)
    {
        // Tasks are matched by Id against the clicked entity id. An id not in Model.Tasks ends the
        // handler without navigating.
        var task = Model.Tasks.FirstOrDefault(it => it.Id == @params.EntityId);

        // should only be the case...
        if (Equals(task, null) == true)
        {
            return;
        }

        // if its a pm -- simple navigation...
        if (task.Type == TaskModel.TaskType.Pm)
        {
            // Pm tasks take the ShowPmTaskAsync path and return. Every other task type goes
            // through the case form task manager, which also receives the button location.
            await ShowPmTaskAsync(task.Id, ct);

            return;
        }

        // show it...
        await caseFormTaskActionManager.ShowTask(@params.EntityId, AppDeviceIdiom.IsAndroidPhone == true ? BackStack : [], @params.ButtonLocation, ct);
    }

    /// <summary>
    /// Unlike the other navigations, the workflow screen always receives the current back stack and
    /// null presenter options.
    /// </summary>
    protected override Task DoShowWorkflowAsync(CancellationToken ct)
    {
        // show the case workflow view model
        return Navigator.Navigate<CaseWorkflowViewModel, BaseWorkflowViewModel.Parameter>(new BaseWorkflowViewModel.Parameter
        {
            EntityId = EntityId,
            BackStack = BackStack
        },
        null, ct);
    }

    protected override Task DoShowOptionalTasksAsync(Point buttonLocation, CancellationToken ct)
    {
        // A null Model yields an empty optional task list. The button location is forwarded, and
        // duplicate instances of this screen are allowed.
        return Navigator.Navigate<CaseOptionalTasksViewModel, BaseOptionalTasksViewModel.Parameter>(new BaseOptionalTasksViewModel.Parameter
        {
            EntityId = EntityId,
            OptionalTasks = Model?.OptionalTasks ?? [],
            FormButtonLocation = buttonLocation,
            BackStack = AppDeviceIdiom.IsAndroidPhone == true ? BackStack : ImmutableStack<ViewModelBackStackEntry>.Empty
        },
        ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow),
        ct);
    }
}
