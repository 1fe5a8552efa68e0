/*
 * Opens the form of one PM task and offers its form data to similar PM tasks on the same SR.
 * DisplayFormForPmTask checks the task through GetPmTaskAsync and gathers sibling tasks with
 * BuildRemainingPmTasksAsync. It then hands the list, with the requested task first, to
 * DisplayRevisionFormAsync with isPmTask set, so any copy reads the PM result.
 */
namespace LordaLin.Imms.Utilities;

public sealed partial class BulkActionFormManager
{
    public async Task<TaskStatus?> DisplayFormForPmTask(DataContext dc, long id, FormDisplayType formDisplayType = FormDisplayType.Editable, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc, nameof(dc));
        ct.ThrowIfCancellationRequested();

        var taskDeviceTuple = await GetPmTaskAsync(dc, id, ct);
        // A null task also occurs when its device is missing or flagged as reference data, because
        // GetPmTaskAsync then returns both values as null.
        if (taskDeviceTuple.pmTask == null)
        {
            await messagePresenter.Present(AppConstants.Strings.UnableToRetrieveFullTaskInformationPleaseSyncApplication, ct: ct);
            return null;
        }
        if (taskDeviceTuple.pmTask.FormRevision == null)
        {
            await messagePresenter.Present(AppConstants.Strings.UnableToFindCurrentFormRevisionPleaseSyncApplication, ct: ct);
            return null;
        }
        if (!taskDeviceTuple.pmTask.FormRevision.HasFullRecordData())
        {
            await navigator.NavigateMessage($"{AppResources.FollowingFormRevisionsAreNotDownloadedColon} {taskDeviceTuple.pmTask.Form?.Name}. {AppResources.IfTheProblemRemainsPleaseSyncTheApplication}", ct: ct);
            return null;
        }

        var taskModels = await BuildRemainingPmTasksAsync(dc, taskDeviceTuple.pmTask, ct);
        // The requested task goes first so that its form is the one shown; the device is non-null
        // here because GetPmTaskAsync returns a task only together with its device.
        taskModels.Insert(0, new TaskModel
        {
            Task = taskDeviceTuple.pmTask,
            Entity = BaseBulkActionModel.EntityModel.ToEntityModel(taskDeviceTuple.device!)
        });
        return await DisplayRevisionFormAsync(dc, taskDeviceTuple.pmTask.FormRevision, AppResources.TheBelowTasksCanBeBulkUpdated, taskModels, true, formDisplayType, ct: ct);
    }

    private static async Task<IList<TaskModel>> BuildRemainingPmTasksAsync(DbContext dc, PMTask task, CancellationToken ct)
    {
        // Only Open or InProgress tasks get siblings; any other status yields an empty list, so
        // only the one form is shown.
        if (task.Status is not (TaskStatus.Open or TaskStatus.InProgress))
        {
            return [];
        }

        var deviceType = await dc.Set<Device>()
                .Where(it => it.Id == task.DeviceId)
                .Select(it => it.Type)
                .FirstOrDefaultAsync(ct);
        if (deviceType == null || task.Form == null)
        {
            return [];
        }

        // Siblings share the SR, device type, form and status, and the task itself is excluded; an
        // Open task on an SR with three same-type devices, each holding one Open task of that
        // form, yields two siblings.
        var query = dc.Set<PMTask>()
            .Include(it => it.Form.Current.Form)
            .Include(it => it.FormData.Revision.Form)
            .Join(dc.Set<Device>(),
                pmTask => pmTask.DeviceId,
                device => device.Id,
                (pmTask, device) => new
                {
                    pmTask,
                    device
                })
            .Where(it => it.pmTask.SrId == task.SrId
                && it.device.TypeId == deviceType.Id
                && it.pmTask.Id != task.Id
                && it.pmTask.FormId == task.FormId
                && it.pmTask.Status == task.Status);

        // InProgress siblings must also have the same saved revision and the same saver, so only
        // forms at the same stage are grouped; without a loaded revision or saver no siblings are
        // returned.
        if (task.Status == TaskStatus.InProgress)
        {
            if (task.FormRevision == null || task.FormSavedBy == null)
            {
                return [];
            }
            query = query.Where(it => it.pmTask.FormData.RevisionId == task.FormData!.RevisionId
                && it.pmTask.FormSavedById == task.FormSavedById);
        }

        return (await query
                .AsNoTrackingWithIdentityResolution()
                .ToListAsync(ct))
            .Select(it => new TaskModel
            {
                Task = it.pmTask,
                Entity = BaseBulkActionModel.EntityModel.ToEntityModel(it.device)
            })
            .ToList();
    }

    private static async Task<(PMTask? pmTask, Device? device)> GetPmTaskAsync(DbContext dc, long id, CancellationToken ct)
    {
        var pmTask = await dc.Set<PMTask>()
            .Include(it => it.Form.Current.Form)
            .Include(it => it.FormData.Revision.Form)
            .Include(it => it.FormSavedBy)
            .Include(it => it.Sr)
            .AsNoTracking()
            .FirstOrDefaultAsync(it => it.Id == id, ct);
        if (pmTask == null)
        {
            return (null, null);
        }

        // The device query excludes rows flagged IsReference, and such a device makes the whole
        // result empty.
        var device = await dc.Set<Device>()
            .FirstOrDefaultAsync(it => it.Id == pmTask.DeviceId && !it.SyncStatus.HasFlag(DataSyncStatus.IsReference), ct);
        return device != null
            ? (pmTask, device)
            : (null, null);
    }
}
