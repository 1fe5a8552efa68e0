using System.Reactive;
using System.Reactive.Disposables;
using Google.Protobuf;
using LordaLin.Imms.Models;
using LordaLin.Imms.Models.Search;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Utilities.AppRouter;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using SearchHandler = LordaLin.Imms.Utilities.SearchHandler;
#if __ANDROID__
using LordaLin.Imms.Platforms.Android.Utilities;
#endif
#if __IOS__
using UIKit;
#endif

namespace LordaLin.Imms.ViewModels;

public partial class MainViewModel
{
	[Reactive] private bool isGlobalSearch;
	[Reactive] private bool isSearchActive;
	[Reactive] private bool canSearchLocally;
	[Reactive] private string searchHistorySelection;

	public ReactiveCommand<bool, Unit> ActivateSearchCommand { get; set; }
	public ReactiveCommand<Unit, Unit> DeactivateSearchCommand { get; set; }

	public void OnSearchQueryUpdated(string query, bool clearPendingSearch = false)
	{
		localSearchCoordinator.OnSearchQueryUpdated(query, clearPendingSearch);
	}

	public async Task OnSearchQuerySubmitAsync(string query, bool isBarcodeSearch = false, CancellationToken ct = default)
	{
		if (string.IsNullOrWhiteSpace(query) || (!IsGlobalSearch && !isBarcodeSearch))
		{
			return;
		}

		var currentSearch = searchSubmissionGate.Begin(ct);
		var activeCt = currentSearch.Token;
		var queryLength = query.Length;

		Logger.LogInformation(
			"Search submission {SearchSubmissionId} started (QueryLength={QueryLength}, IsBarcodeSearch={IsBarcodeSearch})",
			currentSearch.ExecutionId,
			queryLength,
			isBarcodeSearch);

		activeCt.ThrowIfCancellationRequested();

		if (isBarcodeSearch && !IsGlobalSearch)
		{
			localSearchCoordinator.Invalidate();
		}

		IsGlobalSearch |= isBarcodeSearch;
		hasUserSession.SaveToSearchHistory(query);
		eventBus.Post(new SearchHistoryUpdatedEvent()).RunAndForget();

		var type = isBarcodeSearch ? SearchType.Barcode : SearchType.Default;
		var searchListModels = await searchHandler.Search(query, DeviceContainer.SystemId, type, activeCt);

		if (searchListModels is null || !currentSearch.IsCurrent)
		{
			Logger.LogInformation(
				"Search submission {SearchSubmissionId} ignored (CanceledOrStale=true, QueryLength={QueryLength})",
				currentSearch.ExecutionId,
				queryLength);
			return;
		}

		Logger.LogInformation(
			"Search submission {SearchSubmissionId} returned {SearchResultCount} results (QueryLength={QueryLength})",
			currentSearch.ExecutionId,
			searchListModels.Count,
			queryLength);

		if (!searchListModels.Any())
		{
			if (searchResultsViewModel is not null)
			{
				await Navigator.Close(searchResultsViewModel, null, activeCt);
			}

			if (!currentSearch.IsCurrent)
			{
				Logger.LogInformation(
					"Search submission {SearchSubmissionId} became stale before not-found message",
					currentSearch.ExecutionId);
				return;
			}

			await Navigator.NavigateMessage(AppResources.MenuSearchNotFoundMessage, ct: activeCt);
			return;
		}

		if (!isBarcodeSearch && BranchBehaviors.IsAllMatchingEntitiesSearchUiEnabled)
		{
			await ShowSearchResultsAsync(query, searchListModels, activeCt);
			Logger.LogInformation(
				"Search submission {SearchSubmissionId} completed (ResultType={ResultType}, QueryLength={QueryLength})",
				currentSearch.ExecutionId,
				searchListModels.FirstOrDefault()?.GetType().Name,
				queryLength);
			return;
		}

		var searchModel = searchListModels.First();

		if (!searchModel.IsExactMatch(SearchHandler.FormatQuery(query)))
		{
			var queryPreview = $"{AppResources.MenuSearchNoExactMatchFoundMessage} for \"{query.TruncateWithEllipsis(BarcodeQueryMaxCharacters)}\"";
			var showPartialMatchesOption = await messagePresenter.Present(queryPreview, true, AppResources.Dismiss, AppResources.ShowPartialMatches, ct: activeCt);

			if (showPartialMatchesOption is null)
			{
				return;
			}

			if (!currentSearch.IsCurrent)
			{
				Logger.LogInformation(
					"Search submission {SearchSubmissionId} became stale while partial-match prompt was open",
					currentSearch.ExecutionId);
				return;
			}

			if (!await showPartialMatchesOption.Result)
			{
				await currentSearch.TryUseCurrentAsync(_ => ShowSearchResultsAsync(query, searchListModels, activeCt));
			}

			return;
		}

		await eventBus.Post(new DisplaySideBarEvent(true));

		if (!currentSearch.IsCurrent)
		{
			Logger.LogInformation(
				"Search submission {SearchSubmissionId} became stale before entity navigation",
				currentSearch.ExecutionId);
			return;
		}

		switch (searchModel)
		{
			case AssetSearchListModel:
				await DoDisplayEntityDetailsAsync<AssetDetailsViewModel, AssetDetailsViewModel.Parameter>(searchModel, query, searchListModels, activeCt);
				break;
			case CaseSearchListModel:
				await DoDisplayEntityDetailsAsync<CaseDetailsTabContainerViewModel, CaseDetailsTabContainerViewModel.Parameter>(searchModel, query, searchListModels, activeCt);
				break;
			case DeviceSearchListModel:
				await DoDisplayDeviceDetailsAsync(searchModel, query, searchListModels, isBarcodeSearch, activeCt);
				break;
			case WorkTicketSearchListModel:
				await DoDisplayEntityDetailsAsync<WorkTicketDetailsTabContainerViewModel, WorkTicketDetailsTabContainerViewModel.Parameter>(searchModel, query, searchListModels, activeCt);
				break;
			case TaskSearchListModel:
				await DoDisplayEntityDetailsAsync<PmTaskDetailsListViewModel, BaseTaskDetailsListViewModel.Parameter>(searchModel, query, searchListModels, activeCt);
				break;
			case DrawingSearchListModel:
				await drawingNavigator.DisplayDrawingViewerAsync(searchModel.Id, ct: activeCt);
				break;
			default:
				await ShowSearchResultsAsync(query, searchListModels, activeCt);
				break;
		}

		Logger.LogInformation(
			"Search submission {SearchSubmissionId} completed (ResultType={ResultType}, QueryLength={QueryLength})",
			currentSearch.ExecutionId,
			searchListModels.FirstOrDefault()?.GetType().Name,
			queryLength);
	}

