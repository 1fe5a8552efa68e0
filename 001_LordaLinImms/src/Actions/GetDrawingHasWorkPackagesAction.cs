/*
 * Checks whether any of the listed devices has a task tied to a service request whose category is
 * of task type, using one database existence query. DeviceIds is not set in this class, so callers
 * must fill it before Execute. A null or empty list returns false without querying. Start and end
 * are logged with elapsed time.
 */
using System.Diagnostics;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

public class GetDrawingHasWorkPackagesAction : DeviceListAction, IDataAction<bool>
{
    private const string TypeName = nameof(GetDrawingHasWorkPackagesAction);

    private readonly ILogger logger = Logging.GetLogger<GetDrawingHasWorkPackagesAction>();

    /// <summary>
    /// Category types that count as a work package. A task matches only if its request's category
    /// type is in this set, so adding a type widens the match.
    /// </summary>
    private static readonly HashSet<MaintenanceCategoryType> CategoryTypes =
    [
        MaintenanceCategoryType.Task,
    ];

    public async Task<bool> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        var startedAt = Stopwatch.GetTimestamp();

        logger.LogInformation("Executing {TypeName} ...", TypeName);

        if (DeviceIds is null || DeviceIds.Count == 0)
        {
            logger.LogInformation(
                "{TypeName} no device IDs provided. Elapsed: {Elapsed}",
                TypeName,
                StopwatchUtils.GetElapsedTime(startedAt)
            );

            return false;
        }

        // The inner joins drop tasks without a service request and requests without a category.
        // AnyAsync yields true as soon as one task on any listed device qualifies.
        var hasWorkPackages = await dc
            .Set<DeviceTask>()
            .Where(task =>
                task.DeviceId.HasValue
                && DeviceIds.Contains(task.DeviceId!.Value)
                && task.SrId.HasValue
            )
            .Join(
                dc.Set<SR>(),
                task => task.SrId.Value,
                sr => sr.Id,
                (task, sr) => new { task, sr.CategoryId }
            )
            .Where(x => x.CategoryId.HasValue)
            .Join(
                dc.Set<SRCategory>(),
                x => x.CategoryId.Value,
                category => category.Id,
                (x, category) => category.Type
            )
            .Where(type => type.HasValue && CategoryTypes.Contains(type.Value))
            .AnyAsync(ct);

        logger.LogInformation(
            "{TypeName} completed. Elapsed: {Elapsed}",
            TypeName,
            StopwatchUtils.GetElapsedTime(startedAt)
        );

        return hasWorkPackages;
    }
}
