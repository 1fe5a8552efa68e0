/*
 * Builds the workflow entries for a work ticket's incomplete form tasks that the user found for
 * UserId may move to. Execute loads the ticket, that user under the ticket's contract, the
 * ticket's machine, its allowed transitions and form task set links. It keeps only transition
 * targets whose scope state is linked to the template of a pending form task, then appends
 * optional tasks as one extra entry.
 */
namespace LordaLin.Imms.Actions;

public sealed class GetWorkTicketPendingFormTasksAction
    : WorkTicketAction, IDataAction<List<WorkflowListModel>>
{
    private const string TypeName = nameof(GetWorkTicketPendingFormTasksAction);

    private readonly ILogger logger = Logging.GetLogger<GetWorkTicketPendingFormTasksAction>();

    public async Task<List<WorkflowListModel>> Execute(DataContext dc,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        ct.ThrowIfCancellationRequested();

        var startTimestamp = Stopwatch.GetTimestamp();

        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var workTicket = await GetWorkTicketAsync(dc, ct);

        // A missing ticket or contract yields an empty list rather than an error.
        if (workTicket?.Contract == null)
        {
            return [];
        }

        var user = await UserQueries.GetUserForSyncIdContractAsync(dc, UserId,
            workTicket.Contract.Id, ct);

        if (user == null)
        {
            return [];
        }

        var workTicketMachine = await GetWorkTicketMachineAsync(dc, workTicket, ct);

        var allowedTransitions = await GetAllowedTransitionsAsync(dc, workTicket, user,
            workTicketMachine, ct);

        var formTaskSetTaskTemplateLinks = await GetFormTaskSetTaskTemplateLinksAsync(dc,
            workTicket, workTicketMachine, ct);

        // Completed tasks are left out; identity resolution makes shared related rows one instance
        // without tracking.
        var formTasks = await dc.Set<WTFormTask>().GetDetails()
            .Where(it => it.Wt.Id == workTicket.Id &&
                it.Status != TaskStatus.Completed)
            .AsNoTrackingWithIdentityResolution()
            .ToListAsync(ct);

        // Tasks without a template add null, which also matches links that have no template.
        var taskTemplateIds = formTasks.Select(it => it.TaskTemplate?.Id).ToHashSet();

        // For example, pending templates {5} and a link from template 5 to scope state 9 give {9}.
        var formTaskScopeStateIds = formTaskSetTaskTemplateLinks
            .Where(it => taskTemplateIds.Contains(it.TaskTemplate?.Id))
            .Select(it => it.TaskSetEntityState?.ScopeState?.Id).Where(it =>
                it.HasValue).ToHashSet();

        var options = allowedTransitions.Select(it => it.Target)
            .Where(it => formTaskScopeStateIds.Contains(it.Id)).ToList();

        var workFlowModels = options.GetWorkflowModels([], formTasks,
            formTaskSetTaskTemplateLinks, allowedTransitions, [],
            AppResources.FormsFor, false, false).ToList();

        var formTaskSetTemplate = await GetFormTaskSetTemplateAsync(dc, workTicket,
            workTicketMachine, DataEntityExtensions.ChangeTrackingType.NoTrackingWithIdentityResolution, ct);

        var optionalTasks = (await GetOptionalTasksAsync(dc, formTasks,
            allowedTransitions.Select(it => it.Target), formTaskSetTemplate, ct)).ToList();

        // The extra entry is added only when optional tasks exist.
        if (optionalTasks.Count != 0)
        {
            workFlowModels.Add(new WorkflowListModel
            {
                OptionalTasks = optionalTasks,
                Activity = AppResources.OptionalTasks
            });
        }

        // The early empty returns skip this timing log.
        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName,
            StopwatchUtils.GetElapsedTime(startTimestamp));

        return workFlowModels;
    }
}
