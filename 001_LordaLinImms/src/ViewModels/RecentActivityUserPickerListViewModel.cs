/*
 * Builds a recent group for a user picker from the assignees of activities whose updates the
 * current user created in the last ten days; the full user list is titled below it. HasRecentUsers
 * and GetRecentUsers both read that group. Initialize runs inside the data executor and filters
 * the group from Items, so Items must already be filled.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;

using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.ViewModels;

public class RecentActivityUserPickerListViewModel : BaseRecentUserPickerListViewModel
{
	private IDataActionExecutor dataActionExecutor;

	public RecentActivityUserPickerListViewModel(IViewModelNavigator navigator, IAnalyticsManager analyticsManager, IHasUserSession hasUserSession, IDataActionExecutor dataActionExecutor) : base(navigator, hasUserSession, analyticsManager)
	{
		this.dataActionExecutor = dataActionExecutor;
	}

	public override bool HasRecentUsers => TopItemsSourceList.Count != 0;

	public override Task Initialize(CancellationToken ct = default)
		=> dataActionExecutor.Run(async (dc, ct) =>
		{
			var user = await UserQueries.GetUserAsync(dc, HasUserSession, ct);

			List<long> recentUserIds = new();

			// The cut-off is midnight of the day ten days back; run on the 20th, updates created
			// after the 10th at 00:00 count.
			var query =
				from activity in dc.Set<Activity>()
				join update in dc.Set<ImmsEntityUpdate>() on activity.UpdateId equals update.Id
				where update.CreatedById == user.Id
					&& update.Created > DateTime.Today.AddDays(-10)
					&& activity.AssigneeId.HasValue
				select activity.AssigneeId!.Value;

			// Distinct keeps an assignee with several activities from being listed more than once.
			recentUserIds.AddRange(await query.Distinct().ToListAsync(ct));

			// Only users present in Items are kept, in Items' order; recent ids with no matching
			// item are dropped.
			TopItemsSourceList.Set(Items.Items.Where(it => recentUserIds.Contains(it.Id)));

			TopItemsTitle = AppResources.Recent;
			ItemsTitle = AppResources.AllUsers;

		}, ct);


	public override List<ItemPickerListViewModel.PickerItem> GetRecentUsers()
	{
		return TopItems.Items.ToList();
	}
}
