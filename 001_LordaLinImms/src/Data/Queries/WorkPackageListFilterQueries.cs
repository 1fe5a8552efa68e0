using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;

namespace LordaLin.Imms.Data.Queries;

/// <summary>
/// Provides static list queries for the SRs shown on the Work Package List View Model SR filter popup.
/// </summary>
public static class WorkPackageListFilterQueries
{
	// Use the view-model-compatible cache key owner while avoiding a Data-to-ViewModels project dependency cycle.
	const string WorkPackageListViewModelCacheKeyOwner = "LordaLin.Imms.ViewModels.WorkPackageListViewModel";

	/// <summary>
	/// Returns the users assigned to at least one SR in a Work Package, ordered by name (the local
	/// user rows carry no active flag).
	/// </summary>
	public static Task<List<FilterIdNameListModel>> GetAssignedWorkPackageUsersAsync(this DataContext dc, CancellationToken ct)
	{
		return SessionMemoryCache.Default.GetOrCreateAsync(
			GetWorkPackageListViewModelCacheKey(nameof(GetAssignedWorkPackageUsersAsync)),
			async entry =>
			{
				// The result is kept for the session rather than refreshed per call, so newly
				// assigned users appear only after the entry expires.
				entry.WithProlongedExpiration();

				return await dc.Users
					.AsNoTracking()
					.Where(user => dc.Set<SRAssignee>().Any(a => a.UserId == user.Id && a.Sr != null && a.Sr.Category != null && a.Sr.Category.Type == MaintenanceCategoryType.Task))
					.OrderBy(user => user.Name ?? string.Empty)
					.Select(user => new FilterIdNameListModel
					{
						Id = user.Id,
						Name = user.Name
					})
					.ToListAsync(ct)
					.ConfigureAwait(false);
			});
	}

	/// <summary>
	/// Returns all SR states used by at least one Work Package SR, ordered by state sequence.
	/// </summary>
	public static Task<List<FilterIdNameListModel>> GetWorkPackageStatusesAsync(this DataContext dc, CancellationToken ct)
	{
		return SessionMemoryCache.Default.GetOrCreateAsync(
			GetWorkPackageListViewModelCacheKey(nameof(GetWorkPackageStatusesAsync)),
			async entry =>
			{
				entry.WithProlongedExpiration();

				// Kept as an unexecuted query so Contains below composes into the same database
				// query instead of loading ids first.
				var workPackageAssignedSrStateIds =
					from sr in dc.Set<SR>()
					join srCategory in dc.Set<SRCategory>() on sr.CategoryId equals srCategory.Id
					where srCategory.Type == MaintenanceCategoryType.Task && sr.StateId != null
					select sr.StateId!.Value;

				// A state qualifies only if none of its logical kinds is in NotOpenStateLogicalSet
				// and at least one Task-category SR uses it; a state with no logicals passes the
				// first test.
				return await dc.Set<SRState>()
					.Where(status => status.Logicals.All(logicalState => !SRState.NotOpenStateLogicalSet.Contains(logicalState.Kind))
						&& workPackageAssignedSrStateIds.Contains(status.Id))
					.OrderBy(status => status.Order ?? int.MaxValue)
					.Select(status => new FilterIdNameListModel
					{
						Id = status.Id,
						Name = status.Name,
						StatusArgbColor = status.Color.ToArgbColor()
					})
					.ToListAsync(ct)
					.ConfigureAwait(false);
			});
	}

	/// <summary>
	/// Returns all contract filter options assigned to Work Package SRs.
	/// </summary>
	public static async Task<List<FilterIdNameListModel>> GetWorkPackageContractsForFilterAsync(this DataContext dc, CancellationToken ct)
	{
		// Not cached here, unlike the user and state lists.
		var contracts = await dc.GetWorkPackageContractsAsync(ct);

		return contracts
			.Select(contract => new FilterIdNameListModel
			{
				Id = contract.Id,
				Name = contract.Name
			})
			.ToList();
	}

	static string GetWorkPackageListViewModelCacheKey(string action)
	{
		// Keys share the view-model owner prefix so entries here and in the view model resolve to
		// the same cache slot; the trailing colon ends the action segment.
		return $"{WorkPackageListViewModelCacheKeyOwner}:{action}:";
	}
}
