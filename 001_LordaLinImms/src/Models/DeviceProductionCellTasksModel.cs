/*
 * Reloadable list of tasks; Default is one shared instance starting with an empty list.
 */
namespace LordaLin.Imms.Models
{
    public sealed class DeviceProductionCellTasksModel : BaseShouldReloadModel
    {
        public ICollection<TaskModel> Tasks { get; init; } = new List<TaskModel>();

        public static DeviceProductionCellTasksModel Default { get; } = new();
    }
}
