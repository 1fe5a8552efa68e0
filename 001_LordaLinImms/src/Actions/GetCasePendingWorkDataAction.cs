using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using static LordaLin.Imms.Models.WorkflowListModel;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

public sealed class GetCasePendingWorkDataAction(IFileManager fileManager) : CaseAction(fileManager)
    , IDataAction<EntityPendingWorkModel>
{
    private const string TypeName = nameof(GetCasePendingWorkDataAction);

    private readonly Microsoft.Extensions.Logging.ILogger logger = Logging.GetLogger<GetCasePendingWorkDataAction>();

    public async Task<EntityPendingWorkModel?> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();
        
        // The timestamp covers the whole lookup, including the database round trips below.
        long totalWatchStartTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var @case = await GetCaseAsync(dc, ct);
        // A case without a contract cannot resolve the user, so there is nothing to report.
        if (@case?.Contract is null) return null;
        
        var user = await UserQueries.GetUserForSyncIdContractAsync(dc, UserId, @case.Contract.Id, ct);
        if (user is null) return null;

        var machine = await GetCaseMachineAsync(dc, @case, ct);
        // Transitions the machine allows are narrowed to those this user may start by hand.
        var transitions = (await GetAllowedTransitionsAsync(dc, @case, user, machine, ct))
            .Where(it => user.CanCreateUserInitiatedCaseTransition(@case, it))
            .ToList();
        var activeTransitions = await CaseTransitionUtils.GetActiveTransitionsAsync(dc, CaseId
            , transitions.GetIds(), ct);
        // Target states of the permitted transitions decide which optional tasks are offered.
        var targetStates = transitions.Select(it => it.Target).ToArray();

        var formTasks = await dc.Set<SRFormTask>()
            .GetDetails()
            .Where(it => it.SrId == @case.Id)
            .AsNoTrackingWithIdentityResolution()
            .ToListAsync(ct);
        var taskSetTemplate = await GetFormTaskSetTemplateAsync(dc, @case, machine,
            DataEntityExtensions.ChangeTrackingType.NoTrackingWithIdentityResolution, ct);
        // Without a task set template every incomplete form task counts as available; with one,
        // availability follows the permitted transitions.
        var availableFormTasks = taskSetTemplate is null
            ? formTasks.Where(it => it.Status != TaskStatus.Completed).ToArray()
            : formTasks.GetAvailableFormTasks(transitions, taskSetTemplate)
                .ToArray();
        
        var tasks = availableFormTasks
            .Select(it => it.ToTaskModel(true))
            .ToList();

        // Preventive-maintenance tasks are looked up only when no form task is open, so the two
        // lists never mix.
        if (tasks.Count == 0)
        {
            tasks = await GetPmTasksAsync(dc, user, @case.Id, ct);
        }

        if (machine is not null)
        {
            // Disabled, non-undo transitions out of the current state still unlock form tasks;
            // those tasks are offered but flagged as outside the workflow.
            var allowedDisabledTransitions = (await dc.Set<SRMachineTransition>()
                .Include(it => it.Permission)
                .AsNoTrackingWithIdentityResolution()
                .Where(it => it.MachineId == machine.Id
                    && it.SourceId == @case.StateId
                    && it.Disabled
                    && it.Undo == false)
                .ToArrayAsync(ct))
                .Where(it => user.CanCreateUserInitiatedCaseTransition(@case, it))
                .ToArray();
            // Tasks already gathered above are passed by id so they are not returned again among
            // the other tasks.
            var otherTasks = await CaseQueries.GetOtherTasksAsync(dc, CaseId, tasks.Select(it => it.Id).ToHashSet(), ct);
            var otherAvailableFormTasks = otherTasks
                .GetAvailableFormTasks(allowedDisabledTransitions, taskSetTemplate)
                .ToArray();
            if (otherAvailableFormTasks.Length > 0)
            {
                var otherPmTasks = otherAvailableFormTasks
                    .Select(it => it.ToTaskModel(true))
                    .ToArray();
                otherPmTasks.ForAll(it => it.NotInWorkflow = true);
                
                tasks.AddRange(otherPmTasks);
            }
        }

        // Transition models are built from the open form tasks and the transitions already active
        // on the case.
        var transitionModels = availableFormTasks.GetAvailableTransitionModels(activeTransitions, taskSetTemplate)
            .ToArray();
        
        var optionalTasks = await GetOptionalTasksAsync(dc, formTasks, targetStates, taskSetTemplate, ct);
        var result = new EntityPendingWorkModel
        {
            EntitySyncId = @case.SyncId
            , Tasks = tasks
            , Transitions = transitionModels
            , OptionalTasks = optionalTasks.ToArray()
            , CanCreateUpdate = user.CanCreateCaseUpdate(@case)
        };
        
        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}"
            , TypeName
            , StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
        
        return result;
    }

    /// <summary>
    /// Repetition follows the template's own unlimited-repeating setting.
    /// </summary>
    protected override bool ShouldAllowUnlimitedRepeating(ImmsTaskTemplate taskTemplate)
    {
        return taskTemplate.AllowsUnlimitedRepeating();
    }

    private static async Task<List<TaskModel>> GetPmTasksAsync(DbContext dc, User user, long caseId
        , CancellationToken ct)
    {
#if RAILWAY_OPERATION_COPY // other version: this data model has no Operation, OperationStatus or ExecuteTransaction_CaseWorkPendingFilesAction (the #else part keeps the same status and permission filter without the operation step)
        // Only operations whose status is below cancelled count as active; their type ids filter
        // the preventive-maintenance tasks.
        var activeOperationIds = (await dc.Set<Operation>()
            .Where(it => it.CaseId == caseId && it.StatusId < OperationStatus.CancelledId)
            .AsNoTrackingWithIdentityResolution()
            .ToArrayAsync(ct))
            .Select(it => it.TypeId)
            .ToHashSet();
#endif
        var allPmTasks = await CaseQueries.GetActivePmTasksWithSelectedContractIdsAsync(dc, caseId, ct);
#if RAILWAY_OPERATION_COPY
        // A task is kept only if its status can change and the user may update it under its active
        // contracts.
        var railwayTasks = ExecuteTransaction_CaseWorkPendingFilesAction.GetAvailablePmTasksFromList(activeOperationIds
                , allPmTasks.Where(it => it.Task.CanChangeStatus && user.CanUpdatePmTask(it.Task, it.ActiveContractIds)).ToArray())
            .Select(it => it.Task.ToTaskModel(true)).ToList();
        return railwayTasks;
#else
        return allPmTasks
            .Where(it => it.Task.CanChangeStatus && user.CanUpdatePmTask(it.Task, it.ActiveContractIds))
            .Select(it => it.Task.ToTaskModel(true))
            .ToList();
#endif
    }
}
