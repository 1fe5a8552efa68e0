/*
 * Lists the tasks made from one task template on the enabled child devices of a parent device. It
 * loads the children's ids, names and type names in one query and builds lookups keyed by id. It
 * then fetches matching tasks one chunk of child ids at a time and joins each task to its child's
 * name and type in memory. The result is sorted by device name, ignoring case, then by task id.
 */
using System.Runtime.CompilerServices;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Actions;

public sealed class GetDeviceChildTaskListAction : IDataAction<IReadOnlyList<DeviceChildTaskListItemModel>>
{
    public long ParentDeviceId { get; init; }
    public long TaskTemplateId { get; init; }

    public async Task<IReadOnlyList<DeviceChildTaskListItemModel>> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        var childDevices = await dc.Set<Device>()
            .Where(it => it.ParentId == ParentDeviceId && !it.Disabled)
            .Select(it => new
            {
                Id = it.Id,
                Name = it.Name,
                DisplayName = it.DisplayName,
                TypeName = it.Type.Name
            })
            .ToListAsync(ct);

        // With no enabled children nothing can match, so no task query is run.
        if (childDevices.Count == 0)
            return Array.Empty<DeviceChildTaskListItemModel>();

        // A blank or null DisplayName falls back to Name; otherwise DisplayName "Pump A" with Name
        // "P1" gives "Pump A (P1)".
        var childNamesById = childDevices.ToDictionary(
            it => it.Id,
            it => string.IsNullOrWhiteSpace(it.DisplayName) ? it.Name : $"{it.DisplayName} ({it.Name})");
        var childTypeNamesById = childDevices.ToDictionary(it => it.Id, it => it.TypeName);

        var items = new List<DeviceChildTaskListItemModel>();
        // Tasks are queried once per chunk of child ids from the chunker rather than in a single
        // query over every id.
        foreach (var childIdChunk in SqliteParameterChunker.Chunk(childNamesById.Keys))
        {
            ct.ThrowIfCancellationRequested();
            var tasks = await dc.Set<DeviceTask>()
                .Where(task =>
                    task.DeviceId.HasValue &&
                    childIdChunk.Contains(task.DeviceId.Value) &&
                    task.TaskTemplateId == TaskTemplateId)
                .Select(task => new
                {
                    TaskId = task.Id,
                    DeviceId = task.DeviceId!.Value,
                    task.Status,
                    HasForm = task.FormId.HasValue
                })
                .ToListAsync(ct);

            // Each task's DeviceId comes from a chunk of the dictionaries' keys, so both lookups
            // find it.
            items.AddRange(tasks.Select(task => new DeviceChildTaskListItemModel
            {
                TaskId = task.TaskId,
                DeviceId = task.DeviceId,
                DeviceName = childNamesById[task.DeviceId],
                DeviceTypeName = childTypeNamesById[task.DeviceId],
                HasForm = task.HasForm,
                Status = task.Status
            }));
        }

        // Ties in device name, such as several tasks on one child, are ordered by task id.
        return items
            .OrderBy(it => it.DeviceName, StringComparer.OrdinalIgnoreCase)
            .ThenBy(it => it.TaskId)
            .ToList();
    }
}
