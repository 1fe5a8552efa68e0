/*
 * Lets the user choose a service budget for a case by loading the contract's budgets that fit the
 * case's category, location and reported date, showing them in a single-value picker anchored at
 * the button, and writing the choice back to the model. The model is cast to CaseUpdateModel
 * without a check.
 */
using System.Drawing;
using System.Linq.Expressions;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.ViewModels;

public sealed partial class CaseUpdateViewModel : BaseUpdateViewModel
{
	public override async Task ShowServiceBudgetSelectionAsync( DbContext dc, BaseUpdateModel model, Point buttonLocation, CancellationToken ct )
	{
		ArgumentNullException.ThrowIfNull(dc);
		ArgumentNullException.ThrowIfNull(model);
		ct.ThrowIfCancellationRequested();

		// Without both a contract and a category, no query runs and no picker opens.
		if( model.Contract is null || model.Category is null )
		{
			return;
		}

		var contractId = model.Contract.Id;
		var categoryId = model.Category.Id;
		var locationPath = model.Location?.MaterializedPath?.Path;
		var budget = ((CaseUpdateModel)model).Budget;
		// A budget with no categories or no locations matches any. A location matches when the
		// case path starts with its path. Start and End are exclusive bounds on ReportedDate.
		var budgets = await dc.Set<ServiceBudget>()
			.Include(it => it.Categories)
			.Include(it => it.Locations)
			.ThenInclude(it => it.Location)
			.ThenInclude(it => it.MaterializedPath)
			.Where(it => it.ContractId == contractId && (it.Categories.Count == 0 || it.Categories.Any(sbc => sbc.CategoryId == categoryId)) && (string.IsNullOrWhiteSpace(locationPath) || it.Locations.Count == 0 || it.Locations.Any(sbl => locationPath != null && locationPath.StartsWith(sbl.Location.MaterializedPath.Path))) && (!it.Start.HasValue || it.Start.Value < model.ReportedDate) && (!it.End.HasValue || model.ReportedDate < it.End.Value))
			.OrderBy(it => it.Name)
			.ToListAsync(ct);
		var parameter = new ItemPickerListViewModel.Parameter
		{
			Title = AppResources.ServiceBudget,
			SelectedIds = budget is null ? [] : [budget.Id],
			Items = budgets.Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name)).ToList(),
			IsSingleValue = true,
			SelectOnClose = true,
			CanClearValue = true,
			PickerButtonLocation = buttonLocation
		};
		var picker = await Navigator.Navigate<ItemPickerViewModel, ItemPickerListViewModel.Parameter>(parameter, GetViewPresenterOptions(), ct);

		if( picker is null )
		{
			return;
		}

		HashSet<long>? selectedIds = null;
		// If waiting is cancelled, selectedIds stays null and the budget is left unchanged.
		try
		{
			selectedIds = await picker.Result;
		}
		catch( OperationCanceledException )
		{
		}

		// An empty selection clears the budget.
		if( selectedIds is not null )
		{
			((CaseUpdateModel)model).Budget = selectedIds.Count == 0 ? null : budgets.FirstOrDefault(it => selectedIds.Contains(it.Id));
		}
	}
}
