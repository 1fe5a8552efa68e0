namespace LordaLin.Imms.Utilities.DataLoader;

/// <summary>
///     Resolves the devices whose transitions a sustainment load fetches: those placed on a local
///     drawing that also have device tasks.
/// </summary>
public static class DeviceSyncIdsForDeviceOnDrawingsWithDeviceTasksResolver
{
    /// <summary>
    ///    Returns the sync ids of the synchronized devices that a drawing assembly places on a
    ///    drawing and that at least one device task names.
    /// </summary>
    /// <param name="dc">The data context to query.</param>
    /// <param name="ct">Cancellation token to handle task cancellation.</param>
    /// <returns>The device sync ids; empty when no device qualifies.</returns>
    public static Task<HashSet<long>> Resolve(DataContext dc, CancellationToken ct)
    {
        var deviceIdsOnDrawings = dc.Set<DrawingAssembly>()
            .Where(it => it.DrawingId != null && it.DeviceId != null)
            .Select(it => it.DeviceId);

        return dc.Set<DeviceTask>()
            .Where(it => it.DeviceId != null && deviceIdsOnDrawings.Contains(it.DeviceId))
            .Where(it => it.Device.SyncId != null)
            .Select(it => it.Device.SyncId.Value)
            .ToHashSetAsync(ct);
    }
}