	public async Task SubmitScannedSearchAsync(string scannedQuery, Action<string> onSearchTextReady, CancellationToken ct = default)
	{
		var currentSearch = searchSubmissionGate.Begin(ct);
		var activeCt = currentSearch.Token;

		if (await HandleQrCodeSearch(scannedQuery, activeCt))
		{
			return;
		}

		if (!currentSearch.IsCurrent)
		{
			return;
		}

		if (!string.IsNullOrWhiteSpace(scannedQuery) &&
		    !currentSearch.TryUseCurrent(() => onSearchTextReady?.Invoke(scannedQuery)))
		{
			return;
		}

		await OnSearchQuerySubmitAsync(scannedQuery, true, ct);
	}

	public void SetGlobalSearch(string query)
	{
		localSearchCoordinator.Invalidate();
		IsGlobalSearch = true;

		if (!string.IsNullOrEmpty(query))
		{
			OnSearchQuerySubmitAsync(query).RunAndForget();
		}

		if (!string.IsNullOrEmpty(query) && AppDeviceIdiom.IsPhone)
		{
			return;
		}

		ShowHideSearchHistoryAsync().RunAndForget();
	}

	public void SetLocalSearch(string query)
	{
		localSearchCoordinator.SetLocalSearchQuery(query);
		IsGlobalSearch = false;
		ShowHideSearchHistoryAsync().RunAndForget();

		if (searchResultsViewModel is null || searchResultsViewModel.BackStack.IsEmpty)
		{
			OnSearchQueryUpdated(query, true);

			return;
		}

		if (AppDeviceIdiom.IsNotPhone)
		{
			searchResultsViewModel.GoBack().RunAndForget();
		}
	}

	private async Task<bool> HandleQrCodeSearch(string query, CancellationToken ct = default)
	{
		await eventBus.PostAnalyticsEvent(GetType(), "SearchBarcodeInitiated");

		if (string.IsNullOrWhiteSpace(query))
		{
			return false;
		}

		if (Uri.TryCreate(query, UriKind.Absolute, out var uri) && uri.Scheme == ZenviVanUri.Scheme)
		{
			appUriHandler.Add(uri);
			return true;
		}

		if (ProtobufUtils.TryParse(query, out IMessage message))
		{
			return message switch
			{
				DrawingSearch drawingSearch => await HandleDrawingSearchAsync(drawingSearch, ct),
				_ => false
			};
		}

		return false;
	}

