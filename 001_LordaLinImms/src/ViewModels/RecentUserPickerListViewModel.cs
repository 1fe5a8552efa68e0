/*
 * A recent-user picker list that checks the session for recent users and narrows the picker items
 * to their ids. On disposal it writes each selected id back to the session as a recent user.
 */
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.ViewModels;

public sealed class RecentUserPickerListViewModel : BaseRecentUserPickerListViewModel
{
	public RecentUserPickerListViewModel(IViewModelNavigator navigator, IHasUserSession hasUserSession, IAnalyticsManager analyticsManager)
		: base(navigator, hasUserSession, analyticsManager)
	{

	}

	public override bool HasRecentUsers => HasUserSession.GetRecentUsers().Count != 0;

	public override void Dispose()
	{
		SaveIds();

		base.Dispose();
	}

	public override List<ItemPickerListViewModel.PickerItem> GetRecentUsers()
	{
		if (!HasRecentUsers)
		{
			// No recent users gives an empty list without scanning Items.
			return [];
		}

		var keys = HasUserSession.GetRecentUsers().Select(it => it.Id).ToList();
		// Only items already in Items appear, so a recent user id with no matching item is
		// dropped.
		return Items.Items.Where(it => keys.Contains(it.Id)).ToList();
	}

	private void SaveIds()
	{
		foreach (var id in SelectedIds)
		{
			HasUserSession.SaveRecentUserId(id);
		}
	}
}
