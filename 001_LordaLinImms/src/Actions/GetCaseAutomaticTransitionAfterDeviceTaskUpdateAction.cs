using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Action to calculate and retrieve an automatic state transition for a case after a device task is updated.
/// </summary>
public class GetCaseAutomaticTransitionAfterDeviceTaskUpdateAction : GetCaseAutomaticTransitionAction
{
    /// <inheritdoc />
    public GetCaseAutomaticTransitionAfterDeviceTaskUpdateAction(IFileManager fileManager)
        : base(fileManager, Logging.GetLogger<GetCaseAutomaticTransitionAfterDeviceTaskUpdateAction>())
    {
    }

    /// <inheritdoc />
    protected override async Task<ImmsTask?> GetTaskAsync(DbContext dc, CancellationToken ct)
    {
        // Only device tasks are looked up, so an id of another task kind returns null; the entity
        // is not tracked, so changes to it are not saved.
        return await dc.Set<DeviceTask>().AsNoTracking().FirstOrDefaultAsync(it => it.Id == this.TaskId, cancellationToken: ct);
    }
}
