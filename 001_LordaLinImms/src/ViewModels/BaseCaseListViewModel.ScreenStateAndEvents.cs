using Microsoft.EntityFrameworkCore;
using LordaLin.Imms;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Actions;
using Microsoft.Extensions.Caching.Memory;
using SkiaSharp;
using System.Collections.Immutable;

namespace LordaLin.Imms.ViewModels;

public abstract partial class BaseCaseListViewModel<TParameter> : ScreenViewModelWithContractFilter<TParameter>, IViewModelWithEntityDetails, IInfiniteScrollLoader, IExportableListViewModel
	where TParameter : BaseCaseListParameter, new()
{
	protected override async Task UpdateRecentScreenDataAsync(CancellationToken ct)
	{
		// NB: after the initial load, it's too soon to update the recent data.
		// It will be updated when ContractList calls `SaveRecentScreenState` at the end of its `LoadAsync`
		if (!Initialized || !Loaded || !ShouldUpdateRecentScreenData || ScreenParameter!.IsTransientScreenParameter) return;
		await DataActionExecutor.Run(
			async (dc, ct) =>
			{
				// The sidebar selection is stored as a sync id, in the same way as the filters
				// below.
				ScreenParameter!.SidebarId = await GetSelectedCaseSyncId(dc, SelectedEntityId, ct);
				// Saved filters hold sync ids rather than local ids. The single-value filters
				// (Created, Updated, Due) are stored as one-element sets so every entry has the
				// same shape.
				ScreenParameter!.Filters = new Dictionary<string, ISet<long>> {
					{ "Contract", (await IdToSyncIdConverter.GetSyncIds<Contract>(dc, ContractIds, ct)).ToHashSet() },
					{ "Category", (await IdToSyncIdConverter.GetSyncIds<SRCategory>(dc, SrCategoryIds, ct)).ToHashSet() },
					{ "Status", (await IdToSyncIdConverter.GetSyncIds<SRState>(dc, SrStateIds, ct)).ToHashSet() },
					{ "Priority", (await IdToSyncIdConverter.GetSyncIds<Priority>(dc, PriorityIds, ct)).ToHashSet() },
					{ "Issue", (await IdToSyncIdConverter.GetSyncIds<Symptom>(dc, SymptomIds, ct)).ToHashSet() },
					{ "System", (await IdToSyncIdConverter.GetSyncIds<Device>(dc, SystemIds, ct)).ToHashSet() },
					{ "Location", (await IdToSyncIdConverter.GetSyncIds<Location>(dc, LocationIds, ct)).ToHashSet() },
					{ "Assignee", (await IdToSyncIdConverter.GetSyncIds<User>(dc, AssigneeIds, ct)).ToHashSet() },
					{ "Created", new HashSet<long>() { CreatedDays } },
					{ "Updated", new HashSet<long>() { UpdatedOnDays } },
					{ "Due", new HashSet<long>() { (long)DueDate } },
				};
			},
			ct);
		// Sorting is set after the data action completes. It needs no database access.
		ScreenParameter!.Sorting = new BaseScreenParameter.SortItem()
		{
			Name = SortItem,
			Ascending = SortAscending
		};
		// Only the primary view persists screen state. A secondary view still updates its
		// parameter in memory but does not save it.
		if (!IsSecondaryView) SaveScreenState();
	}

	protected override void UpdateFilterLocalIds()
	{
		// Local-id counterpart of the saved filters. Every key written to Filters has a matching
		// key here.
		ScreenParameter!.LocalFilters = new Dictionary<string, ISet<long>> {
			{ "Contract", ContractIds },
			{ "Category", SrCategoryIds },
			{ "Status", SrStateIds },
			{ "Priority", PriorityIds },
			{ "Issue", SymptomIds },
			{ "System", SystemIds },
			{ "Location", LocationIds },
			{ "Assignee", AssigneeIds },
			{ "Created", new HashSet<long>() { CreatedDays } },
			{ "Updated", new HashSet<long>() { UpdatedOnDays } },
			{ "Due", new HashSet<long>() { (long)DueDate } },
		};
	}

	protected override string? GenerateScreenName()
	{
		return $" in {systemName}";
	}

	[Subscribe(EventHandlerType.MainThread)]
	private void OnUpdatesCreatedEvent(UpdatesCreatedEvent @event)
	{
		// Local work-ticket or comment updates refresh the list and stop there. They never open
		// the details pane, even when the same event also creates a case.
		if (@event.UpdateActionData.ContainsActionData(UpdateActionObject.WorkTicket, null, null, UpdateActionKind.Local)
			|| @event.UpdateActionData.ContainsActionData(UpdateActionObject.Comment, null, null, UpdateActionKind.Local)) {
			_ = DataActionExecutor.Run(DoFilterListAsync, DisposeToken).RunAndForget();
			return;
		}
		if (!@event.UpdateActionData.ContainsActionData(UpdateActionObject.Case)) return;
		// The refresh is fire-and-forget and is not awaited. It runs alongside the details display
		// below.
		_ = DataActionExecutor.Run(DoFilterListAsync, DisposeToken).RunAndForget();
		UpdateActionData? createAction = @event.UpdateActionData.GetFirstActionData(
						UpdateActionObject.Case,
						UpdateActionType.Create,
						UpdateActionKind.Local);
		// Details are shown only for a case created locally in this event, not for updates or
		// remote creations.
		if (createAction == null) return;
		if (@event.UpdateActionData.ContainsActionInstruction(UpdateActionInstruction.SkipDetailsDisplay)) return;
		// The view may already be gone by the time this handler runs on the main thread. Opening
		// details then would target a disposed screen.
		if (((IViewModel)this).Metadata.ViewDestroyed || DisposeToken.IsCancellationRequested) return;
		// Show the details for this newly created case: this will not
		// interfere with another task since it only updates the status bar.
		_ = ShowEntityDetails(createAction.Id, DisposeToken).RunAndForget();
	}

	private void OnDataSynchronized(DataSynchronizedEvent @event) {
		_ = DataActionExecutor.Run(DoFilterListAsync, DisposeToken).RunAndForget();
	}

	/// <summary>
	/// A case or work ticket was just synchronized from the cloud onto the local device (i.e., imported).
	/// </summary>
	[Subscribe(EventHandlerType.Default)]
	private void OnEntitySynchronizedEvent(EntitySynchronizedEvent @event)
	{
		if (@event.ActionObject is not UpdateActionObject.Case
			and not UpdateActionObject.WorkTicket) return;
		// Imported changes refresh the loaded rows in place and keep their order. The selected
		// case is passed so it stays in the replacement set.
		_ = DataActionExecutor.Run((dc, ct) => RefreshLoadedCaseListPreservingOrderAsync(
			dc, GetSelectedEntityIdReplacementSet(), ct), DisposeToken).RunAndForget();
	}

	/// <summary>
	/// Always save the viewport on any viewport change on the 3D Drawing Viewer to potentially update our screen
	/// parameter in case we go to the dashboard or timeline (which need to initialize their view to the last
	/// known group or floor corresponding to the last selected case in the list).
	/// </summary>
	[Subscribe(EventHandlerType.Default)]
	private void OnDrawingViewportChangedEvent(DrawingViewportChangedEvent @event)
	{
		// Only the latest viewport is kept. Each event overwrites the previous one.
		LastViewport = @event.Viewport;
	}

	/// <summary>
	/// Special handling for this production cell type since it's the only one where change the filter updates the
	/// count. This enables the user to tap a hotel room, for example, and immediately see the counts of all the
	/// cases for that room without having to go all the way back up to the dashboards.
	/// </summary>
	[Subscribe(EventHandlerType.Default)]
	private void OnProductionCellChangedEvent(ProductionCellChangedEvent @event)
	{
		_ = DataActionExecutor.Run(async (dc, ct) =>
		{
			// The production-cell filter must be applied before filtering, or the list would be
			// filtered with the previous cell.
			await UpdateProductionCellFilter(dc, @event.Model, ct);
			await DoFilterListAsync(dc, ct);
		}, DisposeToken).RunAndForget();
	}

	/// <summary>
	/// Builds a replacement-IDs set for a synchronized case/work-ticket event.
	/// <list type="bullet">
	/// <item><description>
	/// Returns <c>null</c> when no case is selected, so <see cref="RefreshLoadedCaseListPreservingOrderAsync"/>
	/// falls back to a full filter.
	/// </description></item>
	/// <item><description>
	/// Returns a singleton set containing the selected case ID when one is selected.
	/// </description></item>
	/// </list>
	/// </summary>
	private ISet<long>? GetSelectedEntityIdReplacementSet()
	{
		// Ids of zero or below mean no selection, so null is returned. Null makes the refresh fall
		// back to a full filter.
		return SelectedEntityId > 0L ? new HashSet<long> { SelectedEntityId } : null;
	}

	protected override Task<List<Contract>> GetContractsAsync(DbContext dc, CancellationToken ct)
	{
		return CaseQueries.GetContractsForCaseListAsync(dc, ct);
	}

	protected static async Task<List<ItemPickerListViewModel.PickerItem>> GetSrCategoriesAsync(
		DbContext dc,
		ICollection<long> contractIds,
		ISet<MaintenanceCategoryType> categoryTypes,
		ICollection<long> includedSrCategoryIds,
		ICollection<long> excludedSrCategoryIds,
		CancellationToken ct
	)
	{
		// Category choices are cached per distinct set of inputs. Each id list is sorted and
		// joined with ':' so the same filter in a different order hits the same entry, e.g.
		// contracts {7, 3} and {3, 7} both give "3:7". A null collection gives an empty segment,
		// the same key as an empty collection.
		return await SessionMemoryCache.Default.GetOrCreateAsync(
			CacheKey.For(typeof(BaseCaseListViewModel<TParameter>), nameof(GetSrCategoriesAsync),
			string.Join(':', categoryTypes?.OrderBy(it => it).Select(it => (int)it) ?? Enumerable.Empty<int>()),
			string.Join(':', contractIds?.OrderBy(it => it) ?? Enumerable.Empty<long>()),
			string.Join(':', includedSrCategoryIds?.OrderBy(it => it) ?? Enumerable.Empty<long>()),
			string.Join(':', excludedSrCategoryIds?.OrderBy(it => it) ?? Enumerable.Empty<long>())
			),
			async entry =>
			{
				return await CaseQueries.GetSrCategoriesForCaseListAsync(dc, contractIds, categoryTypes, includedSrCategoryIds, excludedSrCategoryIds, ct);
			}
		)!;
	}

	protected virtual Task<List<ItemPickerListViewModel.PickerItem>> GetSrCategoryPickerItemsAsync(DataContext dc, CancellationToken ct)
	{
		return GetSrCategoriesAsync(dc, ContractIds, CategoryTypes, IncludedSrCategoryIds, ExcludedSrCategoryIds, ct);
	}

	protected virtual Task<List<Priority>> GetPrioritiesAsync(DbContext dc, ICollection<long> contractIds, CancellationToken ct)
	{
		return QueryPrioritiesAsync(dc, contractIds, CategoryTypes, IncludedSrCategoryIds, ExcludedSrCategoryIds, ct);
	}

	private static Task<List<Priority>> QueryPrioritiesAsync(
		DbContext dc,
		ICollection<long> contractIds,
		ICollection<MaintenanceCategoryType> categoryTypes,
		ICollection<long> includedSrCategoryIds,
		ICollection<long> excludedSrCategoryIds,
		CancellationToken ct
	)
	{
		// Keyed the same way as the category cache. The key uses nameof(GetPrioritiesAsync), so
		// both the virtual entry point and this helper share one entry per input set.
		return SessionMemoryCache.Default.GetOrCreateAsync(
			CacheKey.For(typeof(BaseCaseListViewModel<TParameter>), nameof(GetPrioritiesAsync),
			string.Join(':', categoryTypes?.OrderBy(it => it).Select(it => (int)it) ?? []),
			string.Join(':', contractIds?.OrderBy(it => it) ?? Enumerable.Empty<long>()),
			string.Join(':', includedSrCategoryIds?.OrderBy(it => it) ?? Enumerable.Empty<long>()),
			string.Join(':', excludedSrCategoryIds?.OrderBy(it => it) ?? Enumerable.Empty<long>())
			),
			async entry =>
			{
				return await CaseQueries.GetPrioritiesForCaseListAsync(dc, contractIds, categoryTypes, includedSrCategoryIds, excludedSrCategoryIds, ct);
			}
		)!;
	}

	protected virtual Task<List<ItemPickerListViewModel.PickerItem>> GetAssigneePickerItemsAsync(DbContext dc, ICollection<long> contractIds, CancellationToken ct)
	{
		return GetUsersAsync(dc, contractIds, ct);
	}

	protected virtual Task<IList<SRState>> GetStatesAsync(DataContext dc, CancellationToken ct)
	{
		return QueryStatesAsync(dc, ContractIds, CategoryTypes, IncludedSrCategoryIds, ExcludedSrCategoryIds, ct);
	}
}