	public void SaveSidebarRequest()
	{
		var sidebarRequests = Navigator.ViewPresenter.FindBackStackByTag(ViewPresenterTags.RightFrameTag);
		if (!sidebarRequests.IsEmpty)
		{
			previousSidebarRequest = sidebarRequests.Peek().Request;
		}
	}

	private void DoActivateSearch(bool isBarcode)
	{
		if (IsSearchActive)
		{
			return;
		}

		localSearchCoordinator.Invalidate();

		var rightFrameLocallySearchable = IsRightFrameLocallySearchable();

		IsSearchActive = true;
		IsGlobalSearch = isBarcode || !rightFrameLocallySearchable;
		CanSearchLocally = IsCenterFrameSearchable() || rightFrameLocallySearchable;
		currentNavigationPointToSearch = hasUserSession.GetNavigationPoint();
		currentViewModelToSearch = Navigator.ViewPresenter.FindViewModelsByTag(ViewPresenterTags.CenterFrameTag).OfType<ISearchableListViewModel>().FirstOrDefault();

		if (!isBarcode)
		{
			ShowHideSearchHistoryAsync().RunAndForget();
		}
	}

	private void DoDeactivateSearch(NavigationPoint? navigationPoint = null, bool notifyNavigationPointChanged = true)
	{
		if (!IsSearchActive)
		{
			return;
		}

		localSearchCoordinator.Invalidate();
		IsSearchActive = false;
		IsGlobalSearch = false;

		ShowHideSearchHistoryAsync(navigationPoint, notifyNavigationPointChanged).RunAndForget();
		HideSearchResultsIfNeeded(notifyNavigationPointChanged);
		OnSearchQueryUpdated(string.Empty, true);
	}

	protected override void OnActivated(CompositeDisposable disposables)
	{
		base.OnActivated(disposables);
		localSearchCoordinator.Activate(disposables);
	}

	private async Task ShowSearchResultsAsync(string query, IList<BaseSearchListModel> searchListModels, CancellationToken ct)
	{
		var parameters = new SearchResultsViewModel.Parameter
		{
			SearchQuery = query,
			SearchResults = searchListModels,
			DeviceContainer = DeviceContainer,
			BackStack = Navigator.GetBackStack(!AppDeviceIdiom.IsApplePhone)
		};

		if (!parameters.BackStack.IsEmpty)
		{
			if (parameters.BackStack.Peek().Request.ViewModelType == typeof(SearchResultsViewModel) ||
			    parameters.BackStack.Peek().Request.ViewModelType == typeof(SearchHistoryViewModel))
			{
				parameters.BackStack = parameters.BackStack.Pop();
			}
		}

		searchResultsViewModel = await Navigator.Navigate<SearchResultsViewModel, SearchResultsViewModel.Parameter>(parameters, ViewPresenterOptionsProvider.GetOptions(), ct);

		recentScreenManager.UpdateOrder();
		eventBus.Post(new NavigationPointChangeEvent(NavigationPoint.SearchResults)).RunAndForget();

		if (AppDeviceIdiom.IsPhone)
		{
			UpdateSearchHistoryBackStack();
		}
		SearchHistorySelection = string.Empty;
	}

	private Task ShowHideSearchHistoryAsync(NavigationPoint? navigationPoint = null, bool notifyNavigationPointChanged = true)
	{
		if (IsGlobalSearch)
		{
			if (IsRightFrameLocallySearchable())
			{
				SaveSidebarRequest();
			}

			return ShowSearchOptionsMenuAsync();
		}

		if (notifyNavigationPointChanged)
		{
			eventBus.Post(new NavigationPointChangeEvent(currentNavigationPointToSearch)).RunAndForget();
		}

		return AppDeviceIdiom.IsPhone
			? HideSearchViewsPhoneAsync()
			: HideSearchOptionsAsync(navigationPoint);
	}

	private void HideSearchResultsIfNeeded(bool shouldGoBack)
	{
		if (searchResultsViewModel is null || AppDeviceIdiom.IsAndroidPhone || currentNavigationPointToSearch == NavigationPoint.SearchResults)
		{
			return;
		}

		var backStack = Navigator.GetBackStack(!AppDeviceIdiom.IsApplePhone);
		if (backStack.IsEmpty || backStack.Peek().Request.Parameter is not SearchResultsViewModel.Parameter)
		{
			searchResultsViewModel = null;
			return;
		}

		if (shouldGoBack)
		{
			searchResultsViewModel?.GoBack().RunAndForget();
		}
		searchResultsViewModel = null;
	}

