/*
 * Shows and refreshes the update history of one work ticket. Initialization loads the saved filter
 * options from the user session and posts a filter-change event. It then loads the list model and
 * starts a thumbnail download in the background. Refresh reloads the model and posts the event
 * again. The remaining overrides give the base class the ticket's sync id, its stored filter
 * options, a typed thumbnail download, and navigation to a new update screen.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.ViewModels;

public sealed class WorkTicketUpdateListViewModel : BaseUpdateListViewModel
{
	public WorkTicketUpdateListViewModel(IDataActionExecutor dataActionExecutor,
		INetworkActionExecutor networkActionExecutor,
		IViewModelNavigator navigator,
		IHasUserSession hasUserSession,
		INetworkStatusMonitor networkStatusMonitor,
		IEntityUpdateFileManager entityUpdateFileManager,
		IFileManager fileManager,
		IEventBus eventBus)
		: base(dataActionExecutor, networkActionExecutor, navigator, hasUserSession, networkStatusMonitor, entityUpdateFileManager, fileManager, eventBus)
	{
	}

	protected override async Task InitializeModelAsync(DataContext dc, CancellationToken ct)
	{
		// This stops early if cancelled, before the filter options are replaced or the event is
		// posted.
		ct.ThrowIfCancellationRequested();

		UpdateFilterOptions = GetUpdateFilterOptions();
		// The event is posted before the model loads and is not awaited, so listeners may run
		// while the model is still null.
		EventBus.Post(new UpdateListFilterChangeEvent()).RunAndForget();

		Model = await new GetWorkTicketUpdateListDataAction
		{
			WorkTicketId = EntityId,
			UserId = HasUserSession.UserSession.UserId,
			FileManager = FileManager
		}.Execute(dc, ct);

		if (Model != null)
		{
			// The download uses CancellationToken.None, so it is not cancelled when this method's
			// token is cancelled. It is skipped when no model was returned.
			DownloadUpdateFileThumbnailsAsync(CancellationToken.None).RunAndForget();
		}

		SetNeedsUiRefresh();
	}

	protected override async Task RefreshModelAsync(DataContext dc, CancellationToken ct)
	{
		Model = await new GetWorkTicketUpdateListDataAction
		{
			WorkTicketId = EntityId,
			UserId = HasUserSession.UserSession.UserId,
			FileManager = FileManager
		}.Execute(dc, ct);

		SetNeedsUiRefresh();
		EventBus.Post(new UpdateListFilterChangeEvent()).RunAndForget();
	}

	public override void HandleCreateUpdateClicked(long? transitionId = null)
	{
		// Android phones keep the current back stack. Other devices start the update screen with
		// an empty one, and the navigation is not awaited.
		Navigator.Navigate<WorkTicketUpdateViewModel, BaseUpdateViewModel.Parameter>(new BaseUpdateViewModel.Parameter { EntityId = EntityId, TransitionId = transitionId, BackStack = AppDeviceIdiom.IsAndroidPhone ? BackStack : ImmutableStack<ViewModelBackStackEntry>.Empty }, ViewPresenterOptionsProvider.GetOptions()).RunAndForget();
	}

	protected override void SetUpdateFilterOptions()
	{
		HasUserSession.SetWorkTicketUpdateListFilterOption(UpdateFilterOptions);
	}

	protected override UpdateFilterOptions GetUpdateFilterOptions()
	{
		return HasUserSession.GetWorkTicketUpdateListFilterOption();
	}

	protected override async Task<long?> GetEntitySyncIdAsync(CancellationToken ct)
	{
		ct.ThrowIfCancellationRequested();

		// The query returns null both when no ticket has this id and when the ticket has no sync
		// id. Either case throws below.
		var syncId = await DataActionExecutor.Run(async (dc, ct) =>
		{
			return await dc.Set<WT>()
				.Where(it => it.Id == EntityId)
				.Select(it => it.SyncId)
				.FirstOrDefaultAsync(ct);
		}, ct);

		if (syncId == null)
		{
			throw new InvalidOperationException("workTicket.SyncId");
		}

		return syncId.Value;
	}

	protected override async Task<List<DownloadUpdateFileBase>> GetDownloadEntityUpdateThumbnailsAsync(long entitySyncId, ICollection<long> entityUpdateFileIds, CancellationToken ct)
	{
		// ConvertAll casts each work-ticket download item to the base type, so the list matches
		// the base class's return type.
		return (await GetDownloadUpdateThumbnailsAsync<DownloadWtUpdateFile>(entitySyncId, entityUpdateFileIds, ct)).ConvertAll(static it => (DownloadUpdateFileBase)it);
	}
}
