/*
 * Builds a new work ticket form task locally and packages the matching server create request.
 * Execute expects WorkTicketId, TaskTemplateId and TaskSetTemplateId to be set first. It loads the
 * task template with its form, the task set template, the link between the two and the work
 * ticket, and throws InvalidOperationException when any of them is missing or the link has no
 * SyncId. It then creates a TaskSet and a WTFormTask, registers both as additions through
 * TrackChanges, saves those update records, and returns a snapshot holding the WTFormTaskCreate
 * action, the records and the work ticket id.
 */
using System.Diagnostics;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Client;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Collections.Immutable;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;

#nullable enable

namespace LordaLin.Imms.Actions;

public sealed class CreateWorkTicketFormTaskLocalAction(
	Models.IHasUserSession hasUserSession,
    IFileManager fileManager
) : WorkTicketFormTaskUpdateLocalAction<WTFormTaskCreate, CreateWorkTicketFormTaskSnapshot>(hasUserSession, fileManager)
{
	private const string TypeName = nameof(CreateWorkTicketFormTaskLocalAction);

	private readonly ILogger logger = Logging.GetLogger<CreateWorkTicketFormTaskLocalAction>();

	public long WorkTicketId { get; set; }

	public long TaskTemplateId { get; set; }

	public long TaskSetTemplateId { get; set; }

	public override async Task<CreateWorkTicketFormTaskSnapshot> Execute(DataContext dc, CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(dc);

		var totalWatchStartTimestamp = Stopwatch.GetTimestamp();

		logger.LogInformation("Executing {TypeName} ...", TypeName);

		var taskTemplate = await dc.Set<WTFormTaskTemplate>()
			.Include(it => it.Form)
			.ThenInclude(it => it.Current)
			.FirstOrDefaultAsync(it => it.Id == TaskTemplateId, ct)
			?? throw new InvalidOperationException("taskTemplate");

		var taskSetTemplate = await dc.Set<WTFormTaskSetTemplate>()
			.FirstOrDefaultAsync(it => it.Id == TaskSetTemplateId, ct)
			?? throw new InvalidOperationException("taskSetTemplate");

		var taskTemplateLink = await dc.Set<TaskSetEntityStateTaskTemplateLink>()
			.FirstOrDefaultAsync(it => it.TaskTemplate.Id == TaskTemplateId
									&& it.TaskSetEntityState.TaskSetTemplate.Id == TaskSetTemplateId,
							  ct)
			?? throw new InvalidOperationException("taskTemplateLink");

		// The create request names the link only by this server-side id, so a link without one
		// cannot be sent.
		if (taskTemplateLink.SyncId == null)
		{
			throw new InvalidOperationException($"{nameof(taskTemplateLink)}.{nameof(taskTemplateLink.SyncId)}");
		}

		var taskTemplateLinkSyncId = taskTemplateLink.SyncId.Value;

		var workTicket = await dc.Set<WT>()
			.FirstOrDefaultAsync(it => it.Id == WorkTicketId, ct)
			?? throw new InvalidOperationException("workTicket");

		var user = await LoadUserAsync(dc, ct)
			?? throw new InvalidOperationException("user");

		var date = DateTime.Now;

		var mapper = new DataMapper();

		var taskSet = TrackChanges(
						EntityUpdateType.Add,
						new TaskSet
						{
							TaskSetTemplate = taskSetTemplate,
						});

		var resultTask = new WTFormTask();

		// Mapping happens inside UpdateLocalEntity, before TaskSet and Form are assigned below, so
		// the DTO is built from the task before this method sets those two references.
		var workTicketScopedTaskDto = UpdateLocalEntity(resultTask, workTicket, taskTemplate, user, date, mapper);

		var taskCreateAction = new WTFormTaskCreate
		{
			ActionId = Guid.NewGuid().ToString(),
			SkipDependencies = true,
			Entity = workTicketScopedTaskDto,
			TaskTemplateLink = new TaskSetEntityStateTaskTemplateLink_DTO
			{
				Id = taskTemplateLinkSyncId,
				ReferenceOnly = true
			},
		};

		resultTask.TaskSet = taskSet;
		resultTask.Form = taskTemplate.Form;

		await SaveUpdateRecordsAsync(dc, ct);

		logger.LogInformation( "{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp) );

		return new CreateWorkTicketFormTaskSnapshot
		{
			Action = taskCreateAction,
			Updates = UpdateRecords.Values.ToImmutableHashSet(),
			WorkTicketId = WorkTicketId,
		};
	}

	private WTFormTask_DTO UpdateLocalEntity(
		WTFormTask task,
		WT workTicket,
		TaskTemplate taskTemplate,
		User user,
		DateTime date,
		IMapper mapper)
	{
		// The server action later uses this Uuid to pick this task's DTO out of the server's
		// reply.
		task.Uuid = Guid.NewGuid().ToString();
		task.Name = taskTemplate.Name;
		task.Created = date;
		task.CreatedBy = user;
		task.Status = Client.TaskStatus.Open;
		task.Wt = workTicket;
		task.TaskTemplate = taskTemplate;
		task.OrderNum = taskTemplate.OrderNum;
		task.Color = taskTemplate.Color;
		task.Description = taskTemplate.Description;

		_ = TrackChanges(EntityUpdateType.Add, task);

		mapper.Reset();

		var taskDto = mapper.Map<WTFormTask_DTO>(task);

		// The ticket is sent as a reference only. GetValueOrDefault gives 0 when the ticket has no
		// SyncId yet, and the server action overwrites this id with the ticket's SyncId before
		// sending.
		taskDto.Wt = new WT_DTO
		{
			Id = workTicket.SyncId.GetValueOrDefault(),
			ReferenceOnly = true,
		};

		return taskDto;
	}
}
