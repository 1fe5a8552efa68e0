/*
 * Shows one work-ticket form task and lets the user open its form or reset it.
 * InitializeModelAsync loads the model for EntityId and FormTaskId and closes the view when
 * nothing is found; otherwise it works out CanResetFormTask. DoOpenFormAsync and DoResetAsync each
 * run inside DataActionExecutor.Run and close this view before or after handing off to the form
 * manager or the form action manager. GetWorkTicketFormTaskAsync rebuilds the form task with its
 * ticket, contract, template and task set attached. Both the open path and the reset-permission
 * check read those navigation properties.
 */
using LordaLin.Imms.Actions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using WTUpdate = LordaLin.Imms.Data.Entities.WTUpdate;

namespace LordaLin.Imms.ViewModels
{
    public sealed class WorkTicketFormTaskDetailsListViewModel : BaseFormTaskDetailsListViewModel
    {
        private readonly IWorkTicketActionManager workTicketActionManager;
        private readonly IHasUserSession hasUserSession;
        private readonly IMessagePresenter messagePresenter;

        public WorkTicketFormTaskDetailsListViewModel(IDataActionExecutor dataActionExecutor,
                                                      IFormManager formManager,
                                                      IFormActionManager formActionManager,
                                                      IViewModelNavigator navigator,
                                                      IWorkTicketActionManager workTicketActionManager,
                                                      IHasUserSession hasUserSession,
                                                      IMessagePresenter messagePresenter)
            : base(dataActionExecutor, formManager, formActionManager, navigator)
        {
            this.workTicketActionManager = workTicketActionManager
                ?? throw new ArgumentNullException(nameof(workTicketActionManager));
            this.hasUserSession = hasUserSession
                ?? throw new ArgumentNullException(nameof(hasUserSession));
            this.messagePresenter = messagePresenter
                ?? throw new ArgumentNullException(nameof(messagePresenter));
        }

        protected override async Task InitializeModelAsync(DataContext dc, CancellationToken ct)
        {
            Model = await new GetWorkTicketFormTaskModelDataAction
                {
                    WorkTicketId = EntityId,
                    FormTaskId = FormTaskId
                }
                .Execute(dc, ct);

            // With no model the view closes and the reset check is skipped, since that check needs
            // the same form task.
            if (Model is null)
            {
                await Close(ct);
                return;
            }

            CanResetFormTask = await GetCanResetFormTaskAsync(dc, ct);
        }

        protected override Task DoOpenFormAsync(CancellationToken ct = default)
        {
            return DataActionExecutor.Run(async (dc, ct) =>
            {
                var task = await GetWorkTicketFormTaskAsync(dc, ct);
                if (task is null)
                    return;

                // The view closes before the form is shown, so this list is not left open behind
                // it.
                await Close(ct);

                // A completed task opens read-only and a task in any other status opens editable.
                var type = task.IsCompleted ? FormDisplayType.ReadOnly : FormDisplayType.Editable;

                var status = await FormManager.ShowWorkTicketFormTaskForm(dc, FormTaskId, type, ct: ct);
                // Only a form that returns Completed triggers the ticket transition; any other
                // returned status leaves the ticket state unchanged.
                if (status == TaskStatus.Completed)
                    await workTicketActionManager.CreateTransitionAfterFormTaskCompletion(task.Wt!.Id, task.Id, ct);
            }, ct);
        }

        protected override Task DoResetAsync(CancellationToken ct = default)
        {
            return DataActionExecutor.Run(async (dc, ct) =>
                {
                    var model = await FormManager.GetWorkTicketFormTaskFormModelAsync(dc, FormTaskId, false, false, ct);
                    if (model is null)
                        return;

                    // The reset needs confirmation. A null message or a false result means the
                    // user declined, and the method returns with nothing changed.
                    var message = await messagePresenter.Present(await model.BaseEntity.GetResetConfirmationMessageAsync(dc, ct),
                                                       true,
                                                       AppResources.Reset,
                                                       dismissText: AppResources.Cancel,
                                                       ct: ct);
                    if (message is null || !await message.Result)
                        return;

                    // The status to reset to comes from the task's current state. The view closes
                    // only when ResetFormData reports success, so a reset that does not happen
                    // keeps the view open.
                    var status = (await model.BaseEntity.GetTaskAsync(dc, ct)).GetStatusToResetTask();
                    var reset = await FormActionManager.ResetFormData(model, status, ct);
                    if (!reset)
                        return;

                    await Close(ct);
                },
                ct);
        }

