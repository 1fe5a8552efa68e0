/*
 * Supplies the work-ticket version of a workflow screen by filling in the hooks of
 * BaseWorkflowViewModel. InitializeModelsAsync loads the workflow for the current entity and user,
 * then sets the title, the update permission, the workflow list and the empty-list flag. Task
 * clicks go to the task action manager, while optional tasks, state updates and transitions each
 * open their own work-ticket view model through the navigator. Every handler passes the current
 * back stack only on Android phones and an empty stack elsewhere. Transitions are checked first,
 * and a non-blank error message is shown in place of navigating.
 */
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using System.Collections.Immutable;
using System.Drawing;

namespace LordaLin.Imms.ViewModels
{
    public sealed class WorkTicketWorkflowViewModel(
        IDataActionExecutor dataActionExecutor,
        IViewModelNavigator navigator,
        IHasUserSession hasUserSession,
        IWorkTicketFormTaskActionManager workTicketFormTaskActionManager,
        IAnalyticsManager analyticsManager)
        : BaseWorkflowViewModel(dataActionExecutor, navigator, hasUserSession, analyticsManager)
    {
        /// <summary>
        /// A null manager throws here, when the object is built, not at the first task click.
        /// </summary>
        readonly IWorkTicketFormTaskActionManager workTicketFormTaskActionManager = workTicketFormTaskActionManager ?? throw new ArgumentNullException(nameof(workTicketFormTaskActionManager));

        /// <summary>
        /// Stays false until InitializeModelsAsync copies CanUpdateWorkflowObject from the loaded
        /// model.
        /// </summary>
        public bool CanUpdateWorkTicket { get; private set; }

        protected override async Task InitializeModelsAsync(DataContext dc, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();

            // Completed milestones are fetched only if IsShowingCompletedMilestones is true when
            // the load runs.
            var workflowModel = await new GetWorkTicketWorkflowModelAction()
            {
                WorkTicketId = EntityId,
                UserId = HasUserSession.UserSession.UserId,
                IncludeCompletedMilestones = IsShowingCompletedMilestones
            }
            .Execute(dc, ct);

            Title = workflowModel.EntityName;
            CanUpdateWorkTicket = workflowModel.CanUpdateWorkflowObject;
            workflowModels.Set(workflowModel.WorkflowListModels);
            // Computed after Set, so it reflects the list just loaded.
            HasNoWorkflows = workflowModels.Count == 0;
        }

        protected override Task TaskClicked((TaskModel element, Point location) @params, CancellationToken ct)
        {
            // The task opens at the click location, so the view can be placed relative to the
            // tapped element.
            return workTicketFormTaskActionManager.ShowTask(@params.element.Id, AppDeviceIdiom.IsAndroidPhone ? BackStack : ImmutableStack<ViewModelBackStackEntry>.Empty, @params.location, ct);
        }

        protected override Task OptionalTaskClicked((WorkflowListModel.OptionalTaskTemplateModel element, Point location) @params, CancellationToken ct)
        {
            // The one clicked template is wrapped in a one-element collection for the shared
            // optional-tasks screen.
            var parameter = new BaseOptionalTasksViewModel.Parameter()
            {
                EntityId = EntityId,
                OptionalTasks = [@params.element],
                FormButtonLocation = @params.location,
                BackStack = AppDeviceIdiom.IsAndroidPhone ? BackStack : ImmutableStack<ViewModelBackStackEntry>.Empty
            };

            return Navigator.Navigate<WorkTicketOptionalTasksViewModel, BaseOptionalTasksViewModel.Parameter>(parameter, ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow), ct);
        }

        protected override Task StateUpdateClicked((WorkflowListModel.StateUpdateModel element, Point location) @params, CancellationToken ct)
        {
            var parameter = new BaseStateUpdateDetailsViewModel.Parameter()
            {
                EntityUpdateId = @params.element.Id,
                FormButtonLocation = @params.location,
                BackStack = AppDeviceIdiom.IsAndroidPhone ? BackStack : ImmutableStack<ViewModelBackStackEntry>.Empty
            };

            // The accessibility identifier is built from the state update id.
            return Navigator.Navigate<WorkTicketStateUpdateDetailsViewModel, BaseStateUpdateDetailsViewModel.Parameter>(parameter, ViewPresenterOptionsProvider.GetOptions(null, @params.element.Id.GetStateUpdateAccessibilityIdentifier(), DuplicateViewModelPolicy.Allow), ct);
        }
        protected override async Task CreateTransition(WorkflowListModel.TransitionModel model, CancellationToken ct)
        {
            // The check runs through DataActionExecutor to get a DataContext, and ct2 is the token
            // the executor passes in.
            string? validationErrorMessage = await DataActionExecutor.Run(async (dc, ct2) => await WorkTicketTransitionUtils.TransitionErrorMessageAsync(dc, EntityId, model.TargetId, ct2), ct);

            // A null, empty or whitespace-only message means the transition may go ahead.
            if (!string.IsNullOrWhiteSpace(validationErrorMessage))
            {
                await Navigator.NavigateMessage(validationErrorMessage, null, null, ct);
                return;
            }

            var parameter = new BaseUpdateViewModel.Parameter()
            {
                EntityId = EntityId,
                TransitionId = model.Id,
                BackStack = AppDeviceIdiom.IsAndroidPhone ? BackStack : ImmutableStack<ViewModelBackStackEntry>.Empty
            };

            await Navigator.Navigate<WorkTicketUpdateViewModel, BaseUpdateViewModel.Parameter>(parameter, ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow), ct);
        }
    }
}
