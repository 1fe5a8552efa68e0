/*
 * Provides the server side of a case form task update. It finds the task id among the snapshot's
 * recorded updates and reloads the task with its case, current form and form data. After a server
 * response it copies the server's Updated and LastModified values onto the local task and
 * synchronizes the form data, which it loads according to whether the action is a native or a PDF
 * submission. Rollback first calls the base rollback and then posts local update events so
 * listeners can refresh.
 */
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Utilities;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;

namespace LordaLin.Imms.Actions;

public abstract class CaseFormTaskUpdateServerAction<TServerAction, TSnapshot>
    : EntityUpdateServerAction<TSnapshot>
    where TServerAction : EntityEditAction<SRFormTask_DTO>
    where TSnapshot : CaseFormTaskUpdateSnapshot<TServerAction>
{
    protected CaseFormTaskUpdateServerAction(
        IFileManager fileManager,
        IEventBus eventBus,
        IHasUserSession hasUserSession,
        INetworkStatusMonitor networkStatusMonitor
    )
        : base(fileManager, eventBus, hasUserSession, networkStatusMonitor) { }

    /// <summary>
    /// Takes the single Add or Update entry for an SRFormTask from the snapshot's updates. For
    /// example, an Update for task 7 next to an entry for another entity type yields 7. Single
    /// throws if there is no such entry or more than one.
    /// </summary>
    protected long GetCaseFormTaskId() =>
        Snapshot
            .Updates.Where(it =>
                it.UpdateType is EntityUpdateType.Add or EntityUpdateType.Update
                && it.EntityType == typeof(SRFormTask)
            )
            .Select(it => it.EntityId)
            .Single();

    protected Task<SRFormTask?> LoadCaseFormTaskAsync(
        DataContext dc,
        CancellationToken ct
    )
    {
        var id = GetCaseFormTaskId();

        return dc.Set<SRFormTask>()
            .Include(it => it.Sr)
            .Include(it => it.Form.Current)
            .Include(it => it.FormData)
            .FirstOrDefaultAsync(it => it.Id == id, ct);
    }

    /// <summary>
    /// A null SyncId means the task has no server record, so the exception asks for a rollback
    /// instead of sending an edit.
    /// </summary>
    protected static void ThrowIfTaskSyncIdMissing(SRFormTask task)
    {
        if (task.SyncId is null)
        {
            throw new ServerUpdateRollbackRequiredException(
                $"Case form task [Id: {task.Id}, UUID: {task.Uuid}] was not created on the server."
            );
        }
    }

    protected virtual async Task UpdateLocallySavedChanges(
        DataContext dc,
        HttpResult<MobileListResult<SRFormTask_DTO>> result,
        CancellationToken ct
    )
    {
        // Single throws unless the response holds exactly one DTO whose Uuid matches the action's
        // entity, which stops the method before any local change is made.
        var entityDto = result.Content.Data.Single(it => it.Uuid == Snapshot.Action.Entity.Uuid);
        var task = await LoadCaseFormTaskAsync(dc, ct);

        // If the task is no longer found locally, the server response is not applied.
        if (task is null)
        {
            return;
        }

        // Only the server's timestamps are copied onto the local task; its other fields keep their
        // local values.
        task.Updated = entityDto.Updated;
        task.LastModified = entityDto.LastModified;

        // Comes back null when the action is neither a native nor a PDF submission, and is passed
        // on as it is.
        var workFormData = await LoadWorkFormDataAsync(dc, ct);

        await SynchronizeWorkFormData(dc, workFormData, entityDto.FormData, ct);
    }

    private async Task<WorkFormData?> LoadWorkFormDataAsync(DbContext dc, CancellationToken ct)
    {
        switch (Snapshot.Action)
        {
            // Native and PDF submissions each search their own form data set by the Uuid of the
            // form data carried on the action.
            case SRFormTaskSubmitNative native:
                return await dc.Set<WorkFormNativeData>()
                    .FirstOrDefaultAsync(it => it.Uuid == native.FormData.Uuid, ct);

            case SRFormTaskSubmitPDF pdf:
                // PDF form data also loads its file.
                return await dc.Set<WorkFormPDFData>()
                    .Include(it => it.File)
                    .FirstOrDefaultAsync(it => it.Uuid == pdf.FormData.Uuid, ct);

            default:
                return null;
        }
    }

    public override async Task Rollback(DataContext dc, bool discarding = false, CancellationToken ct = default)
    {
        // The base rollback runs first, so no event is posted if it throws.
        await base.Rollback(dc, discarding, ct);

        // When the snapshot is a create snapshot, listeners receive an edit of the owning case and
        // a delete of the task.
        if (Snapshot is CreateCaseFormTaskSnapshot createSnapshot)
        {
            await EventBus.Post(
                new UpdatesCreatedEvent(
                    new UpdateActionData(
                        createSnapshot.CaseId,
                        UpdateActionType.Edit,
                        UpdateActionObject.Case,
                        UpdateActionKind.Local
                    ),
                    new UpdateActionData(
                        GetCaseFormTaskId(),
                        UpdateActionType.Delete,
                        UpdateActionObject.CaseFormTask,
                        UpdateActionKind.Local
                    )
                )
            );
        }
        else
        {
            // Any other snapshot reports only an edit of the task itself.
            await EventBus.Post(
                new UpdatesCreatedEvent(
                    new UpdateActionData(
                        GetCaseFormTaskId(),
                        UpdateActionType.Edit,
                        UpdateActionObject.CaseFormTask,
                        UpdateActionKind.Local
                    )
                )
            );
        }
    }
}
