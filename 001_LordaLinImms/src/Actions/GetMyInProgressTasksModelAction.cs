/*
 * Counts the current user's in-progress device tasks per task template type and returns one model
 * per type with its id, name and count, logging the start and the elapsed time.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using System.Diagnostics;

namespace LordaLin.Imms.Actions;

public sealed class GetMyInProgressTasksModelAction : BaseHomeScreenAction, IDataAction<List<MyInProgressDeviceTaskModel>>
{
    const string TypeName = nameof(GetMyInProgressTasksModelAction);
    readonly ILogger logger = Logging.GetLogger<GetMyInProgressTasksModelAction>();

    public async Task<List<MyInProgressDeviceTaskModel>> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        long t = Stopwatch.GetTimestamp();

        logger.LogInformation("Executing {TypeName} ...", TypeName);

        // Only tasks whose UpdatedBy sync id equals UserId and whose template name is not blank
        // are counted. Grouping by template type and counting happen in the query before
        // ToArrayAsync, so one row comes back per type, for example three tasks of one type give a
        // single row with Count 3.
        var records = await dc.Set<DeviceTask>()
            .Where(it =>
                it.UpdatedBy.SyncId == (long?)UserId
                && !string.IsNullOrWhiteSpace(it.TaskTemplate.Name))
            .GetInProgressTasks()
            .GroupBy(it => it.TaskTemplate.Type)
            .Select(it => new { it.Key.Name, it.Key.Id, Count = it.Count() })
            .ToArrayAsync(ct);

        // Rows map one-to-one to models, so no matching tasks yields an empty list.
        List<MyInProgressDeviceTaskModel> result = [.. records.Select(record => new MyInProgressDeviceTaskModel
        {
            Id = record.Id,
            TaskTemplateTypeName = record.Name,
            Count = record.Count
        })];

        // Elapsed time covers the query and mapping since timestamp t.
        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}",
            TypeName, t.GetElapsedTime());

        return result;
    }
}
