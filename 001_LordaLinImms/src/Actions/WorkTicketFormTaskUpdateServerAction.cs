/*
 * Handles the server side of a work ticket form task update. The task id comes from the single Add
 * or Update entry for a WTFormTask in the snapshot's updates. After the server answers,
 * UpdateLocallySavedChanges copies the server timestamps onto the local task and syncs the local
 * form data, which is native or PDF depending on the submit action. Rollback runs the base
 * rollback and then posts local update events so listeners refresh.
 */
#nullable disable
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Utilities;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;

namespace LordaLin.Imms.Actions;
public abstract class WorkTicketFormTaskUpdateServerAction<TServerAction, TSnapshot>(IFileManager fileManager,
    IEventBus eventBus, IHasUserSession hasUserSession, INetworkStatusMonitor networkStatusMonitor)
        : EntityUpdateServerAction<TSnapshot>(fileManager, eventBus, hasUserSession, networkStatusMonitor)
            where TServerAction : EntityEditAction<WTFormTask_DTO>
            where TSnapshot : WorkTicketFormTaskUpdateSnapshot<TServerAction>
{
    protected long GetWorkTicketFormTaskId()
    {
        // Single throws if the snapshot holds zero or more than one Add or Update for a
        // WTFormTask. Delete entries are ignored.
        return Snapshot.Updates
            .Where(it => it.UpdateType is EntityUpdateType.Add or EntityUpdateType.Update
                && it.EntityType == typeof(WTFormTask))
            .Select(it => it.EntityId)
            .Single();
    }

    /*
     * Methods
     */

    protected Task<WTFormTask> LoadWorkTicketFormTaskAsync(DataContext dc, CancellationToken ct)
    {
        var id = GetWorkTicketFormTaskId();

        // Unlike the local action, this load does not include the form data revision. It returns
        // null when no task has the id.
        return dc.Set<WTFormTask>()
            .Include(it => it.Wt)
            .Include(it => it.Form.Current)
            .Include(it => it.FormData)
            .FirstOrDefaultAsync(it => it.Id == id, ct);
    }

    protected static void ThrowIfTaskSyncIdMissing(WTFormTask task)
    {
        // A null SyncId means the task never reached the server, so the update is rolled back
        // rather than sent.
        if (task.SyncId == null)
        {
            throw new ServerUpdateRollbackRequiredException($"Work ticket form task " +
                $"[Id: {task.Id}, UUID: {task.Uuid}] was not created on the server.");
        }
    }

    protected virtual async Task UpdateLocallySavedChanges(DataContext dc, HttpResult<
        MobileListResult<WTFormTask_DTO>> result, CancellationToken ct)
    {
        // The response must hold exactly one DTO whose Uuid matches the action's entity; otherwise
        // Single throws.
        var entityDto = result.Content.Data.Single(it => it.Uuid == Snapshot.Action.Entity.Uuid);
        var task = await LoadWorkTicketFormTaskAsync(dc, ct);

        // If the task was deleted locally in the meantime, nothing is updated.
        if (task == null)
            return;

        // The local timestamps are replaced with the server's values.
        task.Updated = entityDto.Updated;
        task.LastModified = entityDto.LastModified;

        var workFormData = await LoadWorkFormDataAsync(dc, ct);

        await SynchronizeWorkFormData(dc, workFormData, entityDto.FormData, ct);
    }

    private async Task<WorkFormData> LoadWorkFormDataAsync(DbContext dc, CancellationToken ct)
    {
        // Form data is found by the Uuid of the form data on the submit action. A PDF submission
        // also loads its file.
        switch (Snapshot.Action)
        {
            case WTFormTaskSubmitNative nativeAction:
            {
                return await dc.Set<WorkFormNativeData>()
                    .FirstOrDefaultAsync(it => it.Uuid == nativeAction.FormData.Uuid, ct);
            }
            case WTFormTaskSubmitPDF pdfAction:
            {
                return await dc.Set<WorkFormPDFData>()
                    .Include(it => it.File)
                    .FirstOrDefaultAsync(it => it.Uuid == pdfAction.FormData.Uuid, ct);
            }
            default:
            {
                // Any action other than a native or PDF submit has no form data, and null is
                // passed on to SynchronizeWorkFormData.
                return null;
            }
        }
    }

    /*
     * Overrides
     */

    public override async Task Rollback(DataContext dc, bool discarding = false, CancellationToken ct = default)
    {
        // The base rollback runs first, so the events are posted only after it finishes.
        await base.Rollback(dc, discarding, ct);

        if (Snapshot is CreateWorkTicketFormTaskSnapshot snapshot)
        {
            // A rolled-back creation reports the parent work ticket as edited and the task as
            // deleted.
            await (EventBus.Post(new UpdatesCreatedEvent(
            [
                new(snapshot.WorkTicketId, UpdateActionType.Edit, UpdateActionObject.WorkTicket, UpdateActionKind.Local),
                new(GetWorkTicketFormTaskId(), UpdateActionType.Delete, UpdateActionObject.WorkTicketFormTask, UpdateActionKind.Local)
            ])));
        }
        else
        {
            await (EventBus.Post(new UpdatesCreatedEvent(
            [
                new(GetWorkTicketFormTaskId(), UpdateActionType.Edit, UpdateActionObject.WorkTicketFormTask, UpdateActionKind.Local),
            ])));
        }
    }
}
