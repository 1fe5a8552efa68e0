/*
 * Builds the list of devices linked to one device, for display, each with its azimuth, state and a
 * status colour and description. Execute filters the link rows by the DeviceId inherited from
 * DeviceAction, joins each one to the linked Device and that device's DeviceState, and loads the
 * rows. It then asks the base class for colours keyed by device Id and maps each row into a
 * DeviceConnectionListModel. Start and end are logged with the elapsed time.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

public sealed class GetDeviceConnectionsModelAction : DeviceAction, IDataAction<IList<DeviceConnectionListModel>>
{
    private const string TypeName = nameof(GetDeviceConnectionsModelAction);

    private readonly ILogger logger = Logging.GetLogger<GetDeviceConnectionsModelAction>();

    public async Task<IList<DeviceConnectionListModel>> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        var stopwatch = System.Diagnostics.Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        // Only links whose owning DeviceId matches this action's DeviceId are kept; ConnectionId
        // points at the linked device.
        var deviceConnectionQueryable = dc.Set<DeviceConnection>().Where(deviceConnection => deviceConnection.DeviceId == DeviceId);
        var connectionQueryable = dc.Set<Device>();
        // Both joins are inner joins, so a link whose device row, or whose device's state row, is
        // absent gives no record at all.
        var recordsQueryable = deviceConnectionQueryable.Join(connectionQueryable,
                deviceConnection => deviceConnection.ConnectionId,
                connection => connection.Id,
                (deviceConnection, connection) => new { deviceConnection, connection })
            .Join(dc.Set<DeviceState>(),
                h => h.connection.StateId,
                deviceState => deviceState.Id,
                (h, deviceState) => new { h.deviceConnection.Azimuth, Connection = h.connection, DeviceState = deviceState })
            .AsNoTrackingWithIdentityResolution();
        // The query runs against the database here.
        var records = await recordsQueryable.ToListAsync(ct);

        // Status updates are included so every linked device gets a colour, not just those with a
        // completed task; the map is keyed by device Id.
        var deviceColorDescriptionMap = await GetColorsAndDescriptionsAsync(dc, records.Select(record => record.Connection).ToList(), includeStatusUpdates: true, ct: ct);

        var result = records.Select(it =>
        {
            // A device missing from the map gets int.MaxValue as its colour and the N/A resource
            // text instead of failing the lookup.
            var colorDescription = deviceColorDescriptionMap.GetOrDefault(it.Connection.Id, (int.MaxValue, AppResources.NSlashA));
            var (statusColor, description) = colorDescription;
            return new DeviceConnectionListModel
            {
                Id = it.Connection.Id,
                Name = it.Connection.ResolveName,
                Azimuth = it.Azimuth,
                State = it.Connection.State,
                StatusColor = statusColor,
                Description = description
            };
        }).ToList();

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(stopwatch));
        return result;
    }
}
