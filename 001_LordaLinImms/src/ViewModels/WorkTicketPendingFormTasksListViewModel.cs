/*
 * Lists the pending form tasks of one work ticket and routes taps on them. The base class runs the
 * data action from GetDataAction, which is keyed by the work ticket id and the session user id,
 * and calls GetCanUpdate to learn whether the user may update the ticket. Tapping an existing task
 * opens it through the form task action manager. Tapping an optional template opens
 * WorkTicketOptionalTasksViewModel for that one template. Local form task updates trigger a fresh
 * load of the list.
 */
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.ViewModels
{
    public sealed class WorkTicketPendingFormTasksListViewModel : BasePendingFormTasksListViewModel
    {
        private readonly IWorkTicketFormTaskActionManager workTicketFormTaskActionManager;

        public WorkTicketPendingFormTasksListViewModel(IDataActionExecutor dataActionExecutor,
                                                       IViewModelNavigator navigator,
                                                       IHasUserSession hasUserSession,
                                                       IEventBus eventBus,
                                                       IWorkTicketFormTaskActionManager
                                                           workTicketFormTaskActionManager)
            : base(dataActionExecutor, navigator, hasUserSession, eventBus)
        {
            // Null is rejected here, so a missing dependency fails at construction rather than on
            // the first tap.
            this.workTicketFormTaskActionManager = workTicketFormTaskActionManager
                                                   ?? throw new ArgumentNullException(
                                                       nameof(workTicketFormTaskActionManager));
        }

        protected override string GetHeaderText() => AppResources.WorkTicketCreationFormTasks;

        protected override IDataAction<List<WorkflowListModel>> GetDataAction()
        {
            return new GetWorkTicketPendingFormTasksAction
            {
                WorkTicketId = EntityId,
                UserId = HasUserSession.UserSession.UserId
            };
        }

        /// <summary>
        /// The user is looked up by the session user id within the ticket's contract. A missing
        /// ticket or a missing user both mean no update rights.
        /// </summary>
        protected override async Task<bool> GetCanUpdate(DataContext dc, CancellationToken ct)
        {
            WT? workTicket = await WorkTicketQueries.GetWorkTicketAsync(dc, EntityId, ct);
            if (workTicket is null)
                return false;
            User? user
                = await UserQueries.GetUserForSyncIdContractAsync(dc,
                                                                  HasUserSession.UserSession.UserId,
                                                                  workTicket.Contract.Id,
                                                                  ct);
            return user is not null && user.CanUpdateWorkTicket(workTicket);
        }

        protected override async Task TaskClicked((TaskModel, Point ButtonLocation) @params, CancellationToken ct = default)
        {
            await base.TaskClicked(@params, ct);
            // The base handler has already run when this line is reached. Only on Android phones
            // is the current back stack handed on; other devices get an empty stack. The tapped
            // button's location is passed along as well.
            await workTicketFormTaskActionManager.ShowTask(@params.Item1.Id,
                                                           AppDeviceIdiom.IsAndroidPhone
                                                               ? BackStack
                                                               : ImmutableStack<ViewModelBackStackEntry>.Empty,
                                                           @params.Item2,
                                                           ct);
        }

        protected override Task OptionalTaskClicked(
            (WorkflowListModel.OptionalTaskTemplateModel, Point ButtonLocation) @params,
            CancellationToken ct = default)
        {
            // The optional task view receives a list that holds only the tapped template, together
            // with this ticket's id and the button location. As with tasks, a back stack is built
            // only on Android phones.
            BaseOptionalTasksViewModel.Parameter parameter = new()
            {
                EntityId = EntityId,
                OptionalTasks = new List<WorkflowListModel.OptionalTaskTemplateModel>
                {
                    @params.Item1,
                },
                FormButtonLocation = @params.Item2,
                BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : ImmutableStack<ViewModelBackStackEntry>.Empty
            };
            return Navigator.Navigate<WorkTicketOptionalTasksViewModel, BaseOptionalTasksViewModel.Parameter>(
                parameter,
                ViewPresenterOptionsProvider
                    .GetOptions(),
                ct);
        }

        [Subscribe]
        private void OnUpdatesCreatedEvent(UpdatesCreatedEvent @event)
        {
            // Only the object type and the local action kind are checked here, not the work ticket
            // id. The reload runs unawaited and is given DisposeToken.
            if (@event.UpdateActionData.ContainsActionData(UpdateActionObject.WorkTicketFormTask,
                                                           actionKind: UpdateActionKind.Local))
                DataActionExecutor.Run(RefreshAsync, DisposeToken).RunAndForget();
        }
    }
}
