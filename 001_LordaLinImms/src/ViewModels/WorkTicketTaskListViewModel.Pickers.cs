/*
 * Lets the user pick which work tickets of the parent case to show tasks for, then starts an
 * unawaited refilter of the list. The picker offers the case itself under id 0, followed by each
 * work ticket of that case. Button titles are only updated once the ticket and its case load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.ViewModels;

public sealed partial class WorkTicketTaskListViewModel
{
	protected override async Task DoShowEntityPickerAsync(CancellationToken ct)
	{
		await DataActionExecutor.Run(async (dc, ct) =>
		{
			// The picker cannot be built without the ticket and its case, so a missing ticket or
			// case throws instead of showing an empty picker.
			var workTicket = await GetWorkTicketAsync(dc, ct) ?? throw new InvalidOperationException("workTicket");

			if (workTicket.Sr == null)
			{
				throw new InvalidOperationException("workTicket.Sr");
			}

			// Entry 0 stands for the case itself and shows its number, or an empty label when the
			// number is null.
			var filters = new List<ItemPickerListViewModel.PickerItem>
			{
				new(0, workTicket.Sr.Number ?? "")
			};

			filters.AddRange(GetWorkTickets(workTicket.Sr));

			EntityIds = await GetFilterSelectionsAsync(AppResources.TasksColon,
				EntityIds, filters, AppConstants.EntityTaskListEntityFilterButtonIdentifier, false, true, false, ct);

			// Id 0 is the case entry, not a ticket, so it is removed. For example, a selection of
			// {0, 12, 15} gives WorkTicketIds {12, 15}.
			WorkTicketIds = EntityIds.Where(it => it != 0).ToHashSet();
			SetEntityButtonTitle(workTicket.Sr);
		}, ct);

		// The refilter is not awaited and runs under DisposeToken instead of ct, so it outlives
		// the picker call and is cancelled only when the view model is disposed.
		DataActionExecutor.Run(DoFilterListAsync, DisposeToken).RunAndForget();
	}

	protected override async Task UpdateAllButtons(DataContext dc, CancellationToken ct = default)
	{
		var workTicket = await GetWorkTicketAsync(dc, ct);

		// If the ticket or its case is not found, the method returns before the base update, so no
		// button is refreshed.
		if (workTicket?.Sr == null)
		{
			return;
		}

		SetEntityButtonTitle(workTicket.Sr);

		await base.UpdateAllButtons(dc, ct);
	}
}
