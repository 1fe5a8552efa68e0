/*
 * Shows the pending form tasks of one case. GetDataAction builds the loading action for EntityId
 * and the session user id, and GetCanUpdate reports whether that user may update the case.
 * Clicking a task opens it through the case form task manager. Clicking an optional template opens
 * CaseOptionalTasksViewModel for that single template. A local update to case form tasks reloads
 * the list through RefreshAsync.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;

using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.ViewModels;

public sealed class CasePendingFormTasksListViewModel : BasePendingFormTasksListViewModel
    {
        private readonly IFileManager fileManager;
        private readonly ICaseFormTaskActionManager caseFormTaskActionManager;

        public CasePendingFormTasksListViewModel(IDataActionExecutor dataActionExecutor, IViewModelNavigator navigator,
            IHasUserSession hasUserSession, IEventBus eventBus, IFileManager fileManager, ICaseFormTaskActionManager caseFormTaskActionManager)
            : base(dataActionExecutor, navigator, hasUserSession, eventBus)
        {
            this.fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
            this.caseFormTaskActionManager = caseFormTaskActionManager ?? throw new ArgumentNullException(nameof(caseFormTaskActionManager));
        }

        protected override string GetHeaderText() => AppResources.CaseCreationFormTasks;
        /// <summary>
        /// A new action is built on each call, so it always carries the current EntityId and
        /// session user id.
        /// </summary>
        protected override IDataAction<List<WorkflowListModel>> GetDataAction() => new GetCasePendingFormTasksAction(fileManager)
        {
            CaseId = EntityId,
            UserId = HasUserSession.UserSession.UserId
        };

        /// <summary>
        /// Returns false when the case is not found or when no user matches the session user id on
        /// the case's contract. It returns true only if both exist and the user may update the
        /// case.
        /// </summary>
        protected override async Task<bool> GetCanUpdate(DataContext dc, CancellationToken ct = default)
        {
            var @case = await dc.GetCaseWithContractAsync(EntityId, ct);
            if (@case is null)
                return false;

            // The user is looked up by the session's UserId against the case's contract. A null
            // result yields false and does not throw.
            var user = await dc.GetUserForSyncIdContractAsync(HasUserSession.UserSession.UserId, @case.Contract.Id, ct);
            return user is not null && user.CanUpdateCase(@case);
        }

        protected override async Task TaskClicked((TaskModel, Point ButtonLocation) @params, CancellationToken ct = default)
        {
            // The base handling runs first, and only then is the task opened.
            await base.TaskClicked(@params, ct);

            // The current BackStack is passed on only on Android phones. On every other device the
            // task opens with an empty stack.
            await caseFormTaskActionManager.ShowTask(@params.Item1.Id,
                AppDeviceIdiom.IsAndroidPhone ? BackStack : ImmutableStack<ViewModelBackStackEntry>.Empty,
                @params.ButtonLocation, ct);
        }

        /// <summary>
        /// Only the clicked template is passed, together with the clicked button location, which
        /// the optional tasks view receives as FormButtonLocation. DuplicateViewModelPolicy.Allow
        /// permits opening it even if an instance is already open.
        /// </summary>
        protected override Task OptionalTaskClicked((WorkflowListModel.OptionalTaskTemplateModel, Point ButtonLocation) @params,
            CancellationToken ct = default) => Navigator.Navigate<CaseOptionalTasksViewModel, BaseOptionalTasksViewModel.Parameter>(new()
            {
                EntityId = EntityId,
                OptionalTasks = [@params.Item1],
                FormButtonLocation = @params.ButtonLocation,
                BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : ImmutableStack<ViewModelBackStackEntry>.Empty
            }, ViewPresenterOptionsProvider.GetOptions(
                duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);

        [Subscribe]
        private void OnUpdatesCreatedEvent(UpdatesCreatedEvent @event)
        {
            // Any local CaseFormTask update triggers a reload, whichever case it belongs to. The
            // reload is started without waiting for it, with DisposeToken as its cancellation
            // token.
            if (@event.UpdateActionData.ContainsActionData(UpdateActionObject.CaseFormTask, actionKind: UpdateActionKind.Local))
                DataActionExecutor.Run(RefreshAsync, DisposeToken).RunAndForget(false);
        }
    }
