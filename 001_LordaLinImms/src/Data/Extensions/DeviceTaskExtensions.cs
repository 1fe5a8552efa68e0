/*
 * Query and entity helpers for device tasks. Three Include builders load related data of different
 * depth onto an IQueryable<DeviceTask> before it runs, and GetIncompleteDeviceTasks adds its own
 * includes, a device filter and an order. GetStates passes either a link list or a lookup keyed by
 * task set id and template id to GetStatesForTask. The two Can* checks combine a user permission
 * call with flags on the task.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;

namespace LordaLin.Imms.Data.Extensions;

public static class DeviceTaskExtensions
{
    /// <summary>
    /// Loads a deep graph: the form's current revision with its form, the data revision's form, the
    /// device's type, state and location, and each work-task link's location.
    /// </summary>
    public static IQueryable<DeviceTask> GetDeviceTaskDetails(this IQueryable<DeviceTask> query) =>
        query
            .Include(it => it.TaskTemplate.Permission)
            .Include(it => it.TaskSet.TaskSetTemplate.EntityStates)
            .Include(it => it.Sr.Contract.Calendar)
            .Include(it => it.Sr.Assigned)
            .Include(it => it.Sr.State.Logicals)
            .Include(it => it.Sr.Location)
            .Include(it => it.Wts)
                .ThenInclude(wt => wt.Wt.Location)
            .Include(it => it.Form.Current.Form)
            .Include(it => it.FormData.Revision.Form)
            .Include(it => it.FormImage.File)
            .Include(it => it.Device.Contracts)
                .ThenInclude(it => it.Contract)
            .Include(it => it.Device.Type)
            .Include(it => it.Device.State)
            .Include(it => it.Device.Location)
            .Include(it => it.Device)
            .Include(it => it.CompletedBy)
            .Include(it => it.UpdatedBy)
    ;

    /// <summary>
    /// Shallower than the detail graph: current form revisions and Wt links load without their form
    /// or location. Adds EavIncludes, the task's own Location, LastCompletionUpdate and CreatedBy.
    /// </summary>
    public static IQueryable<DeviceTask> GetDeviceTaskListDetails(this IQueryable<DeviceTask> query) =>
        query
            .Include(it => it.TaskTemplate.Permission)
            .Include(it => it.TaskTemplate.EavIncludes)
            .Include(it => it.Sr.State.Logicals)
            .Include(it => it.Sr.Contract)
            .Include(it => it.Sr.Assigned)
            .Include(it => it.Device.Contracts)
                .ThenInclude(it => it.Contract)
            .Include(it => it.Wts)
                .ThenInclude(wtl => wtl.Wt)
            .Include(it => it.Form.Current)
            .Include(it => it.FormData.Revision)
            .Include(it => it.FormImage.File)
            .Include(it => it.Location)
            .Include(it => it.LastCompletionUpdate)
            .Include(it => it.CompletedBy)
            .Include(it => it.UpdatedBy)
            .Include(it => it.CreatedBy)
    ;

    /// <summary>
    /// Eager-loads the device's custom field collections; only the choice and file fields also load
    /// their Value.
    /// </summary>
    public static IQueryable<DeviceTask> GetCustomFieldValues(this IQueryable<DeviceTask> query) =>
        query
            .Include(it => it.Device.StringFields)
            .Include(it => it.Device.ChoiceFields)
                .ThenInclude(it => it.Value)
            .Include(it => it.Device.FileFields)
                .ThenInclude(it => it.Value)
            .Include(it => it.Device.DoubleFields)
            .Include(it => it.Device.LongFields)
            .Include(it => it.Device.TimeFields);

    /// <summary>
    /// Entity States for this device task
    /// </summary>
    public static IEnumerable<Entities.EntityState> GetStates(
        this DeviceTask deviceTask,
        IEnumerable<TaskSetEntityStateTaskTemplateLink> taskSetTaskTemplateLinks) =>
        taskSetTaskTemplateLinks.GetStatesForTask(deviceTask);

    /// <summary>
    /// Entity States for this device task
    /// </summary>
    public static IEnumerable<Entities.EntityState> GetStates(
        this DeviceTask deviceTask,
        ILookup<(long? taskSetId, long? taskTemplateId), TaskSetEntityStateTaskTemplateLink> taskStateLookup) =>
        taskStateLookup.GetStatesForTask(deviceTask);

    /// <summary>
    /// The device must not be null, since its Id is read into the filter. Open tasks come back
    /// ordered by template OrderNum.
    /// </summary>
    public static IQueryable<DeviceTask> GetIncompleteDeviceTasks(
        this IQueryable<DeviceTask> query,
        Device device) =>
        query
            .Include(it => it.TaskTemplate.Permission)
            .Include(it => it.Device.Contracts)
                .ThenInclude(it => it.Contract)
            .Include(it => it.Sr.Assigned)
            .Include(it => it.TaskSet.TaskSetTemplate)
            .Where(it => it.DeviceId == device.Id)
            .GetOpenTasks()
            .OrderBy(it => it.TaskTemplate.OrderNum);

    /// <summary>
    /// All four parts must hold, and the user permission check runs first. A task with no form
    /// revision can be reset; one whose revision is of type PowerDb never can.
    /// </summary>
    public static bool CanBeReset(this DeviceTask deviceTask, User user) =>
        user.CanResetDeviceTask(deviceTask) &&
        deviceTask.IsStarted &&
        deviceTask.CanChangeStatus &&
        (deviceTask.FormRevision == null ||
         deviceTask.FormRevision.FormType() != WorkFormType.PowerDb);

    /// <summary>
    /// Unlike reset, this needs IsEditable rather than IsStarted and does not look at the form
    /// type.
    /// </summary>
    public static bool CanBeUpdated(this DeviceTask deviceTask, User user) =>
        user.CanUpdateDeviceTask(deviceTask) && deviceTask.IsEditable && deviceTask.CanChangeStatus;
}
