/*
 * Builds the case task list's entity filter. The picker offers the case itself under id 0,
 * followed by the case's work tickets. The chosen ids become the work-ticket filter, and the
 * button title is refreshed from the case. Once the picker work completes, list filtering is
 * started without being awaited.
 */
using System.Threading;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.ViewModels;

public partial class CaseTaskListViewModel
{
    /// <summary>
    /// Each work ticket becomes a picker item that is keyed by its id and labelled with its number.
    /// </summary>
    private static IEnumerable<ItemPickerListViewModel.PickerItem> GetWorkTickets(SR @case)
    {
        return @case.WorkTickets.Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Number));
    }

    protected override async Task DoShowEntityPickerAsync(CancellationToken ct = default)
    {
        await DataActionExecutor.Run(async (dc, ct) =>
        {
            var @case = await GetCaseAsync(dc, caseId, ct);
            // Id 0 is reserved for the case entry, so it cannot be mistaken for a work ticket id
            // and can be stripped out later.
            var workTicketIdMap = new List<ItemPickerListViewModel.PickerItem>
            {
                new(0, AppResources.ThisCaseColon + " " + @case.Number)
            };
            workTicketIdMap.AddRange(GetWorkTickets(@case));
            EntityIds = await GetFilterSelectionsAsync(
                AppResources.TasksColon,
                EntityIds,
                workTicketIdMap,
                AppConstants.EntityTaskListEntityFilterButtonIdentifier,
                false,
                true,
                false,
                ct
            );
            // For example, selections {0, 12, 15} give WorkTicketIds {12, 15}. Selecting only the
            // case entry leaves WorkTicketIds empty.
            WorkTicketIds = EntityIds.Where(it => it != 0).ToHashSet();
            SetEntityButtonTitle(@case);
        }, ct);

        // This call is not awaited and runs under DisposeToken rather than ct, so the filtering is
        // not tied to the caller's token.
        DataActionExecutor.Run(DoFilterListAsync, DisposeToken).RunAndForget(false);
    }

    /// <summary>
    /// The entity button title is set from the case before the base class updates the remaining
    /// buttons.
    /// </summary>
    protected override async Task UpdateAllButtons(DataContext dc, CancellationToken ct = default)
    {
        SetEntityButtonTitle(await GetCaseAsync(dc, caseId, ct));
        await base.UpdateAllButtons(dc, ct);
    }
}
