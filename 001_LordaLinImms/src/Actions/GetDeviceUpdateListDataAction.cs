/*
 * Builds the list of updates recorded for one device, together with a flag saying whether the
 * current user may create a new update. The user is looked up first and then the device. If either
 * is missing, an empty list with creation disabled comes back. Otherwise the device's updates are
 * read without tracking and projected to list models, and the flag comes from the user's rights
 * over the device's active contracts.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using DeviceUpdate = LordaLin.Imms.Data.Entities.DeviceUpdate;

namespace LordaLin.Imms.Actions;

public sealed class GetDeviceUpdateListDataAction : DeviceAction, IDataAction<DeviceUpdateListModel>
{
    private const string TypeName = nameof(GetDeviceUpdateListDataAction);

    /// <summary>
    /// Handed to each ToUpdateModel call inside the query projection.
    /// </summary>
    public IFileManager FileManager { get; set; }

    public async Task<DeviceUpdateListModel> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();

        // Taken once, so each of the three return paths logs the elapsed time of the whole call.
        var totalWatchStartTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var user = await GetUserAsync(dc, ct);

        // A missing user is not an error here; the caller gets an empty, read-only result.
        if (user is null)
        {
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}",
                                  TypeName,
                                  StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

            return new DeviceUpdateListModel
            {
                CanCreateUpdate = false,
                UpdateModels = new List<BaseUpdateListModel.UpdateModel>(),
            };
        }

        var device = await GetDeviceAsync(dc, DeviceId, ct);

        if (device is null)
        {
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}",
                                  TypeName,
                                  StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

            return new DeviceUpdateListModel
            {
                CanCreateUpdate = false,
                UpdateModels = new List<BaseUpdateListModel.UpdateModel>(),
            };
        }

        // Results are only read and projected, so change tracking is skipped.
        var updateModels = await dc.Set<DeviceUpdate>()
                                   .GetUpdates(DeviceId)
                                   .AsNoTracking()
                                   .Select(it => it.ToUpdateModel(FileManager))
                                   .ToListAsync(ct);

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}",
                              TypeName,
                              StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

        // The permission check needs the loaded device, which is why this flag is computed only on
        // the success path.
        return new DeviceUpdateListModel
        {
            CanCreateUpdate = user.CanUpdateDevice(device.GetActiveContractIds()),
            UpdateModels = updateModels,
        };
    }

    private readonly ILogger logger = Logging.GetLogger<GetDeviceUpdateListDataAction>();
}
