using System.Collections.Immutable;
using System.Diagnostics;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;
using WTUpdate = LordaLin.Imms.Data.Entities.WTUpdate;

namespace LordaLin.Imms.Actions;

public sealed class CreateWorkTicketLocalAction(
    IHasUserSession hasUserSession,
    IFileManager fileManager
) : WorkTicketUpdateLocalAction<WTCreate, CreateWorkTicketSnapshot>(hasUserSession, fileManager)
{
    private const string TypeName = nameof(CreateWorkTicketLocalAction);
    private readonly ILogger logger = Logging.GetLogger<CreateWorkTicketLocalAction>();

    public WorkTicketUpdateModel Model { get; set; }
    public string WorkTicketUuid { get; set; }

    public override async Task<CreateWorkTicketSnapshot> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();

        // A null or incomplete model fails before any timing, logging or database work starts.
        if (Model is null || !Model.IsValidForCreation())
        {
            throw new InvalidOperationException("model");
        }

        var totalWatchStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var loadedUser = await LoadUserAsync(dc, ct);
        User user = loadedUser ?? throw new InvalidOperationException(nameof(user));
        // Local time, taken once and shared by every record created in this action, so all of them
        // carry the same timestamp.
        var date = DateTime.Now;

        var workTicket = await CreateWorkTicketAsync(dc, user, date, ct);
        var machine = await WorkTicketAction.GetWorkTicketMachineAsync(dc, workTicket, ct);

        var mapper = new DataMapper();
        var entity = mapper.Map<WT_MDTO>(workTicket);

        // Assigned users are preloaded in one batch before the per-user FindAsync calls in
        // AddWorkTicketAssignedUsersAsync.
        await PreloadAssignedUsersAsync(dc, Model.AssignedUsers.Items.GetIds().ToHashSet(), ct);
        await AddWorkTicketAssignedUsersAsync(dc, workTicket, ct);
        await AddWorkTicketFormTasksAsync(dc, workTicket, machine, user, date, ct);

        var workTicketUpdate = await CreateWorkTicketUpdateAsync(dc, workTicket, user, date, ct);

        // The mapper is reset before each child collection is mapped, so each collection starts
        // from a fresh mapper state rather than the one left by the ticket and earlier
        // collections.
        mapper.Reset();
        entity.Assigned = [..workTicket.Assigned.Map<WTAssignee_DTO>(mapper)];

        mapper.Reset();
        entity.FormTasks = [..workTicket.FormTasks.Map<WTFormTask_DTO>(mapper)];

        // SkipDependencies is set and a fresh ActionId is generated for each execution, so
        // re-running this action yields a different action id.
        var workTicketCreate = new WTCreate
        {
            ActionId = Guid.NewGuid().ToString(),
            SkipDependencies = true,
            Entity = entity
        };

        // Update records are saved before LastUpdate and LastStateUpdate are set, and the whole
        // graph is committed in the single SaveChangesAsync call that follows.
        await SaveUpdateRecordsAsync(dc, ct);
        workTicket.LastUpdate = workTicketUpdate;
        workTicket.LastStateUpdate = workTicketUpdate.StateUpdate;
        await dc.SaveChangesAsync(ct);

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

        return new CreateWorkTicketSnapshot
        {
            Action = workTicketCreate,
            Updates = UpdateRecords.Values.ToImmutableHashSet(),
            CaseId = Model.Case.Id
        };
    }

    private async Task<WT> CreateWorkTicketAsync(DbContext dc, User user, DateTime date, CancellationToken ct) =>
        TrackChanges(EntityUpdateType.Add, new WT
        {
            Uuid = WorkTicketUuid,
            Name = Model.Name,
            Created = Model.ReportedDate,
            CreatedBy = user,
            Updated = date,
            UpdatedBy = user,
            LastModified = date,
            Sr = await dc.FindAsync<SR>([Model.Case.Id], ct),
            Contract = await dc.FindAsync<Contract>([Model.Contract.Id], ct),
            Category = await dc.FindAsync<SRCategory>([Model.Category.Id], ct),
            Priority = await dc.FindAsync<Priority>([Model.Priority.Id], ct),
            State = await dc.FindAsync<WTState>([Model.State.Id], ct),
            Location = Model.Location != null ? await dc.FindAsync<Location>([Model.Location.Id], ct) : null,
            Scheduled = Model.ScheduledDateInTimeZone,
            Due = Model.DueDate,
            Estimated = Model.EstimatedTimeMinutes,
            Description = Model.Description
        });

    private async Task AddWorkTicketAssignedUsersAsync(DbContext dc, WT workTicket, CancellationToken ct)
    {
        var assignedUsers = new List<WTAssignee>(Model.AssignedUsers.Items.Count());

        foreach (var user in Model.AssignedUsers.Items)
        {
            assignedUsers.Add(new WTAssignee
            {
                Wt = workTicket,
                User = await dc.FindAsync<User>([user.Id], ct)
            });
        }

        workTicket.Assigned = assignedUsers.Select(record => TrackChanges(EntityUpdateType.Add, record)).ToObservableHashSet();
    }

    private async Task AddWorkTicketFormTasksAsync(
        DbContext dc,
        WT workTicket,
        WTStateMachine machine,
        User user,
        DateTime date,
        CancellationToken ct)
    {
        var taskSetTemplate = await WorkTicketAction.GetFormTaskSetTemplateAsync(dc, workTicket, machine, DataEntityExtensions.ChangeTrackingType.Tracking, ct);
        // A ticket whose template lookup finds nothing still gets an empty FormTasks collection
        // instead of null, so the later mapping can enumerate it.
        if (taskSetTemplate == null)
        {
            workTicket.FormTasks = [];
            return;
        }

        // Only non-optional links that carry a template become form tasks. The tasks from all
        // entity states in the set are flattened into one list.
        var taskTemplateLinks = taskSetTemplate.EntityStates
            .SelectMany(stateLink => stateLink.TaskTemplates)
            .Where(templateLink => !templateLink.Optional && templateLink.TaskTemplate != null)
            .ToArray();

        // When no task qualifies, no task set is tracked, so an empty ticket gets no WTFormTaskSet
        // record.
        if (!taskTemplateLinks.Any())
        {
            workTicket.FormTasks = [];
            return;
        }

        var taskSet = TrackChanges(EntityUpdateType.Add, new WTFormTaskSet
        {
            TaskSetTemplate = taskSetTemplate
        });

        var taskTemplatesById = await LoadFormTaskTemplatesByIdAsync(
            dc,
            taskTemplateLinks.Select(it => it.TaskTemplate).GetIds().ToHashSet(),
            ct);

        workTicket.FormTasks = [.. taskTemplateLinks
            .Select(templateLink =>
            {
                // Every required link must resolve to a loaded template. Because the dictionary is
                // built from exactly these link ids, a miss means the template was not found in
                // the local store.
                if (!taskTemplatesById.TryGetValue(templateLink.TaskTemplate.Id, out var taskTemplate))
                {
                    throw new InvalidOperationException(nameof(taskTemplate));
                }

                return new WTFormTask
                {
                    Uuid = Guid.NewGuid().ToString(),
                    Status = TaskStatus.Open,
                    Name = taskTemplate.Name,
                    Color = taskTemplate.Color,
                    OrderNum = taskTemplate.OrderNum,
                    Form = taskTemplate.Form,
                    Created = date,
                    CreatedBy = user,
                    TaskTemplate = taskTemplate,
                    TaskSet = taskSet,
                    Wt = workTicket
                };
            })
            .Select(record => TrackChanges(EntityUpdateType.Add, record))];
    }

    private static Task<Dictionary<long, WTFormTaskTemplate>> LoadFormTaskTemplatesByIdAsync(
        DbContext dc,
        ICollection<long> taskTemplateLinkIds,
        CancellationToken ct)
    {
        // An empty id set returns an empty dictionary without querying the store.
        if (!taskTemplateLinkIds.Any())
        {
            return Task.FromResult(new Dictionary<long, WTFormTaskTemplate>());
        }

        // Form is included because each new task copies taskTemplate.Form.
        return dc.Set<WTFormTaskTemplate>()
            .Where(it => taskTemplateLinkIds.Contains(it.Id))
            .Include(it => it.Form)
            .ToDictionaryAsync(it => it.Id, ct);
    }

    private async Task<WTUpdate> CreateWorkTicketUpdateAsync(DbContext dc, WT workTicket, User user, DateTime date, CancellationToken ct)
    {
        var update = new WTUpdate
        {
            Uuid = Guid.NewGuid().ToString(),
            EffectiveTime = date,
            Created = date,
            CreatedBy = user,
            LastModified = date,
            Wt = workTicket,
            StateUpdate = TrackChanges(EntityUpdateType.Add, new WTStateUpdateRecord
            {
                Wt = workTicket,
                State = workTicket.State,
                Transition = await GetInitialTransitionAsync(dc, workTicket.Contract.Id, workTicket.Category.Id, ct)
            })
        };

        var trackedUpdate = TrackChanges(EntityUpdateType.Add, update);
        // The state update refers back to its owning update. This link can only be set once both
        // tracked objects exist, so it comes after the tracking call.
        trackedUpdate.StateUpdate.Update = trackedUpdate;

        return trackedUpdate;
    }

    private static async Task<WTMachineTransition> GetInitialTransitionAsync(
        DbContext dc,
        long contractId,
        long categoryId,
        CancellationToken ct)
    {
        // The ticket's contract and category select the state machine link. The first match is
        // used, and if none exists the creation throws.
        WTStateMachine machine = await dc.Set<WTStateMachineLink>()
            .Include(it => it.Machine).ThenInclude(it => it.DefaultInitialState)
            .Where(it => it.ContractId == contractId && it.CategoryId == categoryId)
            .Select(it => it.Machine)
            .FirstOrDefaultAsync(ct)
            ?? throw new InvalidOperationException(nameof(machine));

        // The initial transition is the one in the machine with no source state whose target is
        // the machine's default initial state. FirstOrDefaultAsync returns null if no such
        // transition exists, and that null is stored on the state record as is.
        return await dc.Set<WTMachineTransition>()
            .Include(it => it.Target)
            .FirstOrDefaultAsync(it => it.Machine == machine && it.Source == null && it.Target == machine.DefaultInitialState, ct);
    }
}