        private async Task<WTFormTask?> GetWorkTicketFormTaskAsync(DbContext dc, CancellationToken ct)
        {
            // These are inner joins, so a form task missing its ticket, contract, task template,
            // task set or task set template yields null, just like an unknown FormTaskId.
            var formTaskWt = await (from wtFormTask in dc.Set<WTFormTask>()
                       join wt in dc.Set<WT>() on wtFormTask.WtId equals wt.Id
                       join contract in dc.Set<Contract>() on wt.ContractId equals contract.Id
                       join taskTemplate in dc.Set<TaskTemplate>() on wtFormTask.TaskTemplateId equals taskTemplate.Id
                       join taskSet in dc.Set<TaskSet>() on wtFormTask.TaskSetId equals taskSet.Id
                       join taskSetTemplate in dc.Set<TaskSetTemplate>() on taskSet.TaskSetTemplateId equals taskSetTemplate.Id
                       select new { wtFormTask, wt, contract, taskTemplate, taskSet, taskSetTemplate })
                   .FirstOrDefaultAsync(it => it.wtFormTask.Id == FormTaskId, ct);
            if (formTaskWt?.wtFormTask is null)
            {
                return null;
            }

            // The projected rows are wired in by hand so that callers can read task.Wt.Contract
            // and task.TaskSet.TaskSetTemplate without further queries.
            var task = formTaskWt.wtFormTask;
            task.Wt = formTaskWt.wt;
            task.Wt.Contract = formTaskWt.contract;
            task.TaskTemplate = formTaskWt.taskTemplate;
            task.TaskSet = formTaskWt.taskSet;
            task.TaskSet.TaskSetTemplate = formTaskWt.taskSetTemplate;
            return task;
        }

        /// <summary>
        /// The checks run in order: no task gives false, no user for the contract throws, missing
        /// permission gives false, Open gives false, and Completed or Approved gives true. For any
        /// other status, the result is true only if a state linked to the task's template was
        /// already reached by the ticket. For example, linked states {5, 9} and reached states {3,
        /// 9} overlap on 9, so the result is true.
        /// </summary>
        private async Task<bool> GetCanResetFormTaskAsync(DataContext dc, CancellationToken ct)
        {
            var formTask = await GetWorkTicketFormTaskAsync(dc, ct);
            if (formTask is null)
                return false;

            var user = await dc.GetUserForContractAsync(hasUserSession, formTask.Wt!.Contract!.Id, ct)
                       ?? throw new InvalidOperationException("user");

            if (!user.CanResetWtFormTask(formTask))
                return false;

            if (formTask.Status == TaskStatus.Open)
                return false;

            if (formTask.Status is TaskStatus.Completed or TaskStatus.Approved)
                return true;

            if (formTask.Wt is null)
                return false;

            var workTicketPreviousStateIds = await GetPreviousWorkTicketStateIdsAsync(dc, formTask.Wt.Id, ct);
            var taskStateIds = await GetTaskStateIds(dc, formTask, ct);
            return taskStateIds.Overlaps(workTicketPreviousStateIds.ToHashSet());
        }

        /// <summary>
        /// Returns the target state of each ticket update that has a named transition and an
        /// effective time and has not been undone. The list can repeat an id, and the caller turns
        /// it into a set.
        /// </summary>
        private static Task<List<long>> GetPreviousWorkTicketStateIdsAsync(DbContext dc, long workTicketId, CancellationToken ct)
        {
            return (from wtUpdate in dc.Set<WTUpdate>().Include(it => it.StateUpdate.Transition.Target)
                   where wtUpdate.WtId == workTicketId
                         && wtUpdate.StateUpdate.Transition.Name != null
                         && wtUpdate.EffectiveTime != null
                         && !wtUpdate.StateUpdate.Undone
                         && wtUpdate.StateUpdate.UndoneRecord == null
                   select wtUpdate.StateUpdate.Transition.Target.Id)
                .ToListAsync(ct);
        }

        /// <summary>
        /// Either lookup coming back empty gives an empty set, and an empty set makes the overlap
        /// check in GetCanResetFormTaskAsync false.
        /// </summary>
        private static async Task<HashSet<long>> GetTaskStateIds(DataContext dc, WTFormTask wtFormTask, CancellationToken ct)
        {
            var wtFormTaskTemplate = await dc.Set<WTFormTaskTemplate>()
                .Include(it => it.TaskSetEntityStateLinks)
                    .ThenInclude(it => it.TaskSetEntityState.TaskSetTemplate)
                .Include(it => it.TaskSetEntityStateLinks)
                    .ThenInclude(it => it.TaskSetEntityState.ScopeState)
                .AsNoTrackingWithIdentityResolution()
                .FirstOrDefaultAsync(it => it.Id == wtFormTask.TaskTemplate.Id, ct);

            if (wtFormTaskTemplate is null)
                return [];

            var wtFormTaskSet = await dc.Set<WTFormTaskSet>()
                .Include(it => it.TaskSetTemplate)
                .AsNoTrackingWithIdentityResolution()
                .FirstOrDefaultAsync(it => it.Id == wtFormTask.TaskSetId, ct);

            if (wtFormTaskSet is null)
                return [];

            // Keeps only the state links whose TaskSetTemplate equals the task set's template,
            // then collects each link's ScopeState id.
            return wtFormTaskTemplate.TaskSetEntityStateLinks
                .Where(it => it.TaskSetEntityState.TaskSetTemplate == wtFormTaskSet.TaskSetTemplate)
                .Select(stateLink => stateLink.TaskSetEntityState.ScopeState.Id)
                .ToHashSet();
        }
    }
}
