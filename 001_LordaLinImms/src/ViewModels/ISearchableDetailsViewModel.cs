/*
 * Default navigation from a details screen to the full search results. It hands on the current
 * query and results, and flags the search results navigation point first.
 */
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

using LordaLin.Imms.Models;
using LordaLin.Imms.Models.Search;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Provides helper methods for details view model that provides navigation action to search result view model
/// </summary>
public interface ISearchableDetailsViewModel
{
	#region Properties

	string SearchQuery { get; }
	IList<BaseSearchListModel> SearchResults { get; }
	#endregion
	#region Methods
	#region Default Methods
	public Task ShowMoreSearchResultsAsync(IViewModelNavigator navigator, IEventBus eventBus, CancellationToken ct = default)
	{
		// Assigns the current results list to the parameter as it is, with no filtering.
		var parameter = new SearchResultsViewModel.Parameter() { SearchQuery = SearchQuery, SearchResults = SearchResults };
		// The event is posted fire-and-forget and ignores ct, so cancelling the navigation does
		// not withdraw it.
		eventBus.Post(new NavigationPointChangeEvent(NavigationPoint.SearchResults)).RunAndForget();
		// The returned task is the navigation itself, so callers await only this step.
		return navigator.Navigate<SearchResultsViewModel, SearchResultsViewModel.Parameter>(parameter, ViewPresenterOptionsProvider.GetOptions(), ct);
	}
	#endregion // Default Methods
	#endregion // Methods
}
