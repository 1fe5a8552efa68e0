/*
 * Drives a case's workflow screen. It loads the case's workflow model through a data action, then
 * publishes the title, the update permission and the workflow list. Taps on tasks, optional tasks,
 * state updates and transitions become navigation: task taps go to the form task manager, and the
 * rest open case-specific view models through the navigator. On Android phones the current back
 * stack is passed on with each navigation; otherwise an empty stack is passed. A transition is
 * first checked for an error message, and if one is found it is shown instead of the update
 * screen.
 */
using System.Collections.Immutable;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.ViewModels;

public sealed class CaseWorkflowViewModel : BaseWorkflowViewModel
{
    private readonly IFileManager fileManager;
    private readonly ICaseFormTaskActionManager caseFormTaskActionManager;

    public CaseWorkflowViewModel(
        IDataActionExecutor dataActionExecutor,
        IViewModelNavigator navigator,
        IHasUserSession hasUserSession,
        IFileManager fileManager,
        ICaseFormTaskActionManager caseFormTaskActionManager,
        IAnalyticsManager analyticsManager
    ) : base(dataActionExecutor, navigator, hasUserSession, analyticsManager)
    {
        // Missing dependencies fail here at construction rather than later on the first tap.
        this.fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
        this.caseFormTaskActionManager =
            caseFormTaskActionManager ?? throw new ArgumentNullException(nameof(caseFormTaskActionManager));
    }

    /// <summary>
    /// Set only in InitializeModelsAsync from the loaded model's CanUpdateWorkflowObject, so it
    /// stays false until the first load completes.
    /// </summary>
    public bool CanUpdateCase { get; private set; }

    protected override async Task InitializeModelsAsync(DataContext dc, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // IsShowingCompletedMilestones is read at load time, so changing it only affects the list
        // once the models are loaded again.
        var action = new GetCaseWorkflowModelAction(fileManager)
        {
            CaseId = EntityId,
            UserId = HasUserSession.UserSession.UserId,
            IncludeCompletedMilestones = IsShowingCompletedMilestones
        };

        BaseWorkflowModel model = await action.Execute(dc, ct);

        Title = model.EntityName;
        CanUpdateCase = model.CanUpdateWorkflowObject;

        // The list is replaced with the loaded workflows before HasNoWorkflows is computed, so the
        // flag matches the new contents; for example, zero loaded workflows sets it to true.
        workflowModels.Set(model.WorkflowListModels);

        HasNoWorkflows = workflowModels.Count == 0;
    }

    /// <summary>
    /// The task id and the tap location are passed straight to the form task manager.
    /// </summary>
    protected override Task TaskClicked((TaskModel element, Point location) @params, CancellationToken ct) =>
        caseFormTaskActionManager.ShowTask(
            @params.element.Id,
            AppDeviceIdiom.IsAndroidPhone ? BackStack : ImmutableStack<ViewModelBackStackEntry>.Empty,
            @params.location,
            ct
        );

    protected override Task OptionalTaskClicked(
        (WorkflowListModel.OptionalTaskTemplateModel element, Point location) @params,
        CancellationToken ct
    )
    {
        BaseOptionalTasksViewModel.Parameter parameter = new()
        {
            EntityId = EntityId,
            OptionalTasks = [@params.element],
            FormButtonLocation = @params.location,
            BackStack = AppDeviceIdiom.IsAndroidPhone ? BackStack : ImmutableStack<ViewModelBackStackEntry>.Empty
        };

        // Uses DuplicateViewModelPolicy.Allow, unlike the ReturnExisting policy used for
        // transitions.
        return Navigator.Navigate<CaseOptionalTasksViewModel, BaseOptionalTasksViewModel.Parameter>(
            parameter,
            ViewPresenterOptionsProvider.GetOptions(
                accessibilityIdentifier: null,
                duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow
            ),
            ct
        );
    }

    protected override Task StateUpdateClicked(
        (WorkflowListModel.StateUpdateModel element, Point location) @params,
        CancellationToken ct
    )
    {
        BaseStateUpdateDetailsViewModel.Parameter parameter = new()
        {
            EntityUpdateId = @params.element.Id,
            FormButtonLocation = @params.location,
            BackStack = AppDeviceIdiom.IsAndroidPhone ? BackStack : ImmutableStack<ViewModelBackStackEntry>.Empty
        };

        return Navigator.Navigate<CaseStateUpdateDetailsViewModel, BaseStateUpdateDetailsViewModel.Parameter>(
            parameter,
            ViewPresenterOptionsProvider.GetOptions(
                accessibilityIdentifier: @params.element.Id.GetStateUpdateAccessibilityIdentifier(),
                duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow
            ),
            ct
        );
    }

    protected override async Task CreateTransition(WorkflowListModel.TransitionModel model, CancellationToken ct)
    {
        // The check runs in a data context supplied by DataActionExecutor.Run. A message that is
        // null, empty or only whitespace counts as no error and lets the transition continue.
        var errorMessage = await DataActionExecutor.Run(
            async (dc, ct) =>
                await CaseTransitionUtils.TransitionErrorMessageAsync(dc, EntityId, model.TargetId, ct),
            ct
        );

        if (!string.IsNullOrWhiteSpace(errorMessage))
        {
            await Navigator.NavigateMessage(errorMessage, ct: ct);

            return;
        }

        BaseUpdateViewModel.Parameter parameter = new()
        {
            EntityId = EntityId,
            TransitionId = model.Id,
            BackStack = AppDeviceIdiom.IsAndroidPhone ? BackStack : ImmutableStack<ViewModelBackStackEntry>.Empty
        };

        // ReturnExisting makes the navigator reuse an update view model that is already open.
        // AwaitInitialization means this method completes only after that view model has
        // initialized.
        await Navigator
            .Navigate<CaseUpdateViewModel, BaseUpdateViewModel.Parameter>(
                parameter,
                ViewPresenterOptionsProvider.GetOptions(
                    accessibilityIdentifier: null,
                    duplicateViewModelPolicy: DuplicateViewModelPolicy.ReturnExisting
                ),
                ct
            )
            .AwaitInitialization();
    }
}
