using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Base class for device task actions.
/// Provides common device task loading.
/// </summary>
public class DeviceTaskAction : DeviceAction
{
    public required long DeviceTaskId { get; init; }

    #region Helpers

    /// <summary>
    /// Gets the device task with related entities for transition evaluation.
    /// Cached with prolonged expiration.
    /// </summary>
    protected Task<DeviceTask?> GetDeviceTaskAsync(DbContext dc, CancellationToken ct)
    {
        // The cache key includes DeviceTaskId, so each task gets its own entry; a null result
        // (task not found) is cached under the same key too.
        return SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For(typeof(DeviceTaskAction), nameof(GetDeviceTaskAsync), DeviceTaskId),
            async entry =>
            {
                entry.WithProlongedExpiration();
                // No-tracking with identity resolution keeps the cached graph detached from this
                // context while shared related rows still resolve to one instance.
                return await dc.Set<DeviceTask>()
                    .AsNoTrackingWithIdentityResolution()
                    .Include(it => it.Device.Contracts).ThenInclude(it => it.Contract)
                    .Include(it => it.Sr.Assigned)
                    .Include(it => it.TaskTemplate.Permission)
                    .Include(it => it.TaskSet.TaskSetTemplate.EntityStates)
                    .FirstOrDefaultAsync(it => it.Id == DeviceTaskId, ct);
            });
    }

    #endregion
}
