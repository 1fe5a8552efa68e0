/*
 * Flat, init-only row of task, device, location and form-revision values, read by the query-based
 * constructor of EntityTaskListModel.Model to build a display row without loading entities.
 */
namespace LordaLin.Imms.Models;

public sealed class EntityTaskListQueryModel
{
  public long Id { get; init; }
  public long TaskId { get; init; }
  public long? TaskSyncId { get; init; }
  public string TaskName { get; init; } = null!;
  public DateTime? TaskCompleted { get; init; }
  public DateTime? TaskUpdated { get; init; }
  public DateTime? TaskDueDate { get; init; }
  /// <summary>
  /// Work ticket and Sr due dates serve, in that order, as fallbacks when TaskDueDate is null.
  /// </summary>
  public DateTime? TaskWtDueDate { get; init; }
  public DateTime? TaskSrDueDate { get; init; }
  public DateTime? TaskFormSavedDate { get; init; }
  public TaskStatus? TaskStatus { get; init; }
  public int TaskStatusColor { get; init; }
  public string? DeviceName { get; init; }
  public string? DeviceAssetTag { get; init; }
  public string? DeviceStatusName { get; init; }
  public int DeviceStatusColor { get; init; }
  public bool IsTaskStarted { get; init; }
  public bool IsTaskCompleted { get; init; }
  public bool IsPmTask { get; init; }
  public WorkFormType FormType { get; init; }
  public string LocationName { get; init; } = null!;
  public string? LocationDescription { get; init; }
  public bool HasForm { get; init; }
  /// <summary>
  /// Revision type names; FormDataRevisionType is preferred for started tasks.
  /// </summary>
  public string? CurrentRevisionType { get; init; }
  public string? FormDataRevisionType { get; init; }
}
