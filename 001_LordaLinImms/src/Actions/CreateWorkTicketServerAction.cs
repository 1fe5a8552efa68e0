/*
 * Sends a queued work ticket create to the server and writes the server's ids back into the local
 * database. Before sending, CommitUpdates fills in the case reference from the local case's SyncId
 * when the request still holds 0 for it. After the reply, it reloads the ticket inside a
 * transaction and copies the server id, status, creation time and number. ProcessResultEntityAsync
 * and ProcessFormTasks apply the rest, and then it saves and commits. Only after the commit does
 * it record a refresh timestamp and post an UpdatesCreatedEvent.
 */
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using System.Text.Json;
using System.Text.Json.Serialization;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;
using System.Net.Http;

#nullable enable

namespace LordaLin.Imms.Actions;

public sealed class CreateWorkTicketServerAction(
    IFileManager fileManager,
    IEventBus eventBus,
    LordaLin.Imms.Models.IHasUserSession hasUserSession,
    INetworkStatusMonitor networkStatusMonitor
) : WorkTicketCreateServerAction<WTCreate, CreateWorkTicketSnapshot>(
    fileManager,
    eventBus,
    hasUserSession,
    networkStatusMonitor
)
{
    protected override async Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        var actionWorkTicketMdto = Snapshot.Action;

        // An id of 0 means the request was built while the case had no server id. For example, a
        // case stored locally as Id 12 with SyncId 4051 turns Sr.Id from 0 into 4051 here.
        if (actionWorkTicketMdto.Entity.Sr.Id == 0L)
        {
            var caseWorkTicket = await LoadEntityAsync(dc, ct);
            var requestCase = await LoadCaseAsync(dc, caseWorkTicket.Sr.Id, ct)
                              ?? throw new InvalidOperationException("case");

            // Without a SyncId the case does not exist on the server, so the ticket cannot
            // reference it and the commit stops.
            if (!requestCase.SyncId.HasValue)
            {
                Logger.LogInformation("A case [ID: {Id}, UUID: {Uuid}] has no SyncId", requestCase.Id,
                    requestCase.Uuid);

                throw new InvalidOperationException(AppResources.CaseCreationOnTheServerFailed);
            }

            actionWorkTicketMdto.Entity.Sr.Id = requestCase.SyncId.Value;
        }

        var result = await client.WT.Create(Snapshot.Action, ct);

        Logger.LogInformation("Work Ticket creation [ID: {Id}, UUID: {Uuid}]: starting save transaction",
            Snapshot.GetEntityId(typeof(WT)), Snapshot.Action.Entity.Uuid);

        await using var tx = await dc.BeginTransactionAsync(ct);

        // Clears the entities tracked during the earlier load, so the ticket is read fresh inside
        // the transaction.
        dc.ChangeTracker.Clear();

        var workTicket = await LoadEntityAsync(dc, ct);

        if (workTicket is null)
        {
            // The ticket was removed locally in the meantime; the transaction is disposed without
            // a commit and no event is posted.
            return;
        }

        // Single throws unless the reply holds exactly one ticket.
        var workTicketMdto = result.Content.Data.Single();

        workTicket.SyncId = workTicketMdto.Id;
        workTicket.SyncStatus = DataSyncStatus.Synchronized;
        workTicket.Created = workTicketMdto.Created;
        workTicket.Number = workTicketMdto.Number;

        Logger.LogInformation("Work Ticket creation [ID: {Id}, UUID: {Uuid}, SyncID: {SyncId}]: setting SyncId ",
            workTicket.Id, workTicket.Uuid, workTicket.SyncId);

        await ProcessResultEntityAsync(dc, workTicketMdto, ct);
        await ProcessFormTasks(dc, workTicketMdto, actionWorkTicketMdto.Entity, ct);

        await dc.SaveChangesAsync(ct);

        await tx.CommitAsync(ct);

        Logger.LogInformation("Work Ticket creation [ID: {Id}, UUID: {Uuid}]: transaction commited", workTicket.Id,
            workTicket.Uuid);

#pragma warning disable CA1416
        Utilities.DetailsRefreshTimestampStore.StoreCreatedWorkTicketRefreshTimestamp(HasUserSession, workTicket.SyncId, DateTime.Now);
#pragma warning restore CA1416

        await EventBus.Post(
            new Models.UpdatesCreatedEvent(
                new UpdateActionData(workTicket.Id, UpdateActionType.Create, UpdateActionObject.WorkTicket,
                    UpdateActionKind.Server, null)));
    }

    protected override HttpRequestMessage GetHttpRequestForLogging(ImmsClient client)
    {
        return client.WT.NewCreateRequest(Snapshot.Action);
    }

    /// <summary>
    /// SingleAsync throws InvalidOperationException when no case, or more than one case, has this
    /// id.
    /// </summary>
    private static Task<SR> LoadCaseAsync(DbContext dc, long caseId, CancellationToken ct)
    {
        return dc.Set<SR>()
            .SingleAsync(it => it.Id == caseId, ct);
    }

    /// <summary>
    /// Stamps server SyncIds onto local form tasks matched by Uuid, and writes one diagnostic entry
    /// when tasks go missing.
    /// </summary>
    private async Task ProcessFormTasks(DbContext dc, WT_MDTO workTicketMdto, WT_MDTO actionWorkTicketMdto,
        CancellationToken ct)
    {
        if (workTicketMdto.FormTasks is null)
        {
            Logging.GetLogger(GetType()).LogInformation("Work Ticket {SyncId}: no form tasks found", workTicketMdto.Id);

            return;
        }

        // Logging is forced when the request carried form tasks but the reply lists none. A null
        // request list counts as none, because the lifted comparison yields false. For example, 2
        // tasks sent and 0 returned set this to true, and the loop below does nothing.
        var shouldLog = actionWorkTicketMdto.FormTasks?.Count > 0 && workTicketMdto.FormTasks.Count == 0;

        var formTaskUuids = workTicketMdto.FormTasks.Select(it => it.Uuid);

        var formTaskLocalEntities = await dc.Set<WTFormTask>()
            .Include(it => it.TaskTemplate)
            .Where(it => formTaskUuids.Contains(it.Uuid))
            .ToListAsync(ct);

        // Override local WTFormTasks with server-assigned SyncIds
        foreach (var formTaskDto in workTicketMdto.FormTasks)
        {
            var entity = formTaskLocalEntities.FirstOrDefault(it => it.Uuid == formTaskDto.Uuid);

            if (entity is null)
            {
                Logging.GetLogger(GetType()).LogInformation(
                    "Work Ticket {SyncId}: A task with {Uuid} was not found",
                    workTicketMdto.Id,
                    formTaskDto.Uuid
                );

                // A server task with no local match also triggers the summary entry below.
                shouldLog = true;

                continue;
            }

            entity.SyncId = formTaskDto.Id;
            entity.SyncStatus = DataSyncStatus.Synchronized;

            // The template id is copied only when both the reply and the local task carry a
            // template.
            if (formTaskDto.TaskTemplate is not null && entity.TaskTemplate is not null)
            {
                entity.TaskTemplate.SyncId = formTaskDto.TaskTemplate.Id;
                entity.TaskTemplate.SyncStatus = DataSyncStatus.Synchronized;
            }
        }

        if (!shouldLog)
        {
            return;
        }

        // Only the Uuid and Id of each entry are serialized, which keeps the log entry small; a
        // null list serializes as null.
        var actionFormTaskPairs = actionWorkTicketMdto.FormTasks?
            .Select(it => new { Uuid = it.Uuid, Id = it.Id });

        var resultFormTaskPairs = workTicketMdto.FormTasks?
            .Select(it => new { Uuid = it.Uuid, Id = it.Id });

        var localFormTaskPairs = formTaskLocalEntities
            .Select(it => new { Uuid = it.Uuid, Id = it.Id });

        var serializerOptions = new JsonSerializerOptions { ReferenceHandler = ReferenceHandler.IgnoreCycles };

        Logger.LogInformation(
            """
            Work Ticket form tasks were not found [ ActionFormTasks: {ActionFormTasks}, ResultFormTasks: {ResultFormTasks}, LocalFormTasks: {LocalFormTasks} ]
            """,
            JsonSerializer.Serialize(actionFormTaskPairs, serializerOptions),
            JsonSerializer.Serialize(resultFormTaskPairs, serializerOptions),
            JsonSerializer.Serialize(localFormTaskPairs, serializerOptions)
        );
    }
}
