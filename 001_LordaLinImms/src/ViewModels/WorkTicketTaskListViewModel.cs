/*
 * Lists the tasks of one work ticket and, when the list is shown in the center frame, the tasks of
 * its parent case too. SetParameter stores the ticket's local id and sync id. Initialization then
 * resolves the parent case id once. Paging, refresh checks, the entity filter and the task-state
 * picker all read those three fields. The ticket is looked up by sync id when one is known and by
 * local id otherwise. ShowFullListAsync reopens the same ticket list in the center frame with
 * IsCenterFrame set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.ViewModels;

public sealed partial class WorkTicketTaskListViewModel : BaseTaskListViewModel, IDeferredInitializationViewModel, IRefreshableViewModel
{
	/// <summary>
	/// This is null when the caller passed only the local id. ShowFullListAsync fills it in from
	/// the database.
	/// </summary>
	private long? workTicketSyncId;
	private long workTicketId;
	/// <summary>
	/// A value of 0 means no parent case is known. Queries then skip the case branch, and
	/// InitializeViewModelAsync may try the lookup again.
	/// </summary>
	private long parentCaseId;

	public WorkTicketTaskListViewModel(IDataActionExecutor dataActionExecutor, IHasUserSession hasUserSession,
		IViewModelNavigator navigator, IEventBus eventBus, IRecentScreenManager recentScreenManager,
		IFavoriteScreenManager favoriteScreenManager)
		: base(dataActionExecutor, hasUserSession, navigator, eventBus, recentScreenManager, favoriteScreenManager)
	{
	}

	public override void SetParameter(Parameter parameter)
	{
		base.SetParameter(parameter);

		workTicketSyncId = parameter.WorkTicketSyncId;
		workTicketId = parameter.WorkTicketId;
		ScreenParameter.TaskListType = TaskListType.WorkTicketTaskList;
	}

	protected override async Task InitializeViewModelAsync(DataContext dc, CancellationToken ct = default)
	{
		// The ticket from the parameter is always in the filter set, even before the user opens
		// the picker.
		WorkTicketIds.Add(workTicketId);

		// The case id is needed only for the center-frame list, which includes case-level tasks.
		// It is looked up by sync id, and only while it is still 0.
		if (workTicketSyncId.HasValue && parentCaseId == 0 && IsCenterFrame)
		{
			// If no row matches, or the ticket has no case, FirstOrDefaultAsync returns 0 and
			// parentCaseId stays at 0.
			var caseId = await dc.Set<WT>().Where(wt => wt.SyncId == workTicketSyncId.Value && wt.SrId.HasValue).Select(wt => wt.SrId!.Value).FirstOrDefaultAsync(ct);
			parentCaseId = caseId;
		}

		await base.InitializeViewModelAsync(dc, ct);
	}

	protected override async Task ShowFullListAsync(CancellationToken ct)
	{
		if (workTicketSyncId == null)
		{
			// This resolves the sync id before navigating, because the new screen uses it to find
			// the ticket. If no ticket has that id, the value stays null.
			workTicketSyncId = await DataActionExecutor.Run(async (dc, ct) => await dc.Set<WT>()
				.Where(it => it.Id == workTicketId)
				.Select(it => it.SyncId).FirstOrDefaultAsync(ct), ct);
		}

		// ReturnExisting reuses a matching screen instead of stacking a duplicate. Phones keep
		// this screen's back stack, while other devices take the center frame's back stack.
		await Navigator.Navigate(new ViewModelRequest(typeof(WorkTicketTaskListViewModel), new Parameter
		{
			WorkTicketSyncId = workTicketSyncId,
			WorkTicketId = workTicketId,
			BackStack = AppDeviceIdiom.IsPhone ? BackStack : GetCenterViewModel()?.ToBackStack(),
			SidebarBackStack = Navigator.ViewPresenter.FindBackStackByTag("RightFrame"),
			IsCenterFrame = true
		}, new ViewPresenterOptions { Tag = AppDeviceIdiom.IsApplePhone ? "RightFrame" : "CenterFrame", DuplicateViewModelPolicy = DuplicateViewModelPolicy.ReturnExisting }), ct);

		await base.ShowFullListAsync(ct);
	}

	protected override async Task<EntityTaskListModel> GetModelAsync(DataContext dc, int page, CancellationToken ct)
	{
		// IsLoadingMore stays true while the query runs. The finally block clears it even when the
		// query throws or is cancelled.
		IsLoadingMore = true;

		try
		{
			var model = await new GetEntityTaskListModelAction(WorkTicketIds, SystemIds, LocationIds, AssigneeIds,
				TaskStateIds, FormTypeIds, DueDateDays, UpdatedOnDays, SortItem, SortAscending)
			{
				CaseId = parentCaseId,
				UserId = HasUserSession.UserSession.UserId,
				IncludeAll = IsCenterFrame,
				Page = page,
				PageSize = PageSize,
				// See the comment in 'EntityTaskListViewModel.GetModelTaskAsync' as to why
				// I do not use the search suggestion here.
				SearchQuery = SearchQuery
			}.Execute(dc, ct);

			CurrentPage = page;
			// A full page means more rows may exist. With PageSize 20, a page of 20 rows allows
			// another load, while a page of 13 stops paging.
			CanLoadMore = model.TaskModels.Count == PageSize;

			return model;
		}
		finally
		{
			IsLoadingMore = false;
		}
	}

	protected override Task RefreshIfEntityHasTasksAsync(ICollection<long> taskIds, CancellationToken ct = default)
	{
		return DataActionExecutor.Run(async (dc, ct) =>
		{
			// The model is refreshed only if a changed task is linked to one of the selected
			// tickets, or belongs to the parent case when one is known (not 0).
			var found = await dc.Set<TaskWT>().AnyAsync(it =>
				(it.WtId != null && WorkTicketIds.Contains(it.WtId.Value) && it.TaskId != null && taskIds.Contains(it.TaskId.Value)) ||
				(parentCaseId != 0 && it.TaskId != null && it.Task.SrId == parentCaseId && taskIds.Contains(it.TaskId.Value)), ct);

			if (found)
			{
				await RefreshModelsAsync(dc, ct);
			}
		}, ct);
	}

	protected override async Task UpdateEntityFilterAsync(DataContext dc, CancellationToken ct)
	{
		// An existing selection, from the picker or an earlier call, is never overwritten.
		if (EntityIds.Any())
		{
			return;
		}

		var workTicket = await GetWorkTicketAsync(dc, ct);

		if (workTicket?.Sr == null)
		{
			return;
		}

		// With no selection, the filter defaults to this ticket's local id. The ticket must load
		// with its case first.
		EntityIds.Add(workTicketId);
		SetEntityButtonTitle(workTicket.Sr);
	}

	protected override Task<List<ItemPickerListViewModel.PickerItem>> GetTaskStatesAsync(CancellationToken ct)
	{
		// The states are scoped to the parent case id, which is 0 until it is resolved.
		return GetTaskStatesAsync(parentCaseId, ct);
	}

	private Task<WT?> GetWorkTicketAsync(DbContext dc, CancellationToken ct)
	{
		// Filters based on Sync IDs since they are stable between app installs, whereas
		// the IDs I choose are unstable and can have different values between app installs.
		return dc.Set<WT>()
			.Include(it => it.Sr).ThenInclude(it => it!.WorkTickets)
			.Where(it => workTicketSyncId != null ? it.SyncId == workTicketSyncId : it.Id == workTicketId)
			.FirstOrDefaultAsync(ct);
	}

	private IEnumerable<ItemPickerListViewModel.PickerItem> GetWorkTickets(SR @case)
	{
		// The current ticket is matched by sync id and gets a prefix. Tickets are keyed by local
		// id, which is the id that WorkTicketIds holds.
		return from it in @case.WorkTickets
			   select new ItemPickerListViewModel.PickerItem(it.Id,
				   it.SyncId == workTicketSyncId ? AppResources.ThisWorkTicketColon + " " + it.Number : it.Number);
	}
}
