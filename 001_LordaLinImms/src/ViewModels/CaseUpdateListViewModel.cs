/*
 * Loads and refreshes the update list for one case and keeps the filter choice in the user
 * session. Initialization reads the saved filter and fetches the list with
 * GetCaseUpdateListDataAction. It then starts thumbnail downloads in the background, flags the UI
 * for refresh and posts a filter-change event. Refresh repeats the fetch with the current filter
 * but starts no thumbnail downloads. Creating an update opens the case update view, and two
 * overrides supply the case's sync id and fetch thumbnails as DownloadSrUpdateFile entries.
 */
namespace LordaLin.Imms.ViewModels;

public class CaseUpdateListViewModel : BaseUpdateListViewModel {
	
	public CaseUpdateListViewModel(
		IDataActionExecutor dataActionExecutor,
		INetworkActionExecutor networkActionExecutor,
		IViewModelNavigator navigator,
		IHasUserSession hasUserSession,
		INetworkStatusMonitor networkStatusMonitor,
		IEntityUpdateFileManager entityUpdateFileManager,
		IFileManager fileManager,
		IEventBus eventBus)
		: base(
			dataActionExecutor,
			networkActionExecutor,
			navigator,
			hasUserSession,
			networkStatusMonitor,
			entityUpdateFileManager,
			fileManager,
			eventBus) {
	}
	
	protected override async Task InitializeModelAsync(DataContext dc, CancellationToken ct) {
		
		ct.ThrowIfCancellationRequested();
		
		UpdateFilterOptions = GetUpdateFilterOptions();
		
		var model = await new GetCaseUpdateListDataAction(FileManager) {
			CaseId = EntityId,
			UserId = HasUserSession.UserSession.UserId,
			UpdateFilterOptions = UpdateFilterOptions,
		}.Execute(dc, ct);
		
		Model = model;
		
		if (Model is not null) {
			// Runs with CancellationToken.None, so cancelling ct does not stop these
			// fire-and-forget downloads; they start only when a model came back.
			DownloadUpdateFileThumbnailsAsync(CancellationToken.None).RunAndForget();
		}
		
		SetNeedsUiRefresh();
		
		// Posted after Model is set, so listeners see the list that matches the new filter.
		EventBus.Post(new UpdateListFilterChangeEvent()).RunAndForget();
		
	}
	
	protected override async Task RefreshModelAsync(DataContext dc, CancellationToken ct) {
		
		var model = await new GetCaseUpdateListDataAction(FileManager) {
			CaseId = EntityId,
			UserId = HasUserSession.UserSession.UserId,
			UpdateFilterOptions = UpdateFilterOptions,
		}.Execute(dc, ct);
		
		Model = model;
		SetNeedsUiRefresh();
		
		EventBus.Post(new UpdateListFilterChangeEvent()).RunAndForget();
		
	}
	
	public override void HandleCreateUpdateClicked(long? transitionId = null) {
		
		Navigator.Navigate<CaseUpdateViewModel, BaseUpdateViewModel.Parameter>(
			new BaseUpdateViewModel.Parameter {
				EntityId = EntityId,
				TransitionId = transitionId,
				BackStack = AppDeviceIdiom.IsAndroidPhone
					? BackStack
					: ImmutableStack<ViewModelBackStackEntry>.Empty
			},
			ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow)
		).RunAndForget();
		
	}
	
	/// <summary>
	/// Stores the current filter in the user session, where GetUpdateFilterOptions reads it back on
	/// the next initialization.
	/// </summary>
	protected override void SetUpdateFilterOptions() {
		
		HasUserSession.SetCaseUpdateListFilterOption(UpdateFilterOptions);
	}
	
	protected override UpdateFilterOptions GetUpdateFilterOptions() {
		return HasUserSession.GetCaseUpdateListFilterOption();
	}
	
	protected override async Task<long?> GetEntitySyncIdAsync(CancellationToken ct) {
		
		ct.ThrowIfCancellationRequested();
		
		// Reads the SyncId of the SR row whose Id equals EntityId; FirstOrDefaultAsync gives null
		// when no row matches.
		return await DataActionExecutor.Run(
			(dc, ct) => dc.Set<SR>().Where(it => it.Id == EntityId)
				.Select(it => it.SyncId)
				.FirstOrDefaultAsync(ct),
			ct);
		
	}
	
	protected override async Task<List<DownloadUpdateFileBase>> GetDownloadEntityUpdateThumbnailsAsync(
		long entitySyncId,
		ICollection<long> entityUpdateFileIds,
		CancellationToken ct) {
		
		// The list of the concrete DownloadSrUpdateFile type is cast element by element to the
		// base type that the override must return.
		return (await GetDownloadUpdateThumbnailsAsync<DownloadSrUpdateFile>(
			entitySyncId,
			entityUpdateFileIds,
			ct))
			.ConvertAll(it => it as DownloadUpdateFileBase);
		
	}
	
}