	private async Task ShowSearchOptionsMenuAsync(CancellationToken ct = default)
	{
		await eventBus.Post(new DisplaySideBarEvent(true));

		var viewModel = await Navigator.Navigate<SearchHistoryViewModel, SearchHistoryViewModel.Parameter>(new()
		{
			BackStack = Navigator.GetBackStack(false, AppDeviceIdiom.IsApplePhone ? null : () => []),
			OnSearchQuerySelected = OnSearchQuerySelected,
		}, ViewPresenterOptionsProvider.GetOptions(), ct);

		searchHistoryViewModel = viewModel;
	}

	private async Task HideSearchOptionsAsync(NavigationPoint? navigationPoint = null, CancellationToken ct = default)
	{
		if (searchHistoryViewModel is null)
		{
			return;
		}

		if (Navigator.ViewPresenter.ViewModelStore.OfType<SearchResultsViewModel>().Any())
		{
			await Navigator.ViewPresenter.CloseViewModelByTagAsync(ViewPresenterTags.RightFrameTag, ct);
		}

		if (previousSidebarRequest is not null)
		{
			searchHistoryViewModel = null;
			await Navigator.Navigate(previousSidebarRequest, ct);
			previousSidebarRequest = null;
		}
		else
		{
			await searchHistoryViewModel.Close(ct);
			searchHistoryViewModel = null;
			eventBus.Post(new DisplaySideBarEvent(navigationPoint == NavigationPoint.Drawing)).RunAndForget();
		}
	}

	private async Task HideSearchViewsPhoneAsync(CancellationToken ct = default)
	{
		var backStack = Navigator.GetBackStack(false);
		if (!backStack.IsEmpty)
		{
			var viewModelType = backStack.Peek().Request.ViewModelType;

			if ((currentViewModelToSearch is not null && viewModelType == currentViewModelToSearch.GetType()) ||
			    currentNavigationPointToSearch == NavigationPoint.DrawingSelector)
			{
				return;
			}

			if (viewModelType == typeof(SearchResultsViewModel))
			{
				if (searchResultsViewModel is not null)
				{
					await searchResultsViewModel.GoBack(ct);
					searchResultsViewModel = null;
					return;
				}
			}
			else if (viewModelType == typeof(SearchHistoryViewModel))
			{
				if (searchHistoryViewModel is not null)
				{
					await searchHistoryViewModel.GoBack(ct);
					searchHistoryViewModel = null;
					return;
				}
			}
		}

		HideSearchOptionsAsync(ct: ct).RunAndForget();
	}

	private bool IsCenterFrameSearchable()
	{
		return
			searchResultsViewModel is not null && !searchResultsViewModel.BackStack.IsEmpty ||
			Navigator.ViewPresenter.FindViewModelsByTag(ViewPresenterTags.CenterFrameTag).OfType<ISearchableListViewModel>().Any(it => it is not DeviceListViewModel);
	}

	private bool IsRightFrameLocallySearchable()
	{
		return Navigator.ViewPresenter.FindViewModelsByTag(ViewPresenterTags.RightFrameTag).Any(static viewModel => viewModel is IRightFrameLocallySearchableListViewModel ||
			viewModel.Metadata.AttachedViewModels is not null && viewModel.Metadata.AttachedViewModels.OfType<IRightFrameLocallySearchableListViewModel>().Any()) ||
			AppDeviceIdiom.IsApplePhone && Navigator.ViewPresenter.FindViewModelsByTag(ViewPresenterTags.RightFrameTag).OfType<ISearchableListViewModel>().Any();
	}

	private void OnSearchQuerySelected(string searchQuery)
	{
		if (string.IsNullOrEmpty(searchQuery))
		{
			return;
		}

		SearchHistorySelection = searchQuery;
	}

	private void UpdateSearchHistoryBackStack()
	{
		searchHistoryViewModel?.UpdateScreenBackStack(Navigator.GetBackStack(false));
	}

