/*
 * Reloadable holder for one TaskModel, raising change notification when replaced.
 */
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models
{
    public sealed partial class DeviceNextDueMaintenanceTaskModel : BaseShouldReloadModel
    {
        [Reactive] private TaskModel taskModel = default!;
    }
}
