/*
 * Issue listing built on the per-category case list. It covers problem, install and uninstall
 * categories and shows a category filter. It works out which case categories can be created
 * manually from the current user and visible contracts. Date filters and grouping are saved in,
 * and restored from, issue-specific values in the user session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using LordaLin.Imms.Actions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Models;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.ViewModels;

public class IssuesListViewModel : BasePerCategoryCaseListViewModel<IssuesListViewModel.Parameter>
{
	/// <summary>
	/// Starts empty and is replaced as a whole, not changed in place, whenever the scope is
	/// resolved.
	/// </summary>
	private HashSet<long> allowedManualCaseCategoryIds = [];

	public IssuesListViewModel(IHasUserSession hasUserSession
		, IDataActionExecutor dataActionExecutor
		, IViewModelNavigator navigator
		, IEventBus eventBus
		, IRecentScreenManager recentScreenManager
		, IFavoriteScreenManager favoriteScreenManager
		, ITimeZoneOffsetProvider timeZoneOffsetProvider
		, IDrawingSnapshotProvider drawingSnapshotProvider
		, IDataLoadExecutor dataLoadExecutor
		, IObjectSelectionManager objectSelectionManager
		, global::Microsoft.Maui.ApplicationModel.IVersionTracking versionTracking
		)
		: base(hasUserSession, dataActionExecutor, navigator, eventBus, recentScreenManager, favoriteScreenManager, timeZoneOffsetProvider, drawingSnapshotProvider, dataLoadExecutor, objectSelectionManager, versionTracking)
	{ }

	#region Inherited Properties
	/// <summary>
	/// Each read builds a new set holding three types.
	/// </summary>
	protected override HashSet<MaintenanceCategoryType> CategoryTypes => [MaintenanceCategoryType.Problem, MaintenanceCategoryType.Install, MaintenanceCategoryType.Uninstall];
	/// <summary>
	/// Returns the live field, so readers see the set from the most recent resolution.
	/// </summary>
	protected override ICollection<long> AllowedManualCaseCategoryIds => allowedManualCaseCategoryIds;
	public override bool ShowCategoryFilter => true;
	#endregion

	#region Inherited Methods
	protected override async Task ResolveCaseCategoryScopeAsync(DataContext dc, CancellationToken ct)
	{
		var user = await UserQueries.GetUserAsync(dc, HasUserSession, ct);
		// With no user found, the earlier set stays in place, which is empty before the first
		// successful resolution.
		if (user == null)
		{
			return;
		}

		var visibleContractIds = await ContractQueries.GetVisibleContractIdsAsync(dc, ct);
		// Only the Problem type is passed here. The manually available set can therefore be
		// narrower than the three types this list shows.
		allowedManualCaseCategoryIds = await CaseCategoryAvailabilityQuery.GetAvailableManualCaseCategoryIdsAsync(dc, user, visibleContractIds, [MaintenanceCategoryType.Problem], ct: ct);
	}

	protected override string GenerateScreenName()
	{
		// The screen name is the localized Issues text with the base name appended directly after
		// it, with no separator added.
		var builder = new StringBuilder(AppResources.Issues);
		builder.Append(base.GenerateScreenName());

		return builder.ToString();
	}

	protected override void RestoreCustomCreatedDate()
	{
		// Each restore/save pair reads and writes issue-specific session values, so these settings
		// stay separate from other case lists.
		CreatedDaysCustomDate = HasUserSession.GetIssueListingCustomCreatedDateValue();
	}

	protected override void SaveCustomCreatedDate(DateTime? customCreatedDate)
	{
		HasUserSession.SetIssueListingCustomCreatedDateValue(customCreatedDate);
	}

	protected override void RestoreCustomUpdatedOnDate()
	{
		UpdatedDaysCustomDate = HasUserSession.GetIssueListingCustomUpdatedDateValue();
	}

	protected override void SaveCustomUpdatedOnDate(DateTime? customUpdatedOnDate)
	{
		HasUserSession.SetIssueListingCustomUpdatedDateValue(customUpdatedOnDate);
	}

	protected override void RestoreGrouping()
	{
		Grouping = HasUserSession.GetIssueListingGroupingValue();
	}

	protected override void SaveGrouping(EntityGrouping grouping)
	{
		HasUserSession.SetIssueListingGroupingValue(grouping);
	}

	protected override bool IsGroupingSet()
	{
		// Lets the base tell an unset grouping apart from a stored value.
		return HasUserSession.IsIssueListingGroupingValueSet();
	}
	#endregion

	/// <summary>
	/// No extra members are added to the base case list parameter.
	/// </summary>
	public class Parameter : BaseCaseListParameter { }
}
