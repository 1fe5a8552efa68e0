/*
 * Case-specific details list for a form task. It loads a model for the case and task, closes
 * itself when no model comes back, and otherwise works out whether reset may be offered. Opening
 * the form closes this view first and then shows the task's form, read-only if the task is
 * completed and editable otherwise. If that form reports Completed, the case action manager is
 * asked to create a transition. Resetting asks for confirmation, resets the form data to a status
 * taken from the task, and closes on success. The reset check and form opening share one join
 * query that loads the task with its Sr, state and contract.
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
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.ViewModels;

public sealed class CaseFormTaskDetailsListViewModel : BaseFormTaskDetailsListViewModel
{
    private readonly ICaseActionManager caseActionManager;
    private readonly IHasUserSession hasUserSession;
    private readonly IFileManager fileManager;
    private readonly IMessagePresenter messagePresenter;

    public CaseFormTaskDetailsListViewModel(
        IDataActionExecutor dataActionExecutor,
        IFormManager formManager,
        IFormActionManager formActionManager,
        IViewModelNavigator navigator,
        ICaseActionManager caseActionManager,
        IHasUserSession hasUserSession,
        IFileManager fileManager,
        IMessagePresenter messagePresenter) : base(dataActionExecutor, formManager, formActionManager, navigator)
    {
        this.caseActionManager = caseActionManager ?? throw new ArgumentNullException(nameof(caseActionManager));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
        this.messagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));
    }

    protected override async Task InitializeModelAsync(DataContext dc, CancellationToken ct)
    {
        // The model is looked up by both EntityId, used as the case id, and FormTaskId.
        var model = await new GetCaseFormTaskModelDataAction(fileManager) { CaseId = EntityId, FormTaskId = FormTaskId }.Execute(dc, ct);

        Model = model;

        // With no model the view closes and the reset check is skipped, so CanResetFormTask keeps
        // whatever value it had before.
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
            var task = await GetCaseFormTaskAsync(dc, ct);
            if (task == null) { return; }

            await Close(ct);
            // Completed tasks open read-only. The transition is created only when the form call
            // returns TaskStatus.Completed, not for any other status.
            if (await FormManager.ShowCaseFormTaskForm(dc, FormTaskId, task.IsCompleted ? FormDisplayType.ReadOnly : FormDisplayType.Editable, ct: ct) == TaskStatus.Completed)
            {
                // Sr is non-null here because GetCaseFormTaskAsync assigns it from the joined row
                // before returning the task.
                await caseActionManager.CreateTransitionAfterFormTaskCompletion(task.Sr!.Id, task.Id, ct);
            }
        }, ct);
    }

    protected override Task DoResetAsync(CancellationToken ct = default)
    {
        return DataActionExecutor.Run(async (dc, ct) =>
        {
            var model = await FormManager.GetCaseFormTaskFormModelAsync(dc, FormTaskId, false, ct: ct);
            if (model == null) { return; }

            var message = await messagePresenter.Present(await model.BaseEntity.GetResetConfirmationMessageAsync(dc, ct), true, AppResources.Reset, AppResources.Cancel, ct: ct);
            // A null presentation result, or a false answer from Cancel, ends the reset with
            // nothing changed.
            if (message is null || !await message.Result) { return; }
            // The status the task falls back to comes from the task itself. If ResetFormData
            // returns false, the view stays open.
            if (!await FormActionManager.ResetFormData(model, (await model.BaseEntity.GetTaskAsync(dc, ct)).GetStatusToResetTask(), ct)) { return; }
            await Close(ct);
        }, ct);
    }

    private async Task<SRFormTask?> GetCaseFormTaskAsync(DbContext dc, CancellationToken ct)
    {
        // These are inner joins, so a task whose Sr, state or contract row is missing yields no
        // row and the method returns null. The state is loaded with its Logicals.
        var data = await dc.Set<SRFormTask>()
            .Join(dc.Set<SR>(), srFormTask => srFormTask.SrId, sr => sr.Id, (srFormTask, sr) => new { FormTask = srFormTask, Sr = sr })
            .Join(dc.Set<SRState>().Include(it => it.Logicals), data => data.Sr.StateId, state => state.Id, (data, state) => new { data.FormTask, data.Sr, State = state })
            .Join(dc.Set<Contract>(), data => data.Sr.ContractId, contract => contract.Id, (data, contract) => new { data.FormTask, data.Sr, data.State, Contract = contract })
            .FirstOrDefaultAsync(it => it.FormTask.Id == FormTaskId, ct);

        if (data?.FormTask is null) return null;

        // The navigation properties are filled in by hand from the joined row, so callers can read
        // task.Sr.State and task.Sr.Contract without another query.
        data.FormTask.Sr = data.Sr;
        data.FormTask.Sr.State = data.State;
        data.FormTask.Sr.Contract = data.Contract;

        return data.FormTask;
    }

    private async Task<bool> GetCanResetFormTaskAsync(DbContext dc, CancellationToken ct)
    {
        var srFormTask = await GetCaseFormTaskAsync(dc, ct);
        if (srFormTask == null)
            return false;

        // A missing user for the contract throws instead of returning false.
        var user = await dc.GetUserForContractAsync(hasUserSession, srFormTask.Sr.Contract!.Id, ct) ?? throw new InvalidOperationException("user");
        if (!user.CanResetSrFormTask(srFormTask))
            return false;

        // Even with permission, a task whose status is Open cannot be reset.
        return srFormTask.Status != TaskStatus.Open;
    }
}
