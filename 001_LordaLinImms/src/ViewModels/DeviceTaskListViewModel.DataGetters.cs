/*
 * Supplies the data behind the task list's filter pickers. Contracts come from a shared query, and
 * single entities are looked up by local Id. The status picker lists only those of its fixed
 * statuses that appear on at least one locally stored device task.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Extensions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.ViewModels;

public sealed partial class DeviceTaskListViewModel
{ 
    /// <summary>
    /// Delegates to the shared contract query used by the contract-filter base class, so this
    /// screen offers the same contract set as other screens.
    /// </summary>
    protected override Task<List<Contract>> GetContractsAsync(DbContext dc, CancellationToken ct)
        => DeviceContractQueries.GetContractsAsync(dc, ct);

    /// <summary>
    /// Returns null when no row has the given local Id; GetUpdatedButtonTitle turns that null into
    /// an exception.
    /// </summary>
    private static Task<TEntity?> GetDataEntityAsync<TEntity>(DbContext dc
            , long id
            , CancellationToken ct)
        where TEntity : DataEntity
        => dc.Set<TEntity>().FirstOrDefaultAsync(it => it.Id == id, ct);
    
    private Task<List<ItemPickerListViewModel.PickerItem>> GetTaskStatesAsync(CancellationToken ct)
        => DataActionExecutor.Run(async (dc, ct2) =>
        {
            // Collects each distinct non-null status present on stored device tasks, so the picker
            // never offers a status that would filter the list to nothing.
            var localStates = await dc.Set<DeviceTask>().NonRefOnly()
                .Where(it => it.Status != null)
                .Select(it => it.Status!.Value).Distinct()
                .ToListAsync(ct2);

            // Filtering the fixed list keeps its display order rather than database order; the
            // cast works because item Ids are the enum values cast to long.
            return GetTaskStates().Where(it => localStates.Contains((TaskStatus)it.Id)).ToList();
        }, ct);

    /// <summary>
    /// Offers five statuses, with Ids equal to the enum value as long; GetSelectedStateIds and
    /// SetSelectedStateIds translate between these Ids and TaskStatus.
    /// </summary>
    private static List<ItemPickerListViewModel.PickerItem> GetTaskStates()
        => new()
        {
            new((long)TaskStatus.Completed, TaskStatus.Completed.ToReadableString(), null, TaskStatus.Completed.GetStatusArgbColor()),
            new((long)TaskStatus.Open, TaskStatus.Open.ToReadableString(), null, TaskStatus.Open.GetStatusArgbColor()),
            new((long)TaskStatus.InProgress, TaskStatus.InProgress.ToReadableString(), null, TaskStatus.InProgress.GetStatusArgbColor()),
            new((long)TaskStatus.Paused, TaskStatus.Paused.ToReadableString(), null, TaskStatus.Paused.GetStatusArgbColor()),
            new((long)TaskStatus.UnableToPerform, TaskStatus.UnableToPerform.ToReadableString(), null, TaskStatus.UnableToPerform.GetStatusArgbColor())
        };
}
