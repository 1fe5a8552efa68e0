/*
 * Builds coloring reports for the devices in DeviceIds by loading each device's task statuses and
 * template type ids, parsing the descriptions of those template types into report configurations,
 * and producing a legend and a device-to-color map for each report. Execute times and logs the run
 * and returns early when there are no devices. ResolveTaskColoringReports runs both queries and
 * assembles each report, while ResolveDeviceColoringMap chooses one color per device by walking a
 * report's configurations in priority order.
 */
#nullable enable
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using static System.String;

namespace LordaLin.Imms.Actions;

public class GetDrawingReportsAction : DeviceListAction, IDataAction<Dictionary<string, TaskDrawingReportModel>>
{
    private readonly ILogger logger = Logging.GetLogger<GetDrawingReportsAction>();
    private const string TypeName = nameof(GetDrawingReportsAction);

    public async Task<Dictionary<string, TaskDrawingReportModel>> Execute(DataContext dc, CancellationToken ct = default(CancellationToken))
    {
        ArgumentNullException.ThrowIfNull(dc);

        Dictionary<string, TaskDrawingReportModel> coloringReports = [];

        long totalWatchStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        // With no devices the database is never queried and the result is an empty dictionary.
        if (DeviceIds.Count == 0)
        {
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
            return coloringReports;
        }

        // Any exception, cancellation included, is passed to ExceptionHandler and not rethrown;
        // because the assignment only happens after the await completes, a failure leaves the
        // caller with an empty dictionary rather than a partial one.
        try
        {
            coloringReports = await ResolveTaskColoringReports(dc, ct);
        }
        catch (Exception ex)
        {
            ExceptionHandler.OnIgnoredException(ex);
        }

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

        return coloringReports;
    }

    private async Task<Dictionary<string, TaskDrawingReportModel>> ResolveTaskColoringReports(DbContext dc, CancellationToken ct)
    {
        Dictionary<string, TaskDrawingReportModel> coloringReports = [];

        // key: DeviceId, value: TaskTemplateType data
        var taskStatusAndTemplateTypeByDeviceId = await dc.Set<Data.Entities.DeviceTask>()
             .Where(deviceTask => deviceTask.DeviceId.HasValue && DeviceIds.Contains(deviceTask.DeviceId.Value))
             .Join(
                 dc.Set<TaskTemplate>(),
                 deviceTask => deviceTask.TaskTemplateId,
                 taskTemplate => taskTemplate.Id,
                 (deviceTask, taskTemplate) => new
                 {
                     DeviceId = deviceTask.DeviceId,
                     Status = deviceTask.Status,
                     TypeId = taskTemplate.TypeId
                 }
             )
             .Where(it => it.Status.HasValue && it.TypeId.HasValue)
             .GroupBy(it => it.DeviceId.Value)
             .AsNoTracking()
             .ToDictionaryAsync(
                 it => it.Key,
                 it => it.Select(pair => (pair.Status ?? default(TaskStatus), pair.TypeId ?? 0L)).ToHashSet(),
                 ct);

        // Each device maps to a set of distinct status and type id pairs; rows with a null status
        // or type id were dropped in the query, so the fallback values never apply. This collects
        // every type id used by any selected device.
        HashSet<long> taskTemplateTypeIds = taskStatusAndTemplateTypeByDeviceId.Values.SelectMany(it => it).Select(it => it.Item2).ToHashSet();

        // Only types with a non-blank description are loaded, so types without one never reach the
        // parser and produce no report.
        var taskTemplateTypesData = await dc.Set<TaskTemplateType>()
            .Where(it => taskTemplateTypeIds.Contains(it.Id) && !IsNullOrWhiteSpace(it.Description))
            .Select(it => new ValueTuple<long, string>(it.Id, it.Description))
            .ToListAsync(ct);

        // Each key of the parsed result becomes a report key in the returned dictionary, and its
        // value holds the configurations for that report.
        var taskTemplateColoringReportModels = TaskColoringReportParser.Parse(taskTemplateTypesData);

        // Null legend entries are removed after Distinct, and the rest are sorted by Priority,
        // then SubPriority, both descending; a color of "#FF0000" becomes "80FF0000".
        foreach (var reportConfigurationByTaskTemplateTypeDescription in taskTemplateColoringReportModels)
        {
            // Get unique ordered legends
            var legends = reportConfigurationByTaskTemplateTypeDescription.Value.SelectMany(it => it.AllStatusColors).Distinct()
                .Where(it => it is not null)
                .OrderByDescending<TaskStatusColor, int?>(it => it.Priority)
                .ThenByDescending<TaskStatusColor, int?>(it => it.SubPriority)
                .Select(it => ("80" + it.HexColor.TrimStart('#'), it.Title));

            // Get coloring map by DeviceId
            var coloringMap = ResolveDeviceColoringMap([.. reportConfigurationByTaskTemplateTypeDescription.Value.OrderBy(it => it.Priority)
                .ThenBy(it => it.TaskTemplateTypeId)], taskStatusAndTemplateTypeByDeviceId);

            coloringReports[reportConfigurationByTaskTemplateTypeDescription.Key] = new TaskDrawingReportModel()
            {
                ColoringMap = coloringMap,
                Legend      = legends
            };
        }

        return coloringReports;
    }

