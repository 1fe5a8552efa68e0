/*
 * Keeps all of the base work ticket activity list behaviour and only adds the text shown while
 * activities load.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.ViewModels;

public sealed class WorkTicketActivityListViewModel(
	IViewModelNavigator navigator,
	IHasUserSession hasUserSession,
	IAnalyticsManager analyticsManager,
	IDataActionExecutor dataActionExecutor) : BaseWorkTicketActivityListViewModel(navigator, hasUserSession, analyticsManager, dataActionExecutor)
{
	public static string LoadingText => AppResources.LoadingColonActivities;
}
