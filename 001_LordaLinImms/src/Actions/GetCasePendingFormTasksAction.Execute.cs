/*
 * Builds the list of pending form tasks for the current case, grouped by the workflow states the
 * current user can move the case to. It loads the case, its state machine, the user's allowed
 * transitions, the template-to-state links and the case's incomplete form tasks. It then keeps
 * only transition targets that host one of those tasks and turns them into workflow models.
 * Optional tasks, if any, are added as a final group.
 */
using System.Diagnostics;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

public sealed class GetCasePendingFormTasksAction : CaseAction, IDataAction<List<WorkflowListModel>>
{
    private readonly ILogger logger = Logging.GetLogger<GetCasePendingFormTasksAction>();

    private const string TypeName = nameof(GetCasePendingFormTasksAction);

    public GetCasePendingFormTasksAction(IFileManager fileManager)
        : base(fileManager) { }

    public async Task<List<WorkflowListModel>> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();
        var now = Stopwatch.GetTimestamp();

        logger.LogInformation("Executing {TypeName} ...", TypeName);
        var @case = await GetCaseAsync(dc, ct);

        // A missing case or a case without a contract returns an empty list rather than failing.
        if (@case?.Contract is null)
        {
            return [];
        }

        // The user must resolve for the case's contract; otherwise nothing is shown.
        if (await UserQueries.GetUserForSyncIdContractAsync(dc, UserId, @case.Contract.Id, ct) is not { } user)
        {
            return [];
        }

        var machine = await GetCaseMachineAsync(dc, @case, ct);
        var transitions = await GetAllowedTransitionsAsync(dc, @case, user, machine, ct);
        var taskTemplateStates = await GetFormTaskSetTaskTemplateLinksAsync(dc, @case, machine, ct);
        // Loads only this case's tasks that are not completed, read-only, with identity resolution
        // so shared related entities come back as single instances.
        var formTasks = await dc.Set<SRFormTask>().GetDetails()
            .Where(it => it.SrId == @case.Id && it.Status != Client.TaskStatus.Completed)
            .AsNoTrackingWithIdentityResolution().ToListAsync(ct);
        var taskTemplateIds = formTasks.Select(it => it.TaskTemplate?.Id).ToHashSet();
        // Maps the pending tasks' templates to the scope states of their task-set links, dropping
        // links without a scope state.
        var formTaskScopeStateIds = taskTemplateStates
            .Where(it => taskTemplateIds.Contains(it.TaskTemplate?.Id))
            .Select(it => it.TaskSetEntityState?.ScopeState?.Id).Where(it => it.HasValue).ToHashSet();
        // Keeps transition targets that host a pending task: with targets A and B where only B
        // does, only B gets a group.
        var states = transitions.Select(it => it.Target).Where(it => formTaskScopeStateIds.Contains(it.Id)).ToList();
        var workflowModels = states.GetWorkflowModels([], formTasks, taskTemplateStates, transitions, [],
            prefix: AppResources.FormsFor).ToList();
        var formTasksTemplate = await GetFormTaskSetTemplateAsync(dc, @case, machine, DataEntityExtensions.ChangeTrackingType.NoTrackingWithIdentityResolution, ct);
        var optionalTasks = (await GetOptionalTasksAsync(dc, formTasks, transitions.Select(it => it.Target), formTasksTemplate, ct)).ToList();

        // The extra entry is appended after the state groups and only when at least one optional
        // task exists.
        if (optionalTasks.Count > 0)
        {
            workflowModels.Add(new WorkflowListModel
            {
                OptionalTasks = optionalTasks,
                Activity = AppResources.OptionalTasks
            });
        }

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, now.GetElapsedTime());

        return workflowModels;
    }

    protected override bool ShouldAllowUnlimitedRepeating(ImmsTaskTemplate taskTemplate) => taskTemplate.AllowsUnlimitedRepeating();
}
