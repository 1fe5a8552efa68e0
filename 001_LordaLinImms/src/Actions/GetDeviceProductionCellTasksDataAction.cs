using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Actions;

/// <summary>
///     Gets the device's open tasks whose templates belong to the user's current production cell.
/// </summary>
public sealed class GetDeviceProductionCellTasksDataAction : DeviceAction, IDataAction<DeviceProductionCellTasksModel>
{
    /// <summary>
    ///     The current production cell; without one there are no production cell tasks.
    /// </summary>
    public ProductionCellModel? ProductionCell { get; init; }

    /// <summary>
    ///     When set, only tasks with these ids are kept (the device's pending tasks).
    /// </summary>
    public HashSet<long>? FilteredTaskIds { get; init; }

    /// <inheritdoc />
    public async Task<DeviceProductionCellTasksModel> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        if (ProductionCell is null)
        {
            return new DeviceProductionCellTasksModel();
        }

        var taskTemplateIds = (await dc.GetProductionCellTaskTemplateIds(ProductionCell.Id, ct)).ToHashSet();
        var deviceTasks = await GetDeviceTasksAsync(dc, DeviceId, taskTemplateIds, includeDetails: true, ct: ct);

        return new DeviceProductionCellTasksModel
        {
            Tasks = deviceTasks
                .Where(it => it.IsIncomplete && (FilteredTaskIds is null || FilteredTaskIds.Contains(it.Id)))
                .Select(it => it.ToTaskModel(calculateDueDate: true))
                .ToList(),
        };
    }
}
