/*
 * Lets the user start an optional form task on one case, identified by EntityId. SetIsTaskCreation
 * loads the case with its contract, finds the session user for that contract and sets
 * IsTaskCreationEnabled from the user's permission on the case. DoCreateTaskAsync takes the
 * selected template model, closes this view and hands the case id, model Id and SetTemplateId to
 * the case action manager.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.ViewModels;

public sealed class CaseOptionalTasksViewModel : BaseOptionalTasksViewModel
{
    private readonly ICaseActionManager caseActionManager;

    public CaseOptionalTasksViewModel(IHasUserSession hasUserSession, IDataActionExecutor dataActionExecutor, IViewModelNavigator navigator,
        ICaseActionManager caseActionManager, IAnalyticsManager analyticsManager)
        : base(hasUserSession, dataActionExecutor, navigator, analyticsManager)
    {
        this.caseActionManager = caseActionManager ?? throw new ArgumentNullException(nameof(caseActionManager));
    }

    protected override async Task SetIsTaskCreation(DbContext dc, CancellationToken ct = default)
    {
        var @case = await GetCaseAsync(dc, ct);
        // When no case matches EntityId, IsTaskCreationEnabled keeps whatever value it already
        // had.
        if (@case is null)
            return;

        // A missing user for the case's contract is treated as an error and throws; it does not
        // just disable task creation.
        var user = await dc.GetUserForContractAsync(HasUserSession, @case.Contract.Id, ct) ?? throw new InvalidOperationException("user");
        IsTaskCreationEnabled = user.CanCreateSrFormTask(@case);
    }

    protected override async Task DoCreateTaskAsync(CancellationToken ct = default)
    {
        var model = await GetSelectedModelAsync(ct);
        if (model is null)
            return;

        // The view closes before the task is created, so creation runs once this view model is no
        // longer shown.
        await Navigator.Close(this, null, ct);
        await caseActionManager.CreateFormTask(EntityId, model.Id, model.SetTemplateId, ct);
    }

    private async Task<SR?> GetCaseAsync(DbContext dc, CancellationToken ct)
    {
        // The contract is joined in because SetIsTaskCreation reads @case.Contract.Id. The query
        // is read-only: nothing is tracked, but identity resolution still applies.
        var result = await dc.Set<SR>()
            .Include(it => it.Assigned)
            .Where(it => it.Id == EntityId)
            .Join(dc.Set<Contract>(), sr => sr.ContractId, contract => contract.Id, (sr, contract) => new { Sr = sr, Contract = contract })
            .AsNoTrackingWithIdentityResolution()
            .FirstOrDefaultAsync(ct);

        return result?.Sr;
    }
}