	private Task DoDisplayEntityDetailsAsync<TViewModel, TParameter>(BaseSearchListModel model, string searchQuery, IList<BaseSearchListModel> searchModels, CancellationToken ct = default)
		where TViewModel : IViewModelWithParameter<TParameter>
		where TParameter : SearchableViewModelBackStackParameter, new()
	{
		var backStack = Navigator.GetBackStack();
		if (!backStack.IsEmpty)
		{
			// Make sure we don't add the same view model type to the back stack.
			if (backStack.Peek().Request.Parameter is TParameter parameter && parameter.EntityId == model.Id)
			{
				return Task.CompletedTask;
			}
		}

		return Navigator.Navigate<TViewModel, TParameter>(new()
		{
			EntityId = model.Id,
			BackStack = backStack,
			SearchQuery = searchQuery,
			SearchResults = searchModels
		}, ViewPresenterOptionsProvider.GetOptions(ViewPresenterTags.RightFrameTag), ct);
	}

	private async Task DoDisplayDeviceDetailsAsync(BaseSearchListModel model, string searchQuery, IList<BaseSearchListModel> searchModels, bool isBarcodeSearch, CancellationToken ct = default)
	{
		var backStack = Navigator.GetBackStack();
		if (!backStack.IsEmpty)
		{
			// Make sure we don't add the same view model type to the back stack.
			if (backStack.Peek().Request.Parameter is DeviceDetailsContainerViewModel.Parameter parameter && parameter.EntityId == model.Id)
			{
				return;
			}
		}

		var deviceContainer = await drawingNavigator.ResolveDeviceContainerAsync(model.Id);
		var drawingViewModel = GetDrawingViewModel();
		var detailsParameter = new DeviceDetailsContainerViewModel.Parameter
		{
			ParentDeviceContainer = deviceContainer,
			EntityId = model.Id,
			BackStack = backStack,
			OnZoomHere = drawingViewModel != null ? drawingViewModel.ZoomToDevice : null,
			SearchQuery = searchQuery,
			SearchResults = searchModels,
			IsBarcodeResult = isBarcodeSearch,
		};

		if (isBarcodeSearch)
		{
			await eventBus.Post(new DeviceContainerDisplayEvent(deviceContainer, GetType(), true));
		}

		await Navigator.Navigate<DeviceDetailsContainerViewModel, DeviceDetailsContainerViewModel.Parameter>(detailsParameter, ViewPresenterOptionsProvider.GetOptions(), ct);
	}

	private async Task<bool> HandleDrawingSearchAsync(DrawingSearch drawingSearch, CancellationToken ct)
	{
		if (hasUserSession.UserSession.Uri.ToString() != drawingSearch.Instance)
		{
			await messagePresenter.Present(AppResources.YouAreNotCurrentlyLoggedInto + " " + drawingSearch.Instance, ct: ct);
			return true;
		}

		await using var pc = await Navigator.DisplayProgressAsync(ct: ct);
		var progressCt = pc.ViewModel.GetCancellationToken();

		pc.Report($"{AppResources.LoadingDrawing}: {drawingSearch.DrawingName}");

		var drawing = await dataActionExecutor.Run(async (dc, ct2) =>
		{
			// Primary lookup: drawing SyncId
			var byIdQuery = dc.Set<Data.Entities.Drawing>()
				.Where(it => it.SyncId == drawingSearch.DrawingId && it.DrawingSet != null)
				.Select(it => new { it.Id, it.DrawingSetId });
			var byId = await byIdQuery.FirstOrDefaultAsync(ct2);
			if (byId is not null)
			{
				Logger.LogInformation("DrawingSearch: Found local drawing by SyncId {DrawingSyncId} with local Id {LocalId}", drawingSearch.DrawingId, byId.Id);
				return byId;
			}

			// Fallback: name
			var byNameQuery = dc.Set<Data.Entities.Drawing>()
				.Where(it => it.Name != null && it.Name == drawingSearch.DrawingName && it.DrawingSet != null)
				.Select(it => new { it.Id, it.DrawingSetId });
			var byName = await byNameQuery.Take(2).ToListAsync(ct2);

			var match = byName.Count == 1 ? byName[0] : null;
			Logger.LogInformation("DrawingSearch: Found drawing by Name {DrawingName} with local Id {LocalId}", drawingSearch.DrawingName, match?.Id);
			return match;
		}, progressCt);

		if (drawing is null)
		{
			messagePresenter.Present(AppResources.DrawingNotFound, ct: ct).RunAndForget();
			return true;
		}

		await drawingNavigator.DisplayDrawingViewerAsync(drawing.Id, null, new()
		{
			SelectedDeviceSyncIds = drawingSearch.DeviceIds?.ToHashSet()
		}, progressCt);
		return true;
	}

	private DrawingViewModel GetDrawingViewModel()
	{
		return Navigator.ViewPresenter.FindViewModelsByTag(ViewPresenterTags.CenterFrameTag).OfType<DrawingViewModel>().FirstOrDefault();
	}
}
