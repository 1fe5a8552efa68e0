/*
 * Queues the creation of a form task on a case. The local action loads the task template with its
 * form, the task set template and the link between them, and fails if any of them is missing or
 * the link has no SyncId. It then adds a local TaskSet and SRFormTask, maps the task to a DTO that
 * refers to the case only by server id, and saves the tracked records. The snapshot carries CaseId
 * so that the queued action depends on that case's own server update.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;
using System.Collections.Immutable;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;

namespace LordaLin.Imms.Actions;

public sealed class CreateCaseFormTaskSnapshot : CaseFormTaskUpdateSnapshot<SRFormTaskCreate>
{
    public override string Description => $"Create Case Form Task: {Action?.Entity?.Name} with ID: {Action?.Entity?.Id}";

    public long CaseId { get; set; }

    /// <summary>
    /// The base dependencies are copied into a set that uses
    /// ServerUpdateDependency.EqualityComparer, so an equal case dependency already listed there is
    /// not added twice. The reference is the local CaseId formatted with the invariant culture; for
    /// example, 42 becomes "42".
    /// </summary>
    public override ISet<IServerUpdateDependency> GetDependencies()
    {
        return new HashSet<IServerUpdateDependency>(base.GetDependencies(), ServerUpdateDependency.EqualityComparer)
        {
            new ServerUpdateDependency
            {
                Type = ServerUpdateDependencyType.Entity,
                Name = typeof(SR).GetFullName(true)!,
                Reference = CaseId.ToString(System.Globalization.CultureInfo.InvariantCulture)
            }
        };
    }
}

public sealed class CreateCaseFormTaskLocalAction(
    IHasUserSession hasUserSession,
    IFileManager fileManager)
    : CaseFormTaskUpdateLocalAction<SRFormTaskCreate, CreateCaseFormTaskSnapshot>(hasUserSession, fileManager)
{
    private const string TypeName = nameof(CreateCaseFormTaskLocalAction);
    private readonly ILogger logger = Logging.GetLogger<CreateCaseFormTaskLocalAction>();

    public long CaseId { get; set; }
    public long TaskTemplateId { get; set; }
    public long TaskSetTemplateId { get; set; }

    public override async Task<CreateCaseFormTaskSnapshot> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        var totalWatchStartTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var taskTemplate =
            (await dc.Set<SRFormTaskTemplate>()
                .Include(it => it.Form)!.ThenInclude(it => it.Current)
                .FirstOrDefaultAsync(it => it.Id == TaskTemplateId, ct))
            ?? throw new InvalidOperationException("taskTemplate");

        var taskSetTemplate =
            (await dc.Set<SRFormTaskSetTemplate>()
                .FirstOrDefaultAsync(it => it.Id == TaskSetTemplateId, ct))
            ?? throw new InvalidOperationException("taskSetTemplate");

        // The link is matched on both template ids through its task set entity state. Its SyncId
        // is required because the server action refers to the link only by that id, as a
        // reference-only DTO.
        var taskTemplateLink =
            (await dc.Set<TaskSetEntityStateTaskTemplateLink>()
                .FirstOrDefaultAsync(it => it.TaskTemplate!.Id == TaskTemplateId && it.TaskSetEntityState!.TaskSetTemplate!.Id == TaskSetTemplateId, ct))
            ?? throw new InvalidOperationException("taskTemplateLink");

        if (taskTemplateLink.SyncId == null)
        {
            throw new InvalidOperationException("taskTemplateLink.SyncId");
        }

        var taskTemplateLinkSyncId = taskTemplateLink.SyncId.Value;

        var @case =
            (await dc.Set<SR>().FirstOrDefaultAsync(it => it.Id == CaseId, ct))
            ?? throw new InvalidOperationException("case");

        var user =
            await LoadUserAsync(dc, ct)
            ?? throw new InvalidOperationException("user");

        var date = DateTime.Now;

        var mapper = new DataMapper();

        // The new task set has no server id yet. The server action later either gives it the
        // returned set id or removes it in favour of an existing local set.
        var taskSet = TrackChanges(EntityUpdateType.Add, new TaskSet
        {
            TaskSetTemplate = taskSetTemplate
        });

        var task = new SRFormTask();
        var entity = UpdateLocalEntity(task, @case, taskTemplate, user, date, mapper);

        var taskCreateAction = new SRFormTaskCreate
        {
            ActionId = Guid.NewGuid().ToString(),
            SkipDependencies = true,
            Entity = entity,
            TaskTemplateLink = new TaskSetEntityStateTaskTemplateLink_DTO
            {
                Id = taskTemplateLinkSyncId,
                ReferenceOnly = true
            }
        };

        // The task set and form are linked only after UpdateLocalEntity has mapped the task to its
        // DTO, so they were not yet on the task when it was mapped.
        task.TaskSet = taskSet;
        task.Form = taskTemplate.Form;

        await SaveUpdateRecordsAsync(dc, ct);

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName,
            StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

        return new CreateCaseFormTaskSnapshot
        {
            Action = taskCreateAction,
            Updates = UpdateRecords.Values.ToImmutableHashSet(),
            CaseId = CaseId
        };
    }

    /// <summary>
    /// Fills the new task from the template, case and user, tracks it as an add and maps it to the
    /// DTO sent to the server. The task gets a fresh Uuid, which the server action later uses to
    /// pick this task out of the reply.
    /// </summary>
    private SRFormTask_DTO UpdateLocalEntity(
        SRFormTask task,
        SR @case,
        TaskTemplate taskTemplate,
        User user,
        DateTime date,
        IMapper mapper)
    {
        task.Uuid = Guid.NewGuid().ToString();
        task.Name = taskTemplate.Name;
        task.Created = date;
        task.CreatedBy = user;
        task.Status = TaskStatus.Open;
        task.Sr = @case;
        task.TaskTemplate = taskTemplate;
        task.OrderNum = taskTemplate.OrderNum;
        task.Color = taskTemplate.Color;
        task.Description = taskTemplate.Description;

        TrackChanges(EntityUpdateType.Add, task);

        mapper.Reset();

        var dto = mapper.Map<SRFormTask_DTO>(task);
        // The mapped case is replaced by a reference-only DTO. If the case has no SyncId yet, the
        // id is 0 here; the server action overwrites it with the case's SyncId before sending.
        dto.Sr = new SR_DTO { Id = @case.SyncId.GetValueOrDefault(), ReferenceOnly = true };

        return dto;
    }
}
