/*
 * Two interfaces for search-enabled lists. The base posts an event when a list is ready to be
 * searched. The derived one, for right-frame lists searched locally, also ends search by working
 * on the main view model found in the presenter's store.
 */
using System.Linq;
using System.Reactive;

using ReactiveUI;

using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Models.Search;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Provides search bar event trigger for search enabled list.
/// </summary>
public interface ISearchableListViewModel
{
	#region Methods
	#region Default Methods
	public void OnReadyForSearch(IEventBus eventBus)
	{
		eventBus.Post(new ReadyForSearchEvent());
	}
	#endregion // Default methods
	#endregion // Methods
}

/// <summary>
/// Provides explicit deactivation event trigger for locally searchable list.
/// </summary>
public interface IRightFrameLocallySearchableListViewModel : ISearchableListViewModel
{
	#region Methods
	#region Default Methods
	public void DeactivateSearch(IViewModelNavigator navigator)
	{
		// If no MainViewModel is registered in the store, this method returns and does nothing.
		if (navigator.ViewPresenter.ViewModelStore.OfType<MainViewModel>().FirstOrDefault() is not { } mainViewModel)
		{
			return;
		}

		// The sidebar request is saved first, and only then is deactivation invoked.
		mainViewModel.SaveSidebarRequest();
		// ReactiveUI's InvokeCommand runs the command only when it can execute, so this call may
		// have no effect.
		mainViewModel.DeactivateSearchCommand.InvokeCommand(Unit.Default);
	}
	#endregion // Default Methods
	#endregion // Methods
}
