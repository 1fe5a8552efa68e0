/*
 * Opens the state-update detail list for a work ticket. It passes the update id, itself and its
 * back stack to the navigator, then keeps the list view model that comes back.
 */
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.ViewModels;

public sealed class WorkTicketStateUpdateDetailsViewModel : BaseStateUpdateDetailsViewModel
{
	public WorkTicketStateUpdateDetailsViewModel(IDataActionExecutor dataActionExecutor, IViewModelNavigator navigator)
		: base(dataActionExecutor, navigator)
	{
	}

	protected override async Task Navigate(CancellationToken ct = default)
	{
		// The list gets a reference to this view model and a back stack made from it, so the list
		// can refer back to its details screen and return to it.
		var parameter = new BaseStateUpdateDetailsListViewModel.Parameter
		{
			EntityUpdateId = EntityUpdateId,
			BaseStateUpdateDetailsViewModel = this,
			BackStack = ToBackStack()
		};

		// The awaited result is stored in the base property, so later calls on this view model can
		// reach the list that was opened.
		BaseStateUpdateDetailsListViewModel = await Navigator.Navigate<WorkTicketStateUpdateDetailsListViewModel,
			BaseStateUpdateDetailsListViewModel.Parameter>(
			parameter, ViewPresenterOptionsProvider.GetOptions(), ct);
	}
}
