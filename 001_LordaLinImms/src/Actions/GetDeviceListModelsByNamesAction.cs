/*
 * Builds sorted device list rows for a set of device names, limited to devices under the same
 * top-level system path prefix as the parent device. Execute checks the names, loads the parent
 * device by DeviceId and cuts its materialized path to a fixed-length prefix. If any of these
 * steps fails, it logs and returns an empty list. Otherwise it loads the matching devices with
 * their state and type, gets each device's status color and details, and wraps each device in a
 * DeviceListModel.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.Linq;

namespace LordaLin.Imms.Actions;

public class GetDeviceListModelsByNamesAction : DeviceListAction, IDataAction<List<DeviceListModel>>
{
    private const string TypeName = nameof(GetDeviceListModelsByNamesAction);
    /// <summary>
    /// Prefix length that scopes the name search; a parent path must be strictly longer than this
    /// to yield a prefix.
    /// </summary>
    private const int TopLevelSystemPathLength = 17;

    /// <summary>
    /// Exact names to match; an empty set returns an empty list before any database call.
    /// </summary>
    public HashSet<string> DeviceNames { get; init; } = [];

    private readonly ILogger logger = Logging.GetLogger<GetDeviceListModelsByNamesAction>();

    public async Task<List<DeviceListModel>> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        ct.ThrowIfCancellationRequested();

        var totalWatchStartTimestamp = Stopwatch.GetTimestamp(); // Measure execution time for logging

        logger.LogInformation("Executing {TypeName} ...", TypeName);

        if (DeviceNames.Count == 0)
        {
            logger.LogInformation("{TypeName} no device names provided for filtering. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
            return [];
        }

        var parentDevice = await DeviceAction.GetDeviceAsync(dc, DeviceId, ct);

        if (parentDevice is null)
        {
            logger.LogWarning("{TypeName} could not find parent device with ID {DeviceId}. Elapsed: {Elapsed}", TypeName, DeviceId, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
            return [];
        }

        // Because the comparison is strict, a 17-character path gives an empty prefix and the run
        // stops, while a 20-character path gives its first 17 characters.
        var topLevelSystemPath = parentDevice.MaterializedPath.Path.Length > TopLevelSystemPathLength
            ? parentDevice.MaterializedPath.Path[..TopLevelSystemPathLength]
            : string.Empty;

        if (string.IsNullOrEmpty(topLevelSystemPath))
        {
            logger.LogWarning("{TypeName} could not determine top level system path for device ID {DeviceId}. Elapsed: {Elapsed}", TypeName, DeviceId, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
            return [];
        }

        var devices = await GetDevicesQuery(dc, DeviceNames, topLevelSystemPath, ct);

        var stepWatchStartTimestamp = Stopwatch.GetTimestamp();

        // Map keyed by device Id to a status color and details pair, used for each row below.
        var deviceColorDescriptionMap = await GetColorsAndDescriptionsAsync(dc, devices, true, true, ct);

        logger.LogInformation("{TypeName} deviceColorDescriptionMap created. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(stepWatchStartTimestamp));

        var result = new List<DeviceListModel>(devices.Count);

        foreach (var device in devices)
        {
            // A device missing from the map gets int.MaxValue as its color and the N/A resource
            // text as its details.
            var (statusColor, details) = deviceColorDescriptionMap.GetOrDefault(device.Id, (int.MaxValue, AppResources.NSlashA));

            result.Add(new DeviceListModel(device)
            {
                StatusColor = statusColor,
                Details = details
            });
        }

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

        // Rows are built in query order and only sorted by ResolveName here, into a new list.
        return [.. result.OrderBy(model => model.ResolveName)];
    }

    /// <summary>
    /// The devices named in deviceNames whose path starts with the top-level system path, with the
    /// state and type that the list rows read.
    /// </summary>
    private static Task<List<Device>> GetDevicesQuery(DataContext dc, HashSet<string> deviceNames, string topLevelSystemPath, CancellationToken ct)
        => dc.Set<Device>()
            .AsNoTrackingWithIdentityResolution()
            .Include(it => it.State)
            .Include(it => it.Type)
            .Where(it => it.Name != null && deviceNames.Contains(it.Name)
                         && it.MaterializedPath.Path != null && it.MaterializedPath.Path.StartsWith(topLevelSystemPath))
            .ToListAsync(ct);
}
