/*
 * Writes torque values into a device's custom fields for a task, or clears those fields, and
 * reports progress through a ProgressContext.
 */
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities
{
    public interface IBteTorqueCustomFieldWriter
    {
        Task WriteAsync(long taskId, long deviceId, ViewModels.ProgressContext progressContext, CancellationToken ct = default);
        Task ClearTorqueFieldsAsync(long taskId, long deviceId, ViewModels.ProgressContext progressContext, CancellationToken ct = default);
    }
}