    /// <summary>
    /// A device gets the color of the first configuration, in the order given, whose type has a
    /// matching status on that device. Within one configuration, Open is checked first, then
    /// InProgress, then Completed, then Paused. For example, with configurations for types 5 and 7
    /// in that order, a device holding Paused for type 5 and Open for type 7 gets type 5's Paused
    /// color.
    /// </summary>
    private static Dictionary<long, int> ResolveDeviceColoringMap(IList<TaskTemplateTypeDescriptionConfigModel> reportConfigModels, Dictionary<long, HashSet<(TaskStatus, long)>> taskStatusAndTemplateTypeByDeviceId)
    {
        var deviceColoringMap = new Dictionary<long, int>();

        var deviceIds = taskStatusAndTemplateTypeByDeviceId.Keys;

        foreach (long deviceId in deviceIds)
        {
            if (!taskStatusAndTemplateTypeByDeviceId.TryGetValue(deviceId, out var taskStatusAndTemplateTypeByDevice))
                continue;

            foreach (var reportConfigModel in reportConfigModels)
            {
                if (reportConfigModel.Open is not null && taskStatusAndTemplateTypeByDevice.Contains((TaskStatus.Open, reportConfigModel.TaskTemplateTypeId)))
                {
                    deviceColoringMap[deviceId] = reportConfigModel.Open.Color;
                    break;
                }

                if (reportConfigModel.InProgress is not null && taskStatusAndTemplateTypeByDevice.Contains((TaskStatus.InProgress, reportConfigModel.TaskTemplateTypeId)))
                {
                    deviceColoringMap[deviceId] = reportConfigModel.InProgress.Color;
                    break;
                }

                // UnableToPerform tasks are shown with the Completed color, because no separate
                // color is checked for them.
                if (reportConfigModel.Completed is not null && (taskStatusAndTemplateTypeByDevice.Contains((TaskStatus.Completed, reportConfigModel.TaskTemplateTypeId)) ||
                    taskStatusAndTemplateTypeByDevice.Contains((TaskStatus.UnableToPerform, reportConfigModel.TaskTemplateTypeId))))
                {
                    deviceColoringMap[deviceId] = reportConfigModel.Completed.Color;
                    break;
                }

                if (reportConfigModel.Paused is not null && taskStatusAndTemplateTypeByDevice.Contains((TaskStatus.Paused, reportConfigModel.TaskTemplateTypeId)))
                {
                    deviceColoringMap[deviceId] = reportConfigModel.Paused.Color;
                    break;
                }
            }
        }

        // Devices with no matching status in any configuration are left out of the map, not given
        // a default color.
        return deviceColoringMap;
    }
}
