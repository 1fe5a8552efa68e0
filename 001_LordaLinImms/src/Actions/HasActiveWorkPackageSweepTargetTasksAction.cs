/*
 * Checks whether any DeviceTask whose SrId equals WorkPackageId and whose DeviceId matches also
 * passes the WorkPackageAction.IsActiveTask filter, returning the database AnyAsync result.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Actions;

public sealed class HasActiveWorkPackageSweepTargetTasksAction
    : IDataAction<bool>
{
    public long WorkPackageId { get; init; }
    public long DeviceId { get; init; }

    public Task<bool> Execute(
        DataContext dc,
        CancellationToken ct = default
    )
    {
        ArgumentNullException.ThrowIfNull(dc);

        // Zero ids are rejected before querying, so an unset init property throws instead of
        // matching nothing.
        if (WorkPackageId == 0)
            throw new InvalidOperationException(nameof(WorkPackageId));

        if (DeviceId == 0)
            throw new InvalidOperationException(nameof(DeviceId));

        return dc
            .Set<DeviceTask>()
            .Where(it => it.SrId == WorkPackageId && it.DeviceId == DeviceId)
            .Where(WorkPackageAction.IsActiveTask<DeviceTask>())
            .AnyAsync(ct);
    }
}
