/*
 * Builds display rows for a task list, either from a loaded task with an optional device or from a
 * flat query row. Both constructors derive a location label, a device label with asset tag and,
 * only when resolveTaskDate is true, a labelled completed, saved or due date. They then pass
 * everything to one shared setter, so both paths fill the same properties.
 */
using System.Collections.Immutable;

namespace LordaLin.Imms.Models;

public class EntityTaskListModel
{
  /// <summary>
  /// Defaults to an empty ImmutableList, whose ICollection Add throws NotSupportedException, so
  /// rows have to be supplied by assigning a new collection.
  /// </summary>
  public ICollection<Model> TaskModels { get; set; } = ImmutableList<Model>.Empty;

  public bool HasMoreThanTenTasks { get; set; }

  public class Model: IEntityListModel
  {
    public Model(ImmsTask task, Device? device, bool resolveTaskDate = false)
    {
      ArgumentNullException.ThrowIfNull(task);

      // A device's location wins over the task's own. Name "Room 1" with description "North" gives
      // "Room 1 (North)". No location gives NotSet, but a location with neither name nor
      // description gives an empty string.
      var location = device?.Location ?? task.Location;
      var locationName = location != null 
                         ? (location.Name ?? string.Empty) + (location.Description != null ? " (" + location.Description + ")" : string.Empty) 
                         : AppResources.NotSet;
      DateTime? date = null;
      string? dateName = null;

      // Completed is checked before started, so a completed task always shows its completion date
      // even if it also counts as started.
      if (resolveTaskDate)
      {
        if (task.IsCompleted)
        {
          dateName = AppResources.CompletedColon;
          date = task.Completed;
        }
        else if (task.IsStarted)
        {
          dateName = AppResources.SavedColon;
          // PM tasks show when their form was saved; other started tasks show their last update.
          date = task is PMTask pMTask ? pMTask.FormSavedDate : task.Updated;
        }
        else
        {
          dateName = AppResources.DueColon;
          // The due date falls back from the task itself, to its work ticket, to its Sr, and is
          // null if none has one.
          date = task.DueDate ?? task.GetWorkTicket()?.Due ?? task.Sr?.DueDate;
        }
      }

      // With an asset tag this yields e.g. "Pump 3 (Tag: A12)"; without one, just the resolved
      // name, or null when there is no device.
      var deviceName = device?.Asset?.Tag != null
                         ? $"{device.ResolveName} ({AppResources.Tag}: {device.Asset?.Tag})"
                         : device?.ResolveName;

      InitializeProperties(
        task.Id, 
        task.Id, 
        task.SyncId, 
        task.Form?.Name ?? task.Name, 
        task.StatusName, 
        task.GetStatusArgbColor(), 
        deviceName,
        device?.State?.Name,
        (device?.State?.Color ?? 0).ToArgbColor(),
        task is PMTask,
        task.GetFormType(),
        locationName, 
        dateName);
      
      // Twelve-hour format with an AM/PM designator; an unresolved or null date becomes an empty
      // string.
      FormDateString = date?.ToString("MM/dd/yy hh:mm tt") ?? string.Empty;
    }

    public Model(EntityTaskListQueryModel model, bool resolveTaskDate = false)
    {
      ArgumentNullException.ThrowIfNull(model);

      // Unlike the task constructor, NotSet is used only when both name and description are null;
      // a description alone gives " (North)" with a leading space.
      var locationName = (model.LocationName != null || model.LocationDescription != null)
        ? ((model.LocationName ?? string.Empty) + (model.LocationDescription != null ? " (" + model.LocationDescription + ")" : string.Empty))
        : AppResources.NotSet;

      DateTime? date = null;
      string? dateName = null;
      if (resolveTaskDate)
      {
        if (model.IsTaskCompleted)
        {
          dateName = AppResources.CompletedColon;
          date = model.TaskCompleted;
        }
        else if (model.IsTaskStarted)
        {
          dateName = AppResources.SavedColon;
          date = model.IsPmTask ? model.TaskFormSavedDate : model.TaskUpdated;
        }
        else
        {
          dateName = AppResources.DueColon;
          date = model.TaskDueDate ?? model.TaskWtDueDate ?? model.TaskSrDueDate;
        }
      }

      var deviceName = model.DeviceAssetTag != null
                         ? $"{model.DeviceName} ({AppResources.Tag}: {model.DeviceAssetTag})"
                         : model.DeviceName;

      InitializeProperties(
        model.Id,
        model.TaskId,
        model.TaskSyncId,
        model.TaskName,
        model.TaskStatus.GetStatusName(),
        model.TaskStatus.GetStatusArgbColor(),
        deviceName,
        model.DeviceStatusName,
        model.DeviceStatusColor.ToArgbColor(),
        model.IsPmTask,
        QueryModelResolveWorkFormType(model),
        locationName,
        dateName
      );

      FormDateString = date?.ToString("MM/dd/yy hh:mm tt") ?? string.Empty;
    }

    private static WorkFormType QueryModelResolveWorkFormType(EntityTaskListQueryModel model)
    {
      // Without a form the type is None. A started task uses its form data's revision type and
      // falls back to the current revision; otherwise the current revision is used. Unrecognised
      // or null type names map to None.
      return model.HasForm 
              ? (model.IsTaskStarted ? model.FormDataRevisionType ?? model.CurrentRevisionType : model.CurrentRevisionType) switch
              {
                "WorkFormPDFRevision" => WorkFormType.Pdf,
                "WorkFormNativeRevision" => WorkFormType.Native,
                "WorkFormPowerDBRevision" => WorkFormType.PowerDb,
                _ => WorkFormType.None
              }
              : WorkFormType.None;
    }

    private void InitializeProperties(
      long id, long taskId, long? taskSyncId, string taskName, string taskStatus,
      int taskStatusArgbColor, string? deviceName, string? deviceStatusName, int deviceStatusArgbColor,
      bool isPmTask, WorkFormType formType, string locationName, string? taskDateName
    )
    {
      Id = id;
      TaskId = taskId;
      TaskSyncId = taskSyncId;
      TaskName = taskName;
      TaskStatus = taskStatus;
      TaskStatusArgbColor = taskStatusArgbColor;
      DeviceName = deviceName;
      DeviceStatusName = deviceStatusName;
      DeviceStatusArgbColor = deviceStatusArgbColor;
      IsPmTask = isPmTask;
      FormType = formType;
      LocationName = locationName;
      TaskDateName = taskDateName;
    }
    
    public WorkFormType FormType { get; private set; }
    public long Id { get; private set; }
    public long TaskId { get; private set; }
    public long? TaskSyncId { get; private set; }
    public string? DeviceName { get; private set; }
    public string TaskName { get; private set; }
    public string TaskStatus { get; private set; }
    public int TaskStatusArgbColor { get; private set; }
    public string? DeviceStatusName { get; private set; }
    public int DeviceStatusArgbColor { get; private set; }
    public string LocationName { get; private set; }
    public string? FormDateString { get; private set; }
    public string? TaskDateName { get; private set; }
    public bool IsPmTask { get; private set; }
  }
}
