/*
 * Reuses the base work ticket activity list, overrides Billable to return true, and supplies its
 * own loading text for billable activities.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.ViewModels;

public class WorkTicketBillableActivityListViewModel(
	IViewModelNavigator navigator,
	IHasUserSession hasUserSession,
	IAnalyticsManager analyticsManager,
	IDataActionExecutor dataActionExecutor) : BaseWorkTicketActivityListViewModel(navigator, hasUserSession, analyticsManager, dataActionExecutor)
{
	public override bool Billable => true;

	public static string LoadingText => AppResources.LoadingColonBillableActivities;
}
